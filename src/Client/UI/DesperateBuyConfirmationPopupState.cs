/*
 * Yes/no confirmation shown when the player tries to leave the desperate buy offer. It requires
 * "desperateBuyCount", "purchasedCallback" and "quitCallback" in stateData. No, or ESC, replaces
 * this state with a new DesperateBuyPopupState that carries the same three values, so the player
 * can move back and forth between the two screens. Yes marks the quit and completes, and
 * quitCallback runs only after the popup has been hidden. Graphic raycasters are disabled while
 * this state is active and re-enabled in OnExit.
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
    /// Holds state for the Y/N "are you sure you want to quit" popup within the Desperate Buy feature.
    /// </summary>
	public class DesperateBuyConfirmationPopupState : BasePopupState
	{
		private SimpleNotif2BtnPopup popup;
		private System.Action purchasedCallback;
		private System.Action quitCallback;
		private int desperateBuyCount;
		/// <summary>
		/// Set only by Yes. The No path swaps states without setting it, so quitCallback does not
		/// run there.
		/// </summary>
		private bool shouldQuit;

		public DesperateBuyConfirmationPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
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

			// Unboxing is safe here because the validator above has checked that the value is an
			// int.
			this.desperateBuyCount = (int)this.stateData["desperateBuyCount"];
			this.purchasedCallback = this.stateData["purchasedCallback"] as System.Action;
			this.quitCallback = this.stateData["quitCallback"] as System.Action;

            this.popup = this.TargetObject.CreatePopup(SimpleNotif2BtnPopup.UniqueID) as SimpleNotif2BtnPopup;
            this.RegisterPopup(this.popup);
            // Argument order matters: the "no" label and OnNoBtn are the first button, and "yes"
            // and OnYesBtn the second.
            this.popup.Initialize(Localization.Get("desperate_buy_cancel_caption"), Localization.Get("no"), Localization.Get("yes"), this.OnNoBtn, this.OnYesBtn);
            this.popup.Show();
            
         

            OverlayUI.EnableGraphicRaycasters(false);
			Core.ESCKeyHandler.AddListener(this.OnNoBtn);

		}


		private void OnNoBtn()
		{
			Core.ESCKeyHandler.RemoveListener(this.OnNoBtn);

            // ChangeState swaps the two popups rather than stacking them, and the three values are
            // passed along unchanged.
            this.TargetObject.PopupStateMachine.ChangeState(new DesperateBuyPopupState(this.TargetObject, new System.Collections.Hashtable()
			{
				{ "desperateBuyCount", this.desperateBuyCount},
				{ "purchasedCallback", this.purchasedCallback},
				{ "quitCallback", this.quitCallback}
			}));
            
        }



        private void OnYesBtn()
        {
            this.shouldQuit = true;
            Complete();
        }


        protected override void OnPopupHidden(Popup popup)
        {
            base.OnPopupHidden(popup);

            // Quitting is held back until the popup has finished hiding, and only after Yes.
            if (this.shouldQuit && this.quitCallback != null)
            {
                this.quitCallback();
            }
        }


        public override void OnExit()
        {
            // Needed for the Yes path, where OnNoBtn never ran to unbind ESC.
            Core.ESCKeyHandler.RemoveListener(this.OnNoBtn);
            OverlayUI.EnableGraphicRaycasters(true);
            base.OnExit();
        }
    }
}
