/*
 * Shows a one-button notice that the player's maximum energy is insufficient; OK completes the
 * state. No ESC listener is registered, so only the button closes it.
 */
using System.Collections;

using UnityEngine;

using Core;

using Poker;
using Poker.Client;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;

namespace Poker.Client.UI {
	public class InsufficientMaxEnergyPopupState : BasePopupState {
		private SimpleNotif1BtnPopup popup;
		
		public InsufficientMaxEnergyPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			this.popup = (SimpleNotif1BtnPopup)TargetObject.CreatePopup(SimpleNotif1BtnPopup.UniqueID);
			RegisterPopup(this.popup);

			this.popup.Initialize(
				Localization.Get("insufficient_max_energy"),
				Localization.Get("ok"),
				OnButtonClick
			);

			this.popup.Show();
		}
		
		/// <summary>
		/// Completion is the only effect; nothing is reported back to the caller.
		/// </summary>
		private void OnButtonClick() {
			Complete();
		}
	}
}
