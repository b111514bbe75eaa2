/*
 * Evolution screen for a single unit, which must arrive as a PlayerUnitVO under the "playerUnitVO"
 * key of the state data. Entering creates the evolution view, links it to this state, fills it
 * with that unit and shows it. Exiting hides and destroys the view. The constructor sets the
 * shared sort data to PvE stats as soon as the state is created.
 */
using Poker.Client.GameStates.Shared.UnitInfo;
using Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class EvolutionState : BaseUnitManagementState
    {
        public const string STATE_NAME = "EvolutionState";

        public EvolutionState(UnitManagementUI targetObject, Hashtable stateData) : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
            TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.PvE;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			AssertStateData( new List<StateDataValidator>
				{
					new StateDataValidator("playerUnitVO", typeof(PlayerUnitVO))
				});

			TargetObject.CreateEvoView();
			TargetObject.EvolutionView.State = this;
            // The as cast gives null for an entry of another type, which is why the entry is
            // asserted first.
            TargetObject.EvolutionView.UpdateView(stateData["playerUnitVO"] as PlayerUnitVO);
			TargetObject.EvolutionView.Show();

			base.OnVisible();
        }

        public override void OnExit()
        {
			TargetObject.EvolutionView.Hide();
			TargetObject.DestroyEvoView();

			OnExitComplete(null);

			base.OnExit();
        }
    }
}
