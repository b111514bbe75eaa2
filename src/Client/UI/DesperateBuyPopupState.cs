/*
 * Offered after a lost match: the player can buy more chips or quit. It requires
 * "desperateBuyCount", "purchasedCallback" and "quitCallback" in stateData. A purchase blocks all
 * raycasters while DesperateBuyAPI.Buy runs. Success records the purchase counter, marks the flow
 * done and completes the state, and purchasedCallback runs once the popup has been hidden. Failure
 * restores input and pushes either an insufficient-funds popup or a generic notice, leaving this
 * state open. Quit, or ESC, swaps to DesperateBuyConfirmationPopupState and forwards the three
 * values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Client.API;

namespace Poker.Client.UI
{
	/// <summary>
	/// Shown when the user loses a match and has the opportunity to 'Desperate Buy' for more
	/// chips to play again.
	/// </summary>
	public class DesperateBuyPopupState : BasePopupState
	{
		private DesperateBuy popup;
		private System.Action purchasedCallback;
		private System.Action quitCallback;
		/// <summary>
		/// Both flags are set only on a successful purchase; a hide without one does not run
		/// purchasedCallback.
		/// </summary>
		private bool purchased;
		private bool purchaseFlowComplete;
		private int desperateBuyCount;

		public DesperateBuyPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}


		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			this.AssertStateData(new List<State<OverlayUI>.StateDataValidator>() { 
				new StateDataValidator("desperateBuyCount", typeof(int)),
				new StateDataValidator("purchasedCallback", typeof(System.Action)),
				new StateDataValidator("quitCallback", typeof(System.Action))
			});

			this.desperateBuyCount = (int)this.stateData["desperateBuyCount"];
			this.purchasedCallback = this.stateData["purchasedCallback"] as System.Action;
			this.quitCallback = this.stateData["quitCallback"] as System.Action;

			this.popup = this.TargetObject.CreatePopup(DesperateBuy.UniqueID) as DesperateBuy;
			this.RegisterPopup(this.popup);
			this.popup.Initialize(this.OnPurchaseSelected, this.OnQuitSelected);
			this.popup.Show();

			OverlayUI.EnableGraphicRaycasters(false);
            Core.ESCKeyHandler.AddListener(this.OnQuitSelected);
        }


		private void OnPurchaseSelected()
		{
			// Uses the all-raycasters switch, not the one used on entry, so no input gets through
			// while the request is pending.
			OverlayUI.EnableAllGraphicRaycasters(false);

            DesperateBuyAPI.Instance.Buy(this.OnPurchaseSuccess, this.OnPurchaseFailed);
		}


		private void OnPurchaseSuccess(JSONObject response)
		{
			OverlayUI.EnableAllGraphicRaycasters(true);
			PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.TotalDesperateBuys);
			this.purchased = true;
			this.purchaseFlowComplete = true;

			Complete();
		}


		private void OnPurchaseFailed(string response)
		{
			OverlayUI.EnableAllGraphicRaycasters(true);
			switch (response)
			{
				case "insufficient-funds":
					// Pushed on top of this state. ChipKingPopupState.ChangeState replaces exactly
					// this state type when it is current.
					this.TargetObject.PopupStateMachine.PushState(new InsufficientFundsPopupState(this.TargetObject, null));
					break;

				default:
					// Every other failure response shows the same localized failure text.
					this.TargetObject.PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(this.TargetObject, new System.Collections.Hashtable(){
						{ "text", Localization.Get("desperate_buy_failed")},
						{ "btnText", "OK" }
					}));
					break;
			}
		}


		private void OnQuitSelected()
		{
            Core.ESCKeyHandler.RemoveListener(this.OnQuitSelected);

			// Replaces this state instead of pushing. The confirmation's No path rebuilds this
			// state from the values forwarded here.
			this.TargetObject.PopupStateMachine.ChangeState(new DesperateBuyConfirmationPopupState(this.TargetObject, new System.Collections.Hashtable(){
				{ "desperateBuyCount", this.desperateBuyCount},
				{ "purchasedCallback", this.purchasedCallback },
				{ "quitCallback", this.quitCallback}
			}));
		}


		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			// Hides that follow a quit swap end here, without running any callback.
			if (!this.purchaseFlowComplete)
			{
				return;
			}

			if (this.purchased)
			{
				if (this.purchasedCallback != null)
				{
					this.purchasedCallback();
				}
			}
		}


		public override void OnExit()
		{
            // ESC is unbound here as well, for exits through a purchase, where OnQuitSelected
            // never ran.
            Core.ESCKeyHandler.RemoveListener(this.OnQuitSelected);
			OverlayUI.EnableGraphicRaycasters(true);
			base.OnExit();
		}
	}
}
