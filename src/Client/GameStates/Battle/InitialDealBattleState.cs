/*
 * Prepares the hand for a new deal. It turns targeting on, resets the bet, restores jokers, clears
 * boost history and refreshes the boost panel. Then the model deals and sorts the hand, and the
 * view animates the first two cards. A tutorial event may force the deck order first, so
 * TryOverrideDeal must run before PerformInitialDeal. The state completes only when the view
 * reports its deal animation done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using GameSparks.Core;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    public class InitialDealBattleState : BaseBattleState
    {

        public InitialDealBattleState (BattleController targetObject, Hashtable stateData = null) : base (targetObject, stateData)
        {
        }


        public override void OnEnter (string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter (lastStateName, lastStateData, stateMachine);
            
            TargetObject.BattlefieldView.TargetingActive = true;

            TargetObject.BattleModel.PokerModel.ResetBet ();

            //Reset jokers to the default state
            foreach (CardModel card in TargetObject.BattleModel.PokerModel.JokersInDeck)
            {
                card.FaceValue = FaceValues.Joker;
            }

            BoostManager.ClearBoostHistory ();
            TargetObject.BattleUI.BoostPanel.ResetBoostCostLabels ();
            TargetObject.BattleUI.BoostPanel.UpdateBoosts ();
            
            TryOverrideDeal ();
            
            TargetObject.BattleModel.PokerModel.PerformInitialDeal ();
            TargetObject.BattleModel.PokerModel.SortHand ();

            // Subscribing before DealFirstTwoCards means a completion raised during that call is
            // not missed. OnViewUpdated unsubscribes so later view actions cannot complete this
            // state again.
            TargetObject.PokerView.ActionComplete += OnViewUpdated;
            TargetObject.PokerView.DealFirstTwoCards ();
        }


        private void TryOverrideDeal ()
        {
            FTUEEvent dealOverrideEvent = FTUEManager.FindDealOverrideEvent ();

            if (dealOverrideEvent != null)
            {
                List<CardIdentifier> newIdentifierOrder = new List<CardIdentifier> ();
                // ActionData is a comma-separated list of face:suit pairs; for example
                // "Ace:Clubs,Joker:Clubs" yields two identifiers in that order. Each entry needs a
                // colon, since index 1 is read, and Clubs and Ace are passed as the fallback
                // values.
                string[] cards = dealOverrideEvent.ActionData.Split (new char[] { ',' });

                foreach (string card in cards)
                {
                    string[] cardSplit = card.Split (new char[] { ':' });

                    Suits suit = EnumUtils.StringToEnum (cardSplit [1], Suits.Clubs);
                    FaceValues face = EnumUtils.StringToEnum (cardSplit [0], FaceValues.Ace);
                    CardIdentifier identifier = new CardIdentifier (suit, face);

                    newIdentifierOrder.Add (identifier);
                }

                TargetObject.BattleModel.PokerModel.Deck.ForcedOrder = newIdentifierOrder;

                FTUEManager.MarkFTUEEventComplete (dealOverrideEvent.Key);
            }
        }

        private void OnViewUpdated ()
        {
            TargetObject.PokerView.ActionComplete -= OnViewUpdated;

            Complete ();
        }
    }
}
