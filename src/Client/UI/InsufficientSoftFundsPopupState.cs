/*
 * Shows a one-button notice that the player lacks soft currency; the button, labelled cancel,
 * completes the state. It registers no ESC listener, offers no purchase route and reports nothing
 * to the caller.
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
	public class InsufficientSoftFundsPopupState : BasePopupState {
		private SimpleNotif1BtnPopup popup;
		
		public InsufficientSoftFundsPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			popup = (SimpleNotif1BtnPopup)TargetObject.CreatePopup(SimpleNotif1BtnPopup.UniqueID);
			RegisterPopup(popup);

			popup.Initialize(
				Localization.Get("insufficient_soft_currency"),
				Localization.Get("cancel"),
				OnCancelClick
			);

			popup.Show();
		}

		/// <summary>
		/// The single button is the only exit from this state.
		/// </summary>
		private void OnCancelClick() {
			Complete();
		}
	}
}
