/*
 * Shows the end-of-event results popup with the player's rank and score texts, both required in
 * the state data, and offers claim and close buttons. Either button, or ESC for close, records
 * which one was used, re-enables the overlay's graphic raycasters and completes the state. Once
 * the popup has hidden, the matching optional callback is invoked with this state.
 */
using UnityEngine;
using Core;
using System.Collections;
using System.Collections.Generic;
using Poker.Client.GameStates.Overlay;
using Poker.Client.API;
using UnityEngine.Events;

namespace Poker.Client.UI
{

	public class PvPEventCompletePopupState : BasePopupState
	{
		// Data
		private PvPEventCompletePopup popup;
		private string rankText;
		private string scoreText;
		private BasePopupState.PopupStateCallbackDelegate onClaimRewardBtnClick;
		private BasePopupState.PopupStateCallbackDelegate onCloseBtnClick;
		/// <summary>
		/// Decides in OnPopupHidden which callback runs; false also covers a hide that came from
		/// neither button.
		/// </summary>
		private bool claimBtnWasClicked;

		// Constructor \ Public
		public PvPEventCompletePopupState(Poker.Client.GameStates.Overlay.OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}


		// Methods
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{

			base.OnEnter(lastStateName, lastStateData, stateMachine);
			AssertStateData( new List<StateDataValidator>() { 
				new StateDataValidator( "rankText", typeof(string)),
				new StateDataValidator( "scoreText", typeof(string))
			});
			
			// Get user's new rank
			rankText = stateData["rankText"] as string;
			
			// Get user's score data
			scoreText = stateData["scoreText"] as string;
			
			// Get optional claim reward callback
			if ( stateData.ContainsKey("onClaimRewardBtnClick") && stateData["onClaimRewardBtnClick"] != null )
			{
				// The optional callbacks are type-checked only when present and non-null, so
				// callers may leave them out.
				AssertStateData(new List<StateDataValidator>() { 
					new StateDataValidator( "onClaimRewardBtnClick", typeof(BasePopupState.PopupStateCallbackDelegate)) });
				onClaimRewardBtnClick = stateData["onClaimRewardBtnClick"] as BasePopupState.PopupStateCallbackDelegate;
			}
			
			// Get optional close callback
			if ( stateData.ContainsKey("onCloseBtnClick") && stateData["onCloseBtnClick"] != null )
			{
				AssertStateData(new List<StateDataValidator>() { 
					new StateDataValidator( "onCloseBtnClick", typeof(BasePopupState.PopupStateCallbackDelegate)) });
				onCloseBtnClick = stateData["onCloseBtnClick"] as BasePopupState.PopupStateCallbackDelegate;
			}
			
			popup = (PvPEventCompletePopup)TargetObject.CreatePopup( PvPEventCompletePopup.UniqueID);
			RegisterPopup( popup);
			popup.Initialize( rankText, scoreText, OnClaimRewardBtnClicked, OnCloseBtnClicked);
			popup.Show();
			
			// Disable top hud buttons
			OverlayUI.EnableGraphicRaycasters(false);
			
			ESCKeyHandler.AddListener(OnCloseBtnClicked);
		}

		void OnClaimRewardBtnClicked()
		{
			// Guards against a second click or ESC press after the popup is no longer active.
			if (!popup.Active) { return; }
			ESCKeyHandler.RemoveListener(OnCloseBtnClicked);
			claimBtnWasClicked = true;
            OverlayUI.EnableGraphicRaycasters(true);
			Complete();
		}
		
		void OnCloseBtnClicked()
		{
			if (!popup.Active) { return; }
			ESCKeyHandler.RemoveListener(OnCloseBtnClicked);
			claimBtnWasClicked = false;
            OverlayUI.EnableGraphicRaycasters(true);
			Complete();
		}
		
		protected override void OnPopupHidden( Popup popup)
		{
			// Removed again here so the ESC listener is also dropped when the popup hides by a
			// path other than the two buttons.
			ESCKeyHandler.RemoveListener(OnCloseBtnClicked);
			base.OnPopupHidden(popup);
			
			if (claimBtnWasClicked)
			{
				// The callback receives this state as its argument.
				if(null != onClaimRewardBtnClick) onClaimRewardBtnClick(this);
			}
			else
			{
				if(null != onCloseBtnClick) onCloseBtnClick(this);
			}
		}
	}
}
