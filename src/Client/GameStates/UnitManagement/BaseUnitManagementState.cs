/*
 * Base for unit management sub-states. It times each state in two stages named after the concrete
 * type: Initialize runs from OnEnter to OnVisible, then IdleInState runs from OnVisible to OnExit.
 * OnVisible also logs an ENTER_STATE analytics event. OnExitComplete passes a view's exit
 * completion on through ExitCompleteEvent, and the loading-panel helpers show a simple panel and
 * react once it is shown.
 */
using System.Collections;
using UnityEngine;
using Core;
using Poker.Client.Analytics;

namespace Poker.Client.GameStates.UnitManagement
{
	public class BaseUnitManagementState : State<UnitManagementUI>
	{
		public delegate void ExitCompleteDelegate(BaseUnitManagementState previousState);
		public event ExitCompleteDelegate ExitCompleteEvent;

		public BaseUnitManagementState(UnitManagementUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

			TimerUtils.StartSingleInstanceTimer("UnitManagementState." + GetType().Name + ".Initialize");
        }       

		public virtual void OnVisible()
		{
			string suffix = "." + GetType().Name;
			// Worked through: a type "FooState" gives ".FooState" and then ".Foo". Replace removes
			// every "State", not only a trailing one.
			suffix = suffix.Replace ("State",string.Empty);
			AnalyticsManager.CreateEvent ("ENTER_STATE", suffix, true);

			TimerUtils.EndSingleInstanceTimer("UnitManagementState." + GetType().Name + ".Initialize");
			// The Initialize timer ends only if OnEnter ran first; IdleInState then ends in
			// OnExit.
			TimerUtils.StartSingleInstanceTimer("UnitManagementState." + GetType().Name + ".IdleInState");
		}

        public override void OnExit()
        {
			base.OnExit();
			TimerUtils.EndSingleInstanceTimer("UnitManagementState." + GetType().Name + ".IdleInState");
        }

		protected virtual void OnExitComplete(BaseUnitManagementView view)
		{
			if(view != null)
			{
				// Detaches from the view so a single exit is relayed only once.
				view.ExitCompleteEvent -= OnExitComplete;
			}

			if(ExitCompleteEvent != null)
			{
				ExitCompleteEvent(this);
			}
		}

        /////////////////////////////////
		/// SIMPLE LOADING PANEL FUNCTIONS
		////////////////////////////////
		protected void ShowLoadingPanel()
		{
			// Subscribed before the panel is shown so a shown event raised during the call isn't
			// missed. OnLoadingPanelShown removes it, so overrides should call the base method.
			Overlay.OverlayUI.Instance.LoadingPanelShown += OnLoadingPanelShown;
            Overlay.OverlayUI.Instance.ShowSimpleLoadingPanel();
		}

		protected void HideLoadingPanel()
		{
            Overlay.OverlayUI.Instance.HideSimpleLoadingPanel();
		}

		protected virtual void OnLoadingPanelShown()
		{
			Overlay.OverlayUI.Instance.LoadingPanelShown -= OnLoadingPanelShown;
		}

		/////////////////////////////////
		/// PUBLIC GETTERS
		////////////////////////////////
		public UnitManagementUI UnitManagementUI
		{
			get { return TargetObject; }
		}
	}
}
