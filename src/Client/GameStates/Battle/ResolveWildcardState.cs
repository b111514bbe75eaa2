/*
 * Acts as a pass-through state: it runs the base enter logic and completes immediately, so the
 * state machine moves straight on.
 */
using Core;
using Poker.Shared.DataModel;
using UnityEngine;
using System.Collections;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
    public class ResolveWildcardState : BaseBattleState
    {
        public ResolveWildcardState( BattleController targetObject, Hashtable stateData ) : base( targetObject, stateData ) { }

        public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine )
        {
            base.OnEnter( lastStateName, lastStateData, stateMachine );

            Complete();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
