/*
 * Asks, after a battle with a stranger's commander, whether to invite that player as an ally. It
 * shows the invite message and the ally's unit card; the invite and decline buttons run their
 * callbacks, and Escape declines.
 */
using System;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class AllyInvitePopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/AllyInvitePopup/AllyInvitePopup";

		private Action onInviteClick;
		private Action onDeclineClick;
		private UICard uiCard;

		public AllyInvitePopup Initialize(string allyInviteMessage, BaseUnitDef unitDef, Action onInviteClick, Action onDeclineClick)
		{
			Initialize();
			gameObject.SetActive(true);

			this.onInviteClick = onInviteClick;
			this.onDeclineClick = onDeclineClick;

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Text").text = allyInviteMessage;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/InviteButton/Text").text = Localization.Get("invite");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/DeclineButton/Text").text = Localization.Get("no_thanks");
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/InviteButton").onClick.AddListener(OnInviteClicked);
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/DeclineButton").onClick.AddListener(OnDeclineClicked);

			// Without a unit def the card slot stays hidden.
			uiCard = GameObjectUtils.FindChildComponent<UICard>(cachedTransform, "Content/CardContainer/UICard");
			if (unitDef != null)
			{
				uiCard.Init(unitDef);
			}
			else
			{
				uiCard.gameObject.SetActive(false);
				uiCard = null;
			}

			ESCKeyHandler.AddListener(OnDeclineClicked);

			return this;
		}

		public void OnInviteClicked()
		{
			ESCKeyHandler.RemoveListener(OnDeclineClicked);
			if (onInviteClick != null)
			{
				onInviteClick();
			}
		}

		public void OnDeclineClicked()
		{
			ESCKeyHandler.RemoveListener(OnDeclineClicked);
			if (onDeclineClick != null)
			{
				onDeclineClick();
			}
		}

		public override void CleanUp()
		{
			base.CleanUp();

			ESCKeyHandler.RemoveListener(OnDeclineClicked);
			if (uiCard != null)
			{
				uiCard.Dispose();
				uiCard = null;
			}
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
