/*
 * Tells the player the unit inventory is full and offers two ways out. Manage units closes the
 * popup and then runs the required onShowUnitManagement action. Expand arsenal swaps this state
 * for the expand-arsenal popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Core;

using Poker;
using Poker.Client;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI {
	public class InventoryCapReachedPopupState : BasePopupState {
		private SimpleNotif2BtnPopup popup;

		private Action onShowUnitManagement;
		/// <summary>
		/// Set only by the manage-units button, so the navigation action never fires when the popup
		/// closes another way.
		/// </summary>
		private bool navigateToUnitManagement;
		
		public InventoryCapReachedPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			AssertStateData(new List<StateDataValidator> {
				new StateDataValidator("onShowUnitManagement", typeof(Action))
			});

			this.onShowUnitManagement = stateData["onShowUnitManagement"] as Action;

			this.popup = (SimpleNotif2BtnPopup)TargetObject.CreatePopup(SimpleNotif2BtnPopup.UniqueID);
			RegisterPopup(this.popup);

			this.popup.Initialize(
				Localization.Get("inventory_cap_reached"),
				Localization.Get("manage_units"),
				Localization.Get("expand_arsenal"),
				OnSellUpgradeClick,
				OnExpandArsenalClick
			);

			this.popup.Show();
		}
		
		private void OnSellUpgradeClick() {
			this.navigateToUnitManagement = true;
			Complete();
		}

		private void OnExpandArsenalClick() {
			// Replaces this state without setting the flag, so onShowUnitManagement is not called
			// on this route.
			TargetObject.PopupStateMachine.ChangeState(new ExpandArsenalPopupState(TargetObject, null));
		}

		protected override void OnPopupHidden(Popup popup) {
			base.OnPopupHidden(popup);

			// The navigation action runs after the hide, not inside the click handler.
			if (this.navigateToUnitManagement && this.onShowUnitManagement != null) {
				this.onShowUnitManagement();
			}
		}
	}
}
