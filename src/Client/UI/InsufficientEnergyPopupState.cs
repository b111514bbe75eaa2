/*
 * Tells the player they lack energy in the pool chosen at construction. Cancel, also bound to ESC,
 * closes the popup. Replenish switches to the replenish-energy popup. The energy type picks the
 * message and is handed on, so the replenish popup works on the same pool.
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
	public class InsufficientEnergyPopupState : BasePopupState {
		private SimpleNotif2BtnPopup popup;
		
		private PlayerModel.EnergyTypes energyType;

		public InsufficientEnergyPopupState(PlayerModel.EnergyTypes energyType, OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) {
			this.energyType = energyType;
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			this.popup = (SimpleNotif2BtnPopup)TargetObject.CreatePopup(SimpleNotif2BtnPopup.UniqueID);
			RegisterPopup(this.popup);

			string textKey = string.Empty;
			// Only PvE and PvP have message keys here.
			switch (energyType) {
				case PlayerModel.EnergyTypes.PvE:
					textKey = "insufficient_energy";
					break;
				case PlayerModel.EnergyTypes.PvP:
					textKey = "insufficient_energy_pvp";
					break;
			}

			this.popup.Initialize(
				Localization.Get(textKey),
				Localization.Get("cancel"),
				Localization.Get("replenish_energy"),
				OnCancelClick,
				OnReplenishClick
			);

			this.popup.Show();

			ESCKeyHandler.AddListener(OnCancelClick);
		}
		
		private void OnReplenishClick() {
			// Replaces this state on the popup state machine instead of completing it, passing
			// along the same energy type.
			TargetObject.PopupStateMachine.ChangeState(new ReplenishEnergyPopupState(this.energyType, TargetObject, null));
		}
		
		private void OnCancelClick() {
			ESCKeyHandler.RemoveListener(OnCancelClick);

			Complete();
		}

		public override void OnExit() {
			// Removing the listener here covers leaving by the replenish path, which skips
			// OnCancelClick.
			ESCKeyHandler.RemoveListener(OnCancelClick);

			base.OnExit();
		}
	}
}
