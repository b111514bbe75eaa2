/*
 * Shows a one-button notice that the player lacks PvP currency; the button, labelled cancel,
 * completes the state. No store link or ESC listener is offered, and no callback reports the
 * dismissal.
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
	public class InsufficientPvPFundsPopupState : BasePopupState {
		private SimpleNotif1BtnPopup popup;
		
		public InsufficientPvPFundsPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			popup = (SimpleNotif1BtnPopup)TargetObject.CreatePopup(SimpleNotif1BtnPopup.UniqueID);
			RegisterPopup(popup);

			popup.Initialize(
				Localization.Get("insufficient_pvp_currency"),
				Localization.Get("cancel"),
				OnCancelClick
			);

			popup.Show();
		}

		/// <summary>
		/// The button is the only way this state completes.
		/// </summary>
		private void OnCancelClick() {
			Complete();
		}
	}
}
