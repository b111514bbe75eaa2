/*
 * Shows a two-button feedback prompt, remembers which button closed it, and acts on that choice
 * only after the popup is hidden. OnEnter builds the popup and disables graphic raycasters. Both
 * button handlers just set emailClicked and call Complete. OnPopupHidden then restores raycasters
 * and either follows the feedback email deep link or logs a decline event. The ESC key is routed
 * to the same handler as the "no thanks" button.
 */
using Core;
using Poker.Client.Analytics;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using System.Collections;
using UISystem;

namespace Poker.Client.UI
{
	/// <summary>
	/// Confirmation message after user submits feedback
	/// </summary>
	public class EmailUsConfimationPopupState : BasePopupState
	{
		public EmailUsConfimationPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			popup = TargetObject.CreatePopup("UI/Popup/EmailUsConfirmationPopup/EmailUsConfirmationPopup") as SimpleNotif2BtnPopup;
			RegisterPopup(popup);
			
			popup.Initialize(Localization.Get("we_want_your_feedback"), Localization.Get("no_thanks"), Localization.Get("send"), OnCancelClicked, OnEmailClicked);
			
			popup.Show();
			// OnExit removes this listener again, so a state that leaves by any other route does
			// not keep reacting to ESC.
			ESCKeyHandler.AddListener(OnCancelClicked);
			OverlayUI.EnableGraphicRaycasters(false);
		}

		private void OnCancelClicked()
		{
			ESCKeyHandler.RemoveListener(OnCancelClicked);
			emailClicked = false;
			this.Complete();
		}

		private void OnEmailClicked()
		{
			emailClicked = true;
			this.Complete();
		}

		/// <summary>
		/// Switch to email client or dismiss based on button chosen
		/// </summary>
		/// <param name="popup">Not used</param>
		protected override void OnPopupHidden(Popup popup)
		{
			OverlayUI.EnableGraphicRaycasters(true);
			base.OnPopupHidden(popup);
			// emailClicked is set to true only by the send button, so every other way of closing
			// counts as a decline.
			if (emailClicked == true)
			{
				GameEventTracker.RecordGameEventImmediate("gameplay.feedbackConfirm.yes", null, null);
				DeepLinkManager.FollowLink(DeepLinkManager.Categories.FeedbackEmail, (string)null);
			}
			else
			{
				GameEventTracker.RecordGameEventImmediate("gameplay.feedbackConfirm.no", null, null);
			}
		}

		public override void OnExit()
		{
			ESCKeyHandler.RemoveListener(OnCancelClicked);
			base.OnExit();
		}

		private SimpleNotif2BtnPopup popup;
		private bool emailClicked;
	}
}
