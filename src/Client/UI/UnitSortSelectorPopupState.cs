/*
 * Shows the unit sort selector for the UnitSortData given in the state data, and calls an optional
 * closed callback once the popup has been hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Core;

using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;

namespace Poker.Client.UI
{
	public class UnitSortSelectorPopupState : BasePopupState
	{
		private UnitSortSelectorPopup popup;
		
		private System.Action closedCallback;
		
		public UnitSortSelectorPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			AssertStateData(new List<StateDataValidator>{
				new StateDataValidator("unitSortData", typeof(UnitSortData))});

			// Takes the callback only when the value is a System.Action, and any other value is
			// ignored without an error.
			if (stateData.ContainsKey("closedCallback") && stateData["closedCallback"] is System.Action)
				closedCallback = stateData["closedCallback"] as System.Action;

			popup = TargetObject.CreatePopup(UnitSortSelectorPopup.UniqueID) as UnitSortSelectorPopup;
			RegisterPopup(popup);
			popup.Initialize(stateData["unitSortData"] as UnitSortData, OnExitClick);
			popup.Show();
		}
		
		void OnExitClick()
		{
			Complete();
		}
		
		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);
			
			if (closedCallback != null)
			{
				// Clears the field before invoking it, so the callback runs at most once even if
				// OnPopupHidden is called again, including from inside the callback.
				System.Action callback = closedCallback;
				closedCallback = null;
				
				callback();
			}
		}
	}
}
