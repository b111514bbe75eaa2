/*
 * Brings back the unit selector by enabling it after the base entry; it has no exit of its own and
 * shows no view.
 */
using Core;
using System.Collections;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class SelectorState : BaseUnitManagementState
    {
        /// <summary>
        /// Holds the same string as ViewAllUnitsState.STATE_NAME, so a name comparison cannot tell
        /// the two states apart.
        /// </summary>
        public const string STATE_NAME = "ViewAllUnitsState";

        public SelectorState(UnitManagementUI targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            TargetObject.ActivateSelector(true);
        }
    }
}
