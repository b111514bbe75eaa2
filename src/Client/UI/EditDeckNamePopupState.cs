/*
 * Lets the player rename a deck. "completeCallback" is optional; when it is present,
 * "playerCompanyEditVO" must also be present and is read with it. Done writes the new name into
 * ActiveCompanyVO locally, then sends EditDeckAPI.UpdateDeckName with ActiveCompanyIndex. Success
 * sets the success flag, and both success and failure complete the state, as does cancel. Every
 * completion re-enables graphic raycasters, and completeCallback receives the success flag after
 * the popup has been hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Client.GameStates.WorldMap;
using Poker.Client.API;

namespace Poker.Client.UI
{
    public class EditDeckNamePopupState : BasePopupState
    {
        private EditDeckNamePopup popup;
        System.Action<bool> completeCallback;
        PlayerCompanyEditVO playerCompanyEditVO;
        /// <summary>
        /// Stays false unless the server confirms the update, so cancel and failure both report
        /// false.
        /// </summary>
        bool success;

        public EditDeckNamePopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
        {
        }


        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            //
            // Validate provided stateData values
            //
            if (this.stateData != null && this.stateData.ContainsKey("completeCallback") && this.stateData["completeCallback"] != null)
            {
                // playerCompanyEditVO is read only in this branch, yet OnDone needs it, so a
                // rename requires both keys.
                this.AssertStateData(new List<StateDataValidator>() {
                    new StateDataValidator("completeCallback", typeof(System.Action<bool>)),
                    new StateDataValidator("playerCompanyEditVO", typeof(PlayerCompanyEditVO))
                });

                this.completeCallback = this.stateData["completeCallback"] as System.Action<bool>;
                this.playerCompanyEditVO = this.stateData["playerCompanyEditVO"] as PlayerCompanyEditVO;
            }

            // Create and register our popup
            this.popup = (EditDeckNamePopup)this.TargetObject.CreatePopup(EditDeckNamePopup.UniqueID);
            this.RegisterPopup(this.popup);
            this.popup.Initialize(this.OnDone, this.OnCancel);

            // Show!
            this.popup.Show();
            // Disabled after the popup is shown; the Complete override is what turns them back on.
            OverlayUI.EnableGraphicRaycasters(false);
        }


        void OnDone(string newDeckName)
        {
            // The local name changes before the server call and is not reverted if the call fails.
            this.playerCompanyEditVO.ActiveCompanyVO.Name = newDeckName;
            EditDeckAPI.Instance.UpdateDeckName(this.playerCompanyEditVO.ActiveCompanyIndex, newDeckName, OnDeckNameUpdated, OnDeckNameUpdateFailed);
        }


        void OnCancel()
        {
            this.Complete();
        }


        void OnDeckNameUpdated()
        {
            this.success = true;
            this.Complete();
        }


        void OnDeckNameUpdateFailed(string response)
        {
            Core.Logger.LogError("Deck name change failed with response: " + response);
            this.Complete();
        }


        /// <summary>
        /// Done, cancel, success and failure all end here, so raycasters are restored after the
        /// base Complete on every path.
        /// </summary>
        public override void Complete()
        {
            base.Complete();
            OverlayUI.EnableGraphicRaycasters(true);
        }


        protected override void OnPopupHidden(Popup popup)
        {
            base.OnPopupHidden(popup);

            if (this.completeCallback != null)
            {
                // For example, a cancel gives false, and a rename that the server confirmed gives
                // true.
                this.completeCallback(this.success);
            }
        }
    }
}
