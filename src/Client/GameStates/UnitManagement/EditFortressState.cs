/*
 * Fortress-defence editing state, built like the deck editor. Entering creates the edit-fortress
 * view, hides the selector, shows navigation and HUD, points the view at this state and shows it.
 * Exiting hides, then destroys, the view and finishes the exit. The constructor sets the shared
 * sort data to PvP stats, so the filter changes when the state object is created, not when it is
 * entered.
 */
using System.Collections;
using Core;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.PostGame;
using Poker.Client.GameStates.Shared.UnitInfo;
using UnityEngine;
using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class EditFortressState : BaseUnitManagementState
    {
        public const string STATE_NAME = "EditFortressState";

        public EditFortressState(UnitManagementUI targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
            TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.PvP;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            TargetObject.CreateEditFortressView();
            TargetObject.ActivateSelector(false);
            GameStateController.Instance.Overlay.ShowNavigationAndHUD();
            TargetObject.EditFortressView.State = this;
            // Unlike the deck editor, Show gets no argument here, so the view is not told which
            // state came before.
            TargetObject.EditFortressView.Show();

            base.OnVisible();
        }

        public override void OnExit()
        {
            TargetObject.EditFortressView.Hide();
            TargetObject.DestroyEditFortressView();

            OnExitComplete(null);

            base.OnExit();
        }
    }
}
