/*
 * Reads the error code, message and button label from stateData and shows an error popup with one
 * button, blocking graphic raycasters while it is up. Pressing the button restores raycasters and
 * completes the state. The optional onBtnClick callback runs only once the popup has been hidden,
 * and it receives this state.
 */
using Core;
using Poker.Client.GameStates.Overlay;
using System.Collections;
using System.Collections.Generic;

namespace Poker.Client.UI
{
	/// <summary>
	/// Shows an error from a failed network action.  Parameters are in stateData.
	/// </summary>
	public class ErrorPopupState : BasePopupState
	{
		public ErrorPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			AssertStateData(new List<StateDataValidator> { 
				new StateDataValidator("errorCode", typeof(string)),
				new StateDataValidator("text", typeof(string)),
				new StateDataValidator("btnText", typeof(string)),
			});

			errorCode = stateData["errorCode"] as string;
			text = stateData["text"] as string;
			btnText = stateData["btnText"] as string;
			// onBtnClick is optional and is checked against PopupStateCallbackDelegate only when
			// it is present and non-null.
			if (stateData.ContainsKey("onBtnClick") && stateData["onBtnClick"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onBtnClick", typeof(PopupStateCallbackDelegate))
				});
				onButtonClicked = stateData["onBtnClick"] as PopupStateCallbackDelegate;
			}

			popup = TargetObject.CreatePopup(ErrorPopup.UniqueID) as ErrorPopup;
			RegisterPopup(popup);
			popup.Initialize(text, errorCode, btnText, OnButtonClick);
			OverlayUI.EnableGraphicRaycasters(false);
		}

		private void OnButtonClick()
		{
			OverlayUI.EnableGraphicRaycasters(true);
			this.Complete();
		}

		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			// Stays null when onBtnClick was absent, and hiding then does nothing beyond the base
			// handling.
			if (onButtonClicked != null)
			{
				onButtonClicked(this);
			}
		}

		private ErrorPopup popup;
		private string errorCode;
		private string text;
		private string btnText;
		private PopupStateCallbackDelegate onButtonClicked;
	}
}
