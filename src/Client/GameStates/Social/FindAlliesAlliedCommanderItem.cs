/*
 * Fills one entry of the allies list from an AlliedCommander. It shows the player's name, the
 * commander unit's localized name, the unit's level against its maximum level, and a UICard built
 * from the unit definition. Init does all the work in one pass, and Dispose releases the card.
 */
using UnityEngine;

using TMPro;

using Core;

using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Social
{
	public class FindAlliesAlliedCommanderItem : MonoBehaviour
	{

		#region View Properties

		UICard uiCard;

		#endregion

		Transform cachedTransform;

		#region Core

		public void Init(AlliedCommander alliedCommander)
		{
			this.cachedTransform = this.transform;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Name").text = alliedCommander.PlayerProfile.Name;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Unit").text = Localization.Get(alliedCommander.PlayerUnitVO.PlayerUnitDef.DisplayNameId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "UnitStat/Label").text = Localization.Get("level_label");
			// The current level string and the definition's MaxLevel are the two arguments of the
			// localized percentage format.
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "UnitStat/Value").text = Localization.Get("percentage", new StringList(){alliedCommander.PlayerUnitVO.LevelString, alliedCommander.PlayerUnitVO.PlayerUnitDef.MaxLevel.ToString()});

			this.uiCard = GameObjectUtils.FindChildComponent<UICard>(this.cachedTransform, "UICard");
			this.uiCard.Init(alliedCommander.PlayerUnitVO.PlayerUnitDef);
			
		}

		public void Dispose()
		{
			if(this.uiCard != null)
			{
				this.uiCard.Dispose();
				this.uiCard = null;
			}
		}

		#endregion

	}
}
