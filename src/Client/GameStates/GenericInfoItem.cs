/*
 * Notice row whose header and body text are localized from string IDs in the message data, with
 * the body filled from the message's string replacements; because AutoMarkAsRead is true, it is
 * marked read once it is fully visible in the list.
 */
using Core;
using Poker.Client.API;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Poker.Shared.DataModel;
using Poker.Client.GameStates.Social;

namespace Poker.Client.GameStates {

	public class GenericInfoItem : InboxItem {

		public const string UI_HEADER_TEXT = "Content/HeaderText";
		public const string UI_BODY_TEXT = "Content/BodyText";
		
		public GenericInfoItem() {}

		public override void Init(InboxUI inboxUI, Poker.Client.Messages.Message message) {
			base.Init(inboxUI, message);
		}

		public override void UpdateItem() {
			base.UpdateItem();
			SetText(UI_HEADER_TEXT, Localization.Get(JSONUtils.String(message.Data, "headerStringId", string.Empty)));
			// Runs again whenever the row is refreshed, for example after it is marked read.
			SetText(UI_BODY_TEXT, Localization.Get(JSONUtils.String(message.Data, "bodyStringId", string.Empty), message.StringReplacements));
		}

		public override bool AutoMarkAsRead {
			get{ return true; }
		}
	}
}
