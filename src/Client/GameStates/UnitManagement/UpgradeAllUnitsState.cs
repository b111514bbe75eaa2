/*
 * Bulk upgrade screen, set up in the same way as promote-all. Entering hides the selector, sets
 * the shared sort data to both stat types with the in-use flag on, shows navigation and HUD, then
 * refreshes and shows the upgrade-all view. Exiting clears the in-use flag and hides the view. The
 * view is never created or destroyed here, so it must already exist on the UI object.
 */
using Core;
using Poker.Client.GameStates.Overlay;
using System.Collections;
using UnityEngine;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class UpgradeAllUnitsState : BaseUnitManagementState
    {
        public const string STATE_NAME = "UpgradeAllUnitsState";

		public UpgradeAllUnitsState(UnitManagementUI targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            TargetObject.CreateUpgradeAllView();
            TargetObject.ActivateSelector(false);
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.Both;
            TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesInUseFlag = true;

            GameStateController.Instance.Overlay.ShowNavigationAndHUD();
			// Unlike the promote-all view, UpdateView here takes a single true argument.
			TargetObject.UpgradeAllUnitsView.UpdateView(true);
			TargetObject.UpgradeAllUnitsView.Show();

            base.OnVisible();
        }

        public override void OnExit()
        {
            TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesInUseFlag = false;

			TargetObject.UpgradeAllUnitsView.Hide();
			TargetObject.DestroyUpgradeAllView();

			OnExitComplete(null);

            base.OnExit();
        }
    }
}
