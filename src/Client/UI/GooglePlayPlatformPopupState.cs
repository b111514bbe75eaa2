/*
 * Shows a popup about the Google Play platform and, once it has hidden, invokes the action given
 * to the constructor. Closing re-enables the overlay raycasters that OnEnter turned off, then
 * completes the state.
 */
using System;
using System.Collections;

using UnityEngine;

using Core;

using Poker;
using Poker.Client;
using Poker.Client.GameStates.Overlay;
using Poker.Client.SocialPlatform;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI {
	public class GooglePlayPlatformPopupState : BasePopupState {
		private GooglePlayPlatformPopup popup;
		private Action closedCallback;

		public GooglePlayPlatformPopupState(OverlayUI targetObject, Action closedCallback, Hashtable stateData) : base(targetObject, stateData) {
			this.closedCallback = closedCallback;
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			this.popup = (GooglePlayPlatformPopup)TargetObject.CreatePopup(GooglePlayPlatformPopup.UniqueID);

			RegisterPopup(this.popup);
			this.popup.Initialize(OnCloseClicked);
			this.popup.Show();

			OverlayUI.EnableGraphicRaycasters(false);
		}

		void OnCloseClicked() {
			OverlayUI.EnableGraphicRaycasters(true);
			Complete();
		}

		protected override void OnPopupHidden(Popup popup) {
			base.OnPopupHidden(popup);

			// The field is cleared before the call, so the action runs at most once even if the
			// popup is hidden again.
			if (this.closedCallback != null) {
				Action handler = this.closedCallback;
				this.closedCallback = null;
				handler();
			}
		}}
}
