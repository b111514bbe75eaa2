/*
 * Asks the player to confirm quitting with a two-button popup: No and ESC keep playing, and Yes
 * quits. Both callbacks are required, and the chosen one runs only after the popup has hidden.
 * Graphic raycasters are off while the popup shows; OnExit turns them back on and removes the ESC
 * listener.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.GameStates.Overlay;
using UnityEngine.Events;

namespace Poker.Client.UI
{
    public class QuitConfirmationPopupState : BasePopupState
	{
		// Data
		private SimpleNotif2BtnPopup popup;
		private System.Action continueCallback;
		private System.Action quitCallback;
		/// <summary>
		/// False unless Yes was pressed, so any other way of hiding runs the continue callback.
		/// </summary>
		private bool shouldQuit;

		// Constructor \ Public
		public QuitConfirmationPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		// Methods
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{

			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			AssertStateData( new List<StateDataValidator>() 
			                {
				new StateDataValidator( "continueCallback", typeof(System.Action)),
				new StateDataValidator( "quitCallback", typeof(System.Action))
			});
			
			// Continue callback
			continueCallback = stateData["continueCallback"] as System.Action;
			
			// Quit callback
			quitCallback = stateData["quitCallback"] as System.Action;
			
			popup = TargetObject.CreatePopup( SimpleNotif2BtnPopup.UniqueID) as SimpleNotif2BtnPopup;
			RegisterPopup( popup);
			popup.Initialize(Localization.Get("desperate_buy_cancel_caption"), Localization.Get("no"), Localization.Get("yes"), OnNoBtn, OnYesBtn);
			popup.Show();
			
			OverlayUI.EnableGraphicRaycasters(false);
			
			ESCKeyHandler.AddListener(OnNoBtn);
		}
		
		void OnNoBtn()
		{
			shouldQuit = false;
			Complete();
		}
		
		void OnYesBtn()
		{
			shouldQuit = true;
			Complete();
		}
		
		protected override void OnPopupHidden( Popup popup)
		{
			base.OnPopupHidden(popup);
			
			if (shouldQuit)
			{
				if(null != quitCallback) quitCallback();
			}
			else
			{
				if(null != continueCallback) continueCallback();
			}
		}
		
		public override void OnExit()
		{
			OverlayUI.EnableGraphicRaycasters(true);
			// This cleanup is done here rather than in the button handlers, so it also happens
			// when the state exits without a button press.
			ESCKeyHandler.RemoveListener(OnNoBtn);
			
			base.OnExit();
		}
	}
}
