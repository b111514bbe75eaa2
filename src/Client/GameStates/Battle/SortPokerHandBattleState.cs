/*
 * Resolves the poker hand and plays its reveal. On enter it enables targeting, determines the hand
 * result and disables boosts. Jokers are revealed first when any are held; then the hand attack is
 * built, the final hand revealed, and once the cards are static targeting is turned off and
 * initial attack values shown. Each step is chained through a PokerView event that its handler
 * unsubscribes from first, ending in Complete.
 */
using UnityEngine;
using System.Collections;
using Core;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Client.Analytics;
using Poker.Shared.Managers;

// Lets determine the results of the Poker Hand right away!
// STATE: BATTLE - SortPokerHandBattleState
namespace Poker.Client.GameStates.Battle
{
    public class SortPokerHandBattleState : BaseBattleState
    {
        public const string LOG_CATEGORY = "Resolve Poker Hand Battle State";

        public SortPokerHandBattleState( BattleController targetObject, Hashtable stateData = null ) : base( targetObject, stateData ) { }

        public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine )
        {
            base.OnEnter( lastStateName, lastStateData, stateMachine );

            // Enable Targeting Here!
            TargetObject.BattlefieldView.TargetingActive = true;

            // Poker hand determination
            PokerModel pokerModel = TargetObject.BattleModel.PokerModel;

            // Update the Poker hand results for any Passives
            pokerModel.DetermineHandResult();

            // Disallow boosters
            BoostManager.BoostsEnabled = false;

            if( TargetObject.BattleModel.PokerModel.JokersInHand.Count > 0 ) 
            {
                TargetObject.PokerView.JokersRevealed += OnJokersRevealed; 
                TargetObject.PokerView.RevealJokers();
            }
            else
            {
                // With no jokers the handler is called directly; its unsubscribe then removes a
                // handler that was never added, which C# treats as a no-op.
                OnJokersRevealed();
            }
        }

        void OnJokersRevealed()
        {
            TargetObject.PokerView.JokersRevealed -= OnJokersRevealed;

            // Now that we have all of the skill results, we can apply the skill results to it!
            TargetObject.BattleModel.PokerModel.BuildHandAttack();

            // Animate the actual Poker hand!
            TargetObject.PokerView.ActionComplete += OnHandRevealed;
            TargetObject.PokerView.RevealFinalHand();
        }

        private void OnHandRevealed()
        {
            TargetObject.PokerView.ActionComplete -= OnHandRevealed;

            // Wait for all cards to appear static again!
            TargetObject.PokerView.WaitForStaticHand( OnReadyToRevealInitialAttackValues );
        }

        private void OnReadyToRevealInitialAttackValues()
        {
            // Disable targeting for now (since the player cannot move for a couple of seconds!)
            TargetObject.BattlefieldView.TargetingActive = false;

            // Move the chips and such
            TargetObject.PokerView.ActionComplete += OnInitialAttackValuesRevealed;
            TargetObject.PokerView.RevealInitialAttackValues();
        }

        private void OnInitialAttackValuesRevealed()
        {
            // Ok, we can start animating the wild actions!
            TargetObject.PokerView.ActionComplete -= OnInitialAttackValuesRevealed;
            Complete();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
