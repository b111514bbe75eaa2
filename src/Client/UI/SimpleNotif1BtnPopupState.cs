/*
 * Shows a one-button notice whose text and button label come from the state data Hashtable, with
 * an optional onBtnClick callback that runs after the popup has been hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Core;

using Poker.Client.GameStates.Overlay;

using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class SimpleNotif1BtnPopupState : BasePopupState
	{
		private SimpleNotif1BtnPopup popup;

		private string text;
		private string btnText;
		
		private PopupStateCallbackDelegate onButtonClicked = null;
		
		public SimpleNotif1BtnPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			// text and btnText are required, while onBtnClick is validated only when it is present
			// and non-null, so callers may leave it out.
			AssertStateData(new List<StateDataValidator>{
				new StateDataValidator("text", typeof(string)),
				new StateDataValidator("btnText", typeof(string))});

			text = stateData["text"] as string;
			btnText = stateData["btnText"] as string;

			if (stateData.ContainsKey("onBtnClick") && stateData["onBtnClick"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onBtnClick", typeof(PopupStateCallbackDelegate))});

				onButtonClicked = stateData["onBtnClick"] as PopupStateCallbackDelegate;
			}

			popup = TargetObject.CreatePopup(SimpleNotif1BtnPopup.UniqueID) as SimpleNotif1BtnPopup;
			
			RegisterPopup(popup);
			popup.Initialize(text, btnText, OnButtonClick);
			popup.Show();
			
			// Turns graphic raycasters off while the notice is up, and the button handler turns
			// them back on before completing.
			OverlayUI.EnableGraphicRaycasters(false);
		}
		
		void OnButtonClick()
		{			
			OverlayUI.EnableGraphicRaycasters(true);
		
			Complete();
		}
		
		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			// Runs after the base hide logic and receives this state, so callers react only once
			// the notice has gone.
			if (onButtonClicked != null)
			{
				onButtonClicked(this);
			}
		}
	}
}
