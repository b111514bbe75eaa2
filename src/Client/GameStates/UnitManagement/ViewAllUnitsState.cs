/*
 * List of every owned unit. Entering turns on both stat types, the in-use flag and the
 * promotion-pip flag in the shared sort data, creates the all-units view, links it to this state,
 * hides the selector, refreshes and shows the view with navigation and HUD. Exiting clears the two
 * flags, hides and destroys the view, and finishes the exit.
 */
using Core;
using Poker.Client.GameStates.Overlay;
using System.Collections;
using UnityEngine;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class ViewAllUnitsState : BaseUnitManagementState
    {
        public const string STATE_NAME = "ViewAllUnitsState";

        public ViewAllUnitsState(UnitManagementUI targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.Both;
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesInUseFlag = true;
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesShowPromotionPipsFlag = true;

			TargetObject.CreateAllView();
			TargetObject.AllUnitsView.State = this;
			TargetObject.ActivateSelector(false);

			// The argument is false only when coming back from UnitInfoState; any other previous
			// state passes true.
			TargetObject.AllUnitsView.UpdateView(lastStateName != UnitInfoState.STATE_NAME);

            GameStateController.Instance.Overlay.ShowNavigationAndHUD();
			TargetObject.AllUnitsView.Show();

            base.OnVisible();
        }

        public override void OnExit()
        {
			// Only the two flags set on entry are cleared; the stat type stays Both.
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesInUseFlag = false;
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesShowPromotionPipsFlag = false;

			TargetObject.AllUnitsView.Hide();
			TargetObject.DestroyAllView();

			OnExitComplete(null);

            base.OnExit();
        }
    }
}
