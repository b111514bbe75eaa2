/*
 * Resolves end-of-turn skill effects through SkillManager on entry, then passes control to the
 * controller's death check and round start. This state does not call Complete itself.
 */
using System.Collections;
using Poker.Client.FX;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
	public class EndOfTurnSkillResolutionBattleState : BaseBattleState
	{
		public EndOfTurnSkillResolutionBattleState(BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
		{ }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, Core.StateMachine<BattleController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

            SkillManager.ResolveEndOfTurn();            

            TargetObject.CheckForDeathAndStartBattleRound();
        }
		
		public override void OnExit () 
		{
			base.OnExit();
		}
	}
}
