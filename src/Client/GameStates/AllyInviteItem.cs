/*
 * Inbox row for an ally invite that shows the sender's name. Accept and Reject each ask for
 * confirmation in a two-button popup before calling MessageAPI. The row is removed only after the
 * server replies. It never marks itself read by scrolling into view.
 */
using Core;
using Poker.Client.API;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Client.GameStates.Social;

namespace Poker.Client.GameStates {
	public class AllyInviteItem : InboxItem {

		public const string UI_ACCEPT_BUTTON_TEXT = "Content/AcceptButton/Text";
		public const string UI_MESSAGE_TYPE_TEXT = "Content/MessageTypeText";
		public const string UI_PLAYER_NAME = "Content/PlayerName";

		public AllyInviteItem() {}

		public override void Init(InboxUI inboxUI, Poker.Client.Messages.Message message) {
			base.Init(inboxUI, message);
		}

		public override void UpdateItem() {
			base.UpdateItem();
			// Labels are rewritten on every UpdateItem, including the one Init triggers through
			// the base class.
			SetText(UI_ACCEPT_BUTTON_TEXT, Localization.Get("accept"));
			SetText(UI_MESSAGE_TYPE_TEXT, Localization.Get("msg_type_ally_invite"));
			SetText(UI_PLAYER_NAME, message.FromName);
		}

		public override void ProcessMessage(CTAs cta) {
			switch (cta) {
			case CTAs.Open:
				string cta_text = Localization.Get("msg_cta_accept_ally_invite", new StringList() {
					message.FromName
				});
				// Cancel and the back button do nothing, so the invite stays in the inbox.
				OverlayUI.Instance.ShowSimpleNotif2BtnPopup(cta_text, Localization.Get("cancel"), Localization.Get("accept"), (BasePopupState cancel) => {}, (BasePopupState accept) => {
					MessageAPI.Instance.AcceptAllyInvite(message, (string response) => {
						// Each of the response codes 100–103 shows its own popup; any other
						// response shows nothing.
						switch (response) {
						case "100":
							OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("ally_you_reached_limit"), Localization.Get("ok"), null, null);
							break;
						case "101":
							OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("ally_other_reached_limit"), Localization.Get("ok"), null, null);
							break;
						case "102":
							OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("ally_is_already_friend"), Localization.Get("ok"), null, null);
							break;
						case "103":
							OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("ally_is_self"), Localization.Get("ok"), null, null);
							break;
						}
						// Runs for every response, so the row is removed even after one of the
						// popups above.
						RemoveFromInbox();
					});
				}, null, (BasePopupState backButtonCancel) => {});
				break;
			case CTAs.Reject:
				string reject_text = Localization.Get("msg_cta_reject_ally_invite", new StringList() {
					message.FromName
				});
				OverlayUI.Instance.ShowSimpleNotif2BtnPopup(reject_text, Localization.Get("cancel"), Localization.Get("reject"), (BasePopupState cancel) => {}, (BasePopupState reject) => {
					// The row is removed after the server replies, whatever bool it returns.
					MessageAPI.Instance.DeleteMessage(message, (bool response) => {
						RemoveFromInbox();
					});
				}, null, (BasePopupState backButtonCancel) => {});
				break;
			}
		}

		public override bool AutoMarkAsRead {
			// Ally invites are never marked read just by being scrolled into view.
			get{ return false; }
		}
	}
}
