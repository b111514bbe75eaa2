/*
 * Waits for the battlefield view to collect loot. The handler is subscribed before CollectLoot
 * starts. When it fires, it unsubscribes itself and completes the state, so a repeated event
 * cannot complete it twice.
 */
using UnityEngine;
using System.Collections;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.GameStates.Overlay;


namespace Poker.Client.GameStates.Battle
{
	public class CollectLootBattleState : BaseBattleState
	{
		public CollectLootBattleState(BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
		{ }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, Core.StateMachine<BattleController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			TargetObject.BattlefieldView.LootCollectionComplete += OnLootCollectionComplete;
            TargetObject.BattlefieldView.CollectLoot();
		}
		
		private void OnLootCollectionComplete()
		{
			TargetObject.BattlefieldView.LootCollectionComplete -= OnLootCollectionComplete;
            Complete();
        }

	}
}
