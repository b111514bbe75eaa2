/*
 * Sorts the hand in the model, turns on battlefield targeting, then asks the poker view to redraw
 * the hand and completes the state once the view signals ActionComplete.
 */
using UnityEngine;
using System.Collections;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.Analytics;
using Poker.Shared;
using Poker.Shared.Managers;

// Lets update the hand now by sorting the cards
// STATE: BATTLE - PlayerSelectedCardBattleState
namespace Poker.Client.GameStates.Battle
{
    public class PlayerSelectedCardBattleState : BaseBattleState
    {
        public PlayerSelectedCardBattleState( BattleController targetObject, Hashtable stateData = null ) : base( targetObject, stateData ) { }

        public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine )
        {
            base.OnEnter( lastStateName, lastStateData, stateMachine );
            TargetObject.BattlefieldView.TargetingActive = true;
            // The model is sorted before UpdateHand so the view draws the cards in their new
            // order.
            TargetObject.BattleModel.PokerModel.SortHand();

            // Update the Player Cards with the selected Poker hand results
            TargetObject.PokerView.ActionComplete += OnViewUpdated;
            TargetObject.PokerView.UpdateHand();
        }

        private void OnViewUpdated()
        {
            // Unsubscribing first keeps later view actions from completing this state a second
            // time.
            TargetObject.PokerView.ActionComplete -= OnViewUpdated;
            Complete();
        }
    }
}
