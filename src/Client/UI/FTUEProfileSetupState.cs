/*
 * Shows the profile setup popup and blocks raycasters until the popup reports success, then
 * completes the state. The optional completeCallback from stateData runs only after the popup is
 * hidden, and only if success was reported, so closing any other way calls nothing.
 */
using Core;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using System.Collections;
using System.Collections.Generic;

namespace Poker.Client.UI
{
	/// <summary>
	/// Profile setup event popup
	/// </summary>
	public class FTUEProfileSetupState : BasePopupState
	{
		private FTUEProfileSetup popup;
		private System.Action completeCallback;
		private FTUEEvent ftueEvent;

		public FTUEProfileSetupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			// This state accepts null stateData, in which case there is simply no callback.
			if (stateData != null && stateData.ContainsKey("completeCallback") && stateData["completeCallback"] != null)
			{
				AssertStateData(new List<StateDataValidator>{
					new StateDataValidator("completeCallback", typeof(System.Action))
				});
				completeCallback = stateData["completeCallback"] as System.Action;
			}

			popup = TargetObject.CreatePopup(FTUEProfileSetup.UniqueID) as FTUEProfileSetup;
			RegisterPopup(popup);
			popup.Initialize(OnSuccess);
			popup.Show();
			OverlayUI.EnableGraphicRaycasters(false);
		}

		/// <summary>
		/// Set only by OnSuccess; the hide handler uses it to tell a finished setup from any other
		/// close.
		/// </summary>
		private bool succeeded;

		private void OnSuccess()
		{
			succeeded = true;
			OverlayUI.EnableGraphicRaycasters(true);
			Complete();
		}

		/// <summary>
		/// On popup removed from the stack, call the sucessful callback if the popup succeeded
		/// </summary>
		/// <param name="popup">Not used</param>
		protected override void OnPopupHidden(Popup popup)
		{
			base.OnPopupHidden(popup);

			if(succeeded)
			{
				if (completeCallback != null)
				{
					completeCallback();
				}
			}
		}
	}
}
