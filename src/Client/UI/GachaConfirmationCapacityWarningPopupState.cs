/*
 * Shows a purchase confirmation with body text, a capacity warning and two labelled buttons, all
 * required in stateData, plus optional callbacks for each button and for cancel. Each button
 * handler, or the ESC key when an onCancel callback is given, sets a flag, restores raycasters and
 * completes the state. When the popup is hidden, the callback for the recorded choice is called
 * with this state, checking button 1, then button 2, then cancel.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using UnityEngine.Events;

namespace Poker.Client.UI
{
	/// <summary>
	/// Purchase confirmation with capacity warning.  Parameters are in stateData.
	/// </summary>
	public class GachaConfirmationCapacityWarningPopupState : BasePopupState
	{
		public GachaConfirmationCapacityWarningPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			AssertStateData(new List<StateDataValidator> {
				new StateDataValidator("bodyText", typeof(string)),
				new StateDataValidator("warningText", typeof(string)),
				new StateDataValidator("btnText_1", typeof(string)),
				new StateDataValidator("btnText_2", typeof(string)),
			});

			bodyText = stateData["bodyText"] as string;
			warningText = stateData["warningText"] as string;
			btnText_1 = stateData["btnText_1"] as string;
			btnText_2 = stateData["btnText_2"] as string;
			// Each callback is optional. A missing or null entry skips its type check, and that
			// choice then completes the state without notifying anyone.
			if (stateData.ContainsKey("onBtnClick_1") && stateData["onBtnClick_1"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onBtnClick_1", typeof(PopupStateCallbackDelegate))
				});
				onButtonClicked_1 = stateData["onBtnClick_1"] as PopupStateCallbackDelegate;
			}
			if (stateData.ContainsKey("onBtnClick_2") && stateData["onBtnClick_2"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onBtnClick_2", typeof(PopupStateCallbackDelegate))
				});
				onButtonClicked_2 = stateData["onBtnClick_2"] as PopupStateCallbackDelegate;
			}
			if (stateData.ContainsKey("onCancel") && stateData["onCancel"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("onCancel", typeof(PopupStateCallbackDelegate))
				});
				onCancel = stateData["onCancel"] as PopupStateCallbackDelegate;
			}

			popup = TargetObject.CreatePopup(GachaConfirmationCapacityWarningPopup.UniqueID) as GachaConfirmationCapacityWarningPopup;
			RegisterPopup(popup);
			popup.Initialize(bodyText, warningText, btnText_1, btnText_2, OnButtonClick_1, OnButtonClick_2);
			popup.Show();
			OverlayUI.EnableGraphicRaycasters(false);
			// ESC is wired only when a cancel callback exists; without one, this state does not
			// handle ESC at all.
			if (onCancel != null)
			{
				ESCKeyHandler.AddListener(OnCancel);
			}
		}

		private void OnButtonClick_1()
		{
			ESCKeyHandler.RemoveListener(OnCancel);
			btn1WasClicked = true;
			OverlayUI.EnableGraphicRaycasters(true);
			this.Complete();
		}

		private void OnButtonClick_2()
		{
			ESCKeyHandler.RemoveListener(OnCancel);
			btn2WasClicked = true;
			OverlayUI.EnableGraphicRaycasters(true);
			this.Complete();
		}

		private void OnCancel()
		{
			ESCKeyHandler.RemoveListener(OnCancel);
			wasCanceled = true;
			OverlayUI.EnableGraphicRaycasters(true);
			this.Complete();
		}

		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			// When none of the flags is set, no callback runs.
			if(btn1WasClicked) 
			{
				if(onButtonClicked_1 != null) 
				{
					onButtonClicked_1(this);
				}
			} 
			else if(btn2WasClicked) 
			{
				if(onButtonClicked_2 != null) 
				{
					onButtonClicked_2(this);
				}
			}
			else if(wasCanceled)
			{
				if(onCancel != null) 
				{
					onCancel(this);
				}
			}
			// Raycasters end up enabled whatever closed the popup, including a close that set none
			// of the flags.
			OverlayUI.EnableGraphicRaycasters(true);
		}

		private GachaConfirmationCapacityWarningPopup popup;
		private string bodyText;
		private string warningText;
		private string btnText_1;
		private string btnText_2;
		private PopupStateCallbackDelegate onButtonClicked_1;
		private PopupStateCallbackDelegate onButtonClicked_2;
		private PopupStateCallbackDelegate onCancel;
		/// <summary>
		/// Each handler sets only its own flag, and OnPopupHidden reads the flags in this order.
		/// </summary>
		private bool btn1WasClicked;
		private bool btn2WasClicked;
		private bool wasCanceled;
	}
}
