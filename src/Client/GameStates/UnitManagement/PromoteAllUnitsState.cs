/*
 * Bulk promotion screen. Entering hides the selector, widens the shared sort data to both PvE and
 * PvP stats with the in-use flag on, shows navigation and HUD, then refreshes and shows the
 * promote-all view. Exiting turns the in-use flag back off and hides the view. The view is only
 * shown and hidden here, never created or destroyed, so it has to exist already on the UI object.
 */
using Core;
using Poker.Client.GameStates.Overlay;
using System.Collections;
using UnityEngine;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class PromoteAllUnitsState : BaseUnitManagementState
    {
        public const string STATE_NAME = "UpgradeAllUnitsState";

		public PromoteAllUnitsState(UnitManagementUI targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            TargetObject.CreatePromoteAllView();
            TargetObject.ActivateSelector(false);
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.Both;
            TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesInUseFlag = true;

            GameStateController.Instance.Overlay.ShowNavigationAndHUD();
			TargetObject.PromoteAllUnitsView.UpdateView(true, true);
			TargetObject.PromoteAllUnitsView.Show();

            base.OnVisible();
        }

        public override void OnExit()
        {
            TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesInUseFlag = false;

			TargetObject.PromoteAllUnitsView.Hide();
			TargetObject.DestroyPromoteAllView();

			OnExitComplete(null);

            base.OnExit();
        }
    }
}
