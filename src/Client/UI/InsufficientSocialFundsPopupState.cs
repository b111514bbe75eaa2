/*
 * Shows a one-button notice that the player lacks social currency; the button, labelled cancel,
 * completes the state. There is no ESC listener and no store link, and nothing is reported to the
 * caller.
 */
using System.Collections;

using UnityEngine;

using Core;

using Poker;
using Poker.Client;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI {
	public class InsufficientSocialFundsPopupState : BasePopupState {
		private SimpleNotif1BtnPopup popup;
		
		public InsufficientSocialFundsPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			popup = (SimpleNotif1BtnPopup)TargetObject.CreatePopup(SimpleNotif1BtnPopup.UniqueID);
			RegisterPopup(popup);

			popup.Initialize(
				Localization.Get("insufficient_social_currency"),
				Localization.Get("cancel"),
				OnCancelClick
			);

			popup.Show();
		}

		/// <summary>
		/// This click is the only route to completion.
		/// </summary>
		private void OnCancelClick() {
			Complete();
		}
	}
}
