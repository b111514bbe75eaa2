/*
 * Shows the boost popup with a required "text" entry and an optional "onBtnClick" callback from
 * stateData. Graphic raycasters are disabled once the popup is shown. The button handler
 * re-enables them, runs the callback right away, before the popup is hidden, and then completes
 * the state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.WorldMap;
using Poker.Client.UI;

namespace Poker.Client.UI
{
	public class BoostPopupState : BasePopupState
	{
		private BoostPopup popup;
		private string text;
		private PopupStateCallbackDelegate onButtonClicked;

		public BoostPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}


		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			//
			// Validate provided stateData valeus
			//
			this.AssertStateData(new List<State<OverlayUI>.StateDataValidator>() {
				new StateDataValidator("text", typeof(string))
			});

			// "text" is required: AssertStateData above checks it before it is read, unlike the
			// optional callback below.
			this.text = stateData["text"] as string;

			if (stateData.ContainsKey("onBtnClick") && stateData["onBtnClick"] != null)
			{
				this.AssertStateData(new List<State<OverlayUI>.StateDataValidator>() {
					new StateDataValidator("onBtnClick", typeof(PopupStateCallbackDelegate))
				});

				this.onButtonClicked = stateData["onBtnClick"] as PopupStateCallbackDelegate;
			}


			// Create and register our popup
			this.popup = (BoostPopup)this.TargetObject.CreatePopup(BoostPopup.UniqueID);
			this.RegisterPopup(this.popup);
			this.popup.Initialize(this.text, this.OnButtonClick);
			this.popup.Show();
			// Disabled after Show; only OnButtonClick turns them back on in this state.
			OverlayUI.EnableGraphicRaycasters(false);
		}


		private void OnButtonClick()
		{
			OverlayUI.EnableGraphicRaycasters(true);
			if (this.onButtonClicked != null)
			{
				// Runs while the popup is still showing; callers of this state do not wait for a
				// hide, as ally invite callers do.
				this.onButtonClicked(this);
			}

			Complete();
		}
	}
}
