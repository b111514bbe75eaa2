/*
 * An overlay state that opens the help popup. On entry it requires a location in its state data,
 * optionally takes a closedCallback, turns off the overlay's graphic raycasters, then creates,
 * registers and shows the popup. A close from the popup turns the raycasters back on and completes
 * the state. When the base state reports the popup hidden, the stored callback runs once.
 */
namespace Poker.Client.UI.FTUE
{
    using Core;
    using Poker.Client.GameStates.Overlay;
    using System.Collections;
    using System.Collections.Generic;
    using System;
    using Poker.Shared.DataModel;
    using Poker.Shared.Managers;
    using UnityEngine.Events;

    public class FTUEHelpMenuPopupState : BasePopupState
    {
        private FTUEHelpMenuPopup popup;
        
        private Action closedCallback;
        
        public FTUEHelpMenuPopupState( OverlayUI targetObject, Hashtable stateData ) : base( targetObject, stateData )
        {
        }

        public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine )
        {
            base.OnEnter( lastStateName, lastStateData, stateMachine );

            this.AssertStateData (
                new List<StateDataValidator>()
                {
                    new StateDataValidator( "location", typeof( FTUEHelpMenuDef.Locations ) )
                }
            );
            
            // A closedCallback value that is not an Action is ignored.
            if ( stateData[ "closedCallback" ] != null &&
                 stateData[ "closedCallback" ] is Action )
            {
                this.closedCallback = stateData[ "closedCallback" ] as Action;
            }
            // The raycasters stay off until OnCloseClicked turns them back on.
            OverlayUI.EnableGraphicRaycasters( false );
            this.popup = this.TargetObject.CreatePopup( FTUEHelpMenuPopup.UniqueID ) as FTUEHelpMenuPopup;
            this.RegisterPopup( this.popup );
            this.popup.Initialize( ( FTUEHelpMenuDef.Locations )stateData[ "location" ], this.OnCloseClicked );
            
            this.popup.Show();
        }

        private void OnCloseClicked()
        {
            // Ignores a close while the popup reports itself inactive.
            if (! this.popup.Active )
            {
                return;
            }
            ESCKeyHandler.RemoveListener( this.OnCloseClicked );
            
            OverlayUI.EnableGraphicRaycasters( true );
            
            this.Complete();
        }
        
        protected override void OnPopupHidden( Popup popup )
        {
            base.OnPopupHidden( popup );
            
            if ( this.closedCallback != null )
            {
                // The field is cleared before the call, so the callback runs at most once even if
                // the hidden notice arrives again.
                Action callback = this.closedCallback;
                this.closedCallback = null;
                callback();
            }
        }
    }
}
