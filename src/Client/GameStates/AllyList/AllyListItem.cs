/*
 * One row of the ally list: the ally's name, their commander unit's name, its level against its
 * maximum and the unit's card. Tapping the card asks for the quick view of the unit; the remove
 * button asks to remove the ally. Dispose releases the card.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.AllyList
{
	/// <summary>
	/// Holds the ally and the two callbacks given to Init; the buttons reach the callbacks only
	/// through OnClickView and OnClickRemove.
	/// </summary>
	public class AllyListItem : MonoBehaviour
	{
		private AlliedCommander alliedCommander;
		private UICard uiCard;
		private Action<PlayerUnitVO, bool> onViewAlly;
		private Action<AlliedCommander> onRemoveAlly;

		public AlliedCommander AlliedCommander
		{
			get { return alliedCommander; }
		}

		/// <summary>
		/// Call once per row: each call adds another listener to both buttons, so a second Init
		/// would make one tap fire its callback twice.
		/// </summary>
		public void Init(AlliedCommander alliedCommander, Action<PlayerUnitVO, bool> onViewAlly, Action<AlliedCommander> onRemoveAlly)
		{
			this.alliedCommander = alliedCommander;
			this.onViewAlly = onViewAlly;
			this.onRemoveAlly = onRemoveAlly;

			Transform cachedTransform = transform;
			PlayerUnitVO playerUnitVO = alliedCommander.PlayerUnitVO;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Name").text = alliedCommander.PlayerProfile.Name;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Unit").text = Localization.Get(playerUnitVO.PlayerUnitDef.DisplayNameId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "UnitStat/Label").text = Localization.Get("level_label");
			// The level and the unit's maximum level fill the "percentage" text in that order, so
			// a unit at level 3 of 10 passes "3" then "10".
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "UnitStat/Value").text = Localization.Get("percentage", new StringList(){playerUnitVO.LevelString, playerUnitVO.PlayerUnitDef.MaxLevel.ToString()});
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "RemoveButton/Text").text = Localization.Get("remove");

			uiCard = GameObjectUtils.FindChildComponent<UICard>(cachedTransform, "UICard");
			uiCard.Init(playerUnitVO.PlayerUnitDef);

			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "UICard").onClick.AddListener(OnClickView);
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "RemoveButton").onClick.AddListener(OnClickRemove);
		}

		public void OnClickView()
		{
			// After Dispose the callbacks are null, so a tap on a disposed row does nothing even
			// though the button listeners are still attached.
			if (onViewAlly != null)
			{
				onViewAlly(alliedCommander.PlayerUnitVO, true);
			}
		}

		public void OnClickRemove()
		{
			if (onRemoveAlly != null)
			{
				onRemoveAlly(alliedCommander);
			}
		}

		/// <summary>
		/// Drops both callbacks and releases the card; a second call does nothing more, because
		/// uiCard is set to null here.
		/// </summary>
		public void Dispose()
		{
			onViewAlly = null;
			onRemoveAlly = null;

			if (uiCard != null)
			{
				uiCard.Dispose();
				uiCard = null;
			}
		}
	}
}
