/*
 * Deck-editing screen state. Entering builds the edit-deck view, hides the unit selector, shows
 * navigation and HUD, and links the view back to this state before showing it. Exiting hides and
 * then destroys the view before the base exit runs. The constructor already switches the shared
 * sort data to PvE stats, so just creating the state changes what the unit list offers, before
 * OnEnter is ever called.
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
    public class EditDeckState : BaseUnitManagementState
    {
        public const string STATE_NAME = "EditDeckState";

        public EditDeckState(UnitManagementUI targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
            TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.PvE;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

			TargetObject.CreateEditDeckView();
			TargetObject.ActivateSelector(false);
			GameStateController.Instance.Overlay.ShowNavigationAndHUD();
			TargetObject.EditDeckView.State = this;

			// The argument is false only when coming back from UnitInfoState; every other previous
			// state passes true.
			TargetObject.EditDeckView.Show(lastStateName != UnitInfoState.STATE_NAME);

            base.OnVisible();
        }

        public override void OnExit()
        {
			TargetObject.EditDeckView.Hide();
			TargetObject.DestroyEditDeckView();

            OnExitComplete(null);

            base.OnExit();
        }
    }
}
