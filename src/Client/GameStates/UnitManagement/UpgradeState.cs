/*
 * Upgrade screen for one unit, passed as a PlayerUnitVO under "playerUnitVO". Entering sets the
 * shared sort data to both stat types with the in-use flag on, checks the state data, creates the
 * upgrade view, links it to this state and shows it with that unit, and shows only the top HUD.
 * Exiting clears the in-use flag, then hides and destroys the view.
 */
using Poker.Client.GameStates.Shared.UnitInfo;
using Core;
using System.Collections;
using System.Collections.Generic;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class UpgradeState : BaseUnitManagementState
    {
        public const string STATE_NAME = "UpgradeState";

        public UpgradeState(UnitManagementUI targetObject, Hashtable stateData) : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.Both;
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesInUseFlag = true;

			AssertStateData( new List<StateDataValidator>
				{
					new StateDataValidator("playerUnitVO", typeof(PlayerUnitVO))
				});

			TargetObject.CreateUpgradeView();
			TargetObject.UpgradeView.State = this;

			TargetObject.UpgradeView.Show(stateData["playerUnitVO"] as PlayerUnitVO);
			GameStateController.Instance.Overlay.ShowTopHUD();

			base.OnVisible();
        }

        public override void OnExit()
        {
			// Only the in-use flag is reset; AvailableUnitStatType stays Both for whichever state
			// is entered next.
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.UsesInUseFlag = false;

			TargetObject.UpgradeView.Hide();
			TargetObject.DestroyUpgradeView();

			OnExitComplete(null);

			base.OnExit();
        }
	}
}
