/*
 * Shows a two-button notice driven by the state data Hashtable, with optional callbacks for each
 * button and for cancel. Each button, or the ESC key, records which choice closed the popup,
 * re-enables graphic raycasters and completes the state. The matching callback then runs from
 * OnPopupHidden after the popup is hidden, and it receives this state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Core;

using Poker.Client.GameStates.Overlay;

using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class SimpleNotif2BtnPopupState : BasePopupState
	{
		private SimpleNotif2BtnPopup popup;

		private string text;
		private string btnText_1;
		private string btnText_2;
		
		private PopupStateCallbackDelegate onButtonClicked_1 = null;
		private PopupStateCallbackDelegate onButtonClicked_2 = null;
		
		private PopupStateCallbackDelegate onCancel = null;
		
		/// <summary>
		/// Each close sets only one of these flags, and OnPopupHidden checks them in the order
		/// button 1, button 2, cancel.
		/// </summary>
		private bool btn1WasClicked = false;
		private bool btn2WasClicked = false;
		private bool wasCanceled = false;
		
		public SimpleNotif2BtnPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			// The three strings are required, while each callback key is validated only when it is
			// present and non-null.
			AssertStateData(new List<StateDataValidator>{
				new StateDataValidator("text", typeof(string)),
				new StateDataValidator("btnText_1", typeof(string)),
				new StateDataValidator("btnText_2", typeof(string))});

			text = stateData["text"] as string;
			btnText_1 = stateData["btnText_1"] as string;
			btnText_2 = stateData["btnText_2"] as string;

			if (stateData.ContainsKey("onBtnClick_1") && stateData["onBtnClick_1"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onBtnClick_1", typeof(PopupStateCallbackDelegate))});

				onButtonClicked_1 = stateData["onBtnClick_1"] as PopupStateCallbackDelegate;
			}
			
			if (stateData.ContainsKey("onBtnClick_2") && stateData["onBtnClick_2"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onBtnClick_2", typeof(PopupStateCallbackDelegate))});

				onButtonClicked_2 = stateData["onBtnClick_2"] as PopupStateCallbackDelegate;
			}
			
			if (stateData.ContainsKey("onCancel") && stateData["onCancel"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onCancel", typeof(PopupStateCallbackDelegate))});

				onCancel = stateData["onCancel"] as PopupStateCallbackDelegate;
			}

			popup = TargetObject.CreatePopup(SimpleNotif2BtnPopup.UniqueID) as SimpleNotif2BtnPopup;
			
			RegisterPopup(popup);
			popup.Initialize(text, btnText_1, btnText_2, OnButtonClick_1, OnButtonClick_2);
			popup.Show();
			
			OverlayUI.EnableGraphicRaycasters(false);
			
			// ESC cancels only when an onCancel callback was supplied; otherwise this state does
			// not listen for the key.
			if (onCancel != null)
				ESCKeyHandler.AddListener(OnCancel);
		}
		
		void OnButtonClick_1()
		{	
			if (onCancel != null)
				ESCKeyHandler.RemoveListener(OnCancel);

			btn1WasClicked = true;
		
			OverlayUI.EnableGraphicRaycasters(true);

			Complete();
		}
		
		void OnButtonClick_2()
		{	
			if (onCancel != null)
				ESCKeyHandler.RemoveListener(OnCancel);

			btn2WasClicked = true;
		
			OverlayUI.EnableGraphicRaycasters(true);

			Complete();
		}
		
		void OnCancel()
		{
			// Unregisters first, so later ESC presses no longer call this handler.
			ESCKeyHandler.RemoveListener(OnCancel);
			
			wasCanceled = true;
			
			OverlayUI.EnableGraphicRaycasters(true);
		
			Complete();
		}
		
		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			// When no flag is set, as when the popup is hidden some other way, no callback runs.
			if (btn1WasClicked)
			{
				if (onButtonClicked_1 != null)
				{
					onButtonClicked_1(this);
				}
			}
			else if (btn2WasClicked)
			{
				if (onButtonClicked_2 != null)
				{
					onButtonClicked_2(this);
				}
			}
			else if (wasCanceled)
			{
				if (onCancel != null)
				{
					onCancel(this);
				}
			}
			
			// Re-enables raycasters on every hide, including hides that did not go through a
			// button or cancel handler.
			OverlayUI.EnableGraphicRaycasters(true);
		}
	}
}
