/*
 * Tells the player they lack premium currency. A cancel button, also bound to ESC, closes the
 * popup, and a buy button opens the premium currency store.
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
	public class InsufficientFundsPopupState : BasePopupState {
		private SimpleNotif2BtnPopup popup;
		
		public InsufficientFundsPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			this.popup = (SimpleNotif2BtnPopup)TargetObject.CreatePopup(SimpleNotif2BtnPopup.UniqueID);
			RegisterPopup(this.popup);

			this.popup.Initialize(
				Localization.Get("insufficient_funds"),
				Localization.Get("cancel"),
				Localization.Get("buy_hard_currency", new StringList() { Localization.Get("hard_currency_plural") }),
				OnCancelClick,
				OnBuyHardCurrencyClick
			);

			this.popup.Show();

			ESCKeyHandler.AddListener(OnCancelClick);
		}

		/// <summary>
		/// Does not complete this state; only Cancel or ESC closes the notice.
		/// </summary>
		private void OnBuyHardCurrencyClick() {
			PremiumCurrencyStorePopupState.TryShow();
		}
		
		private void OnCancelClick() {
			ESCKeyHandler.RemoveListener(OnCancelClick);

			Complete();
		}

		public override void OnExit() {
			// Removing the listener here as well covers exits that don't go through OnCancelClick,
			// so ESC never calls into a state that has already left.
			ESCKeyHandler.RemoveListener(OnCancelClick);

			base.OnExit();
		}
	}
}
