/*
 * Runs one card selection round. The model deals selection cards, the view reveals them, and then
 * the player drags one card to choose it. Boosts are enabled only while selection is open and no
 * card is held. A pending tutorial event can overlay a tip and a ghost-hand drag on one card until
 * a card is selected. Picking a card passes it to the model and completes the state, and leaving
 * the state always advances the poker model's round.
 */
using System.Collections;
using Core;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    public class PlayerSelectCardsBattleState : BaseBattleState
    {
        /// <summary>
        /// Round number from state data, required to be an int. It drives card selection, the chip
        /// stack move and whether boost buttons hide on exit.
        /// </summary>
        private int round;


        public PlayerSelectCardsBattleState (BattleController targetObject, Hashtable stateData) : base (targetObject, stateData)
        {
        }


        public override void OnEnter (string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter (lastStateName, lastStateData, stateMachine);

            AssertStateData (new System.Collections.Generic.List<StateDataValidator> {
                                 new StateDataValidator ("round", typeof(int)),
            });

            TargetObject.BattlefieldView.TargetingActive = true;

            BoostManager.BoostsEnabled = false;
            round = (int)stateData ["round"];

            TargetObject.BattleModel.PokerModel.PerformCardSelectionDeal ();

            TargetObject.PokerView.ActionComplete += OnSelectionRevealed;
            TargetObject.PokerView.RevealSelectionCards ();
        }


        public override void OnExit ()
        {
            BoostManager.BoostsEnabled = false;

            // The round counter rises on every exit, whatever ended the state.
            TargetObject.BattleModel.PokerModel.CurrentRound++;

            // Boost buttons are hidden only when leaving round 2.
            if (round == 2)
            {
                TargetObject.BattleUI.BoostPanel.HideBoostButtons ();
            }

            // Detaching every handler, tutorial ones included, stops card events in later states
            // from reaching this one. Removing a handler that is not attached does nothing.
            RemoveAllListeners ();

            base.OnExit ();
        }


        public override void Resume ()
        {
            base.Resume ();

            // Targeting is switched back on whenever the state resumes.
            TargetObject.BattlefieldView.TargetingActive = true;
        }


        private void OnSelectionRevealed ()
        {
            // Selection handlers are attached only after the reveal finishes, so card events
            // raised during the reveal are not handled.
            TargetObject.PokerView.ActionComplete -= OnSelectionRevealed;
            TargetObject.PokerView.CardPickedUpEvent += OnCardPickedUp;
            TargetObject.PokerView.CardReturnedHomeEvent += OnCardReturnedHome;
            TargetObject.PokerView.CardSelected += OnCardSelected;

            TargetObject.PokerView.ActivateCardSelection (round, true);

            // Move receives round plus three, so 5 in round 2.
            TargetObject.BattleUI.BetChipStack.Move(round + 3);

            TargetObject.PokerView.ClearHolds ();

            BoostManager.BoostsEnabled = true;

            if (FTUEManager.CheckEvent ("FTUE_TEACH_CARD_SELECTION", false))
            {
                TeachCardSelection ();
            }

            BattleController.Instance.TrackMissionInteractiveDuration = true;
        }


        private void TeachCardSelection ()
        {
            TargetObject.PokerView.CardPickedUpEvent += OnFTUECardPickedUP;
            TargetObject.PokerView.CardSelected += OnFTUECardSelected;
            TargetObject.PokerView.CardReturnedHomeEvent += OnFTUECardReturnedHome;

            FTUEEvent selectCardEvent = FTUEManager.FindEvent ("FTUE_TEACH_CARD_SELECTION");

            // Card 0, size 550 and the Top side are passed as defaults. The tip anchors on that
            // selection card's screen position, and the ghost hand drags from there to the drag
            // target.
            int cardIndex = selectCardEvent.GetActionDataInt ("card_index", 0);
            int tipSize = selectCardEvent.GetActionDataInt ("tip_size", 550);

            FTUETip.Sides side = EnumUtils.StringToEnum (selectCardEvent.GetActionDataString ("tip_side", string.Empty), FTUETip.Sides.Top);

            Transform targetCard = TargetObject.PokerView.SelectionCardAnchors [cardIndex];
            Vector3 screenPos = TargetObject.PokerView.PokerCamera.WorldToScreenPoint (targetCard.position);
            FTUETip.Show (screenPos, tipSize, side, selectCardEvent.BodyStringId, selectCardEvent.GetActionDataBool ("show_hand_tap", false));
            FTUEGhostHand.ShowDrag (screenPos, TargetObject.PokerView.PokerCamera.WorldToScreenPoint (TargetObject.PokerView.CardDragTarget.transform.position));
        }


        private void OnFTUECardPickedUP ()
        {
            FTUETip.Hide ();
        }


        private void OnCardPickedUp ()
        {
            BoostManager.BoostsEnabled = false;
        }


        private void OnCardReturnedHome (CardView cardView)
        {
            BoostManager.BoostsEnabled = true;
        }


        /// <summary>
        /// A card dropped back home without being selected restarts the lesson. Detaching first
        /// keeps TeachCardSelection from attaching the handlers twice.
        /// </summary>
        private void OnFTUECardReturnedHome (CardView cardView)
        {
            TargetObject.PokerView.CardPickedUpEvent -= OnFTUECardPickedUP;
            TargetObject.PokerView.CardSelected -= OnFTUECardSelected;
            TargetObject.PokerView.CardReturnedHomeEvent -= OnFTUECardReturnedHome;

            TeachCardSelection ();
        }


        /// <summary>
        /// Selecting any card finishes the lesson: its handlers are detached, the event is marked
        /// complete and the ghost hand is hidden.
        /// </summary>
        private void OnFTUECardSelected (CardModel card, int index)
        {
            TargetObject.PokerView.CardPickedUpEvent -= OnFTUECardPickedUP;
            TargetObject.PokerView.CardSelected -= OnFTUECardSelected;
            TargetObject.PokerView.CardReturnedHomeEvent -= OnFTUECardReturnedHome;

            FTUEManager.MarkFTUEEventComplete ("FTUE_TEACH_CARD_SELECTION");
            FTUEGhostHand.Hide ();
        }


        private void OnCardSelected (CardModel card, int index)
        {
            // CardReturnedHomeEvent stays attached here until OnExit removes all listeners.
            TargetObject.PokerView.CardSelected -= OnCardSelected;
            TargetObject.PokerView.CardPickedUpEvent -= OnCardPickedUp;

            TargetObject.BattleModel.PokerModel.SelectCard (card, index);
            Complete ();

            // Interactive-time tracking, switched on when selection opened, stops once a card is
            // chosen.
            BattleController.Instance.TrackMissionInteractiveDuration = false;
        }


        private void RemoveAllListeners ()
        {
            TargetObject.PokerView.CardPickedUpEvent -= OnCardPickedUp;
            TargetObject.PokerView.CardReturnedHomeEvent -= OnCardReturnedHome;
            TargetObject.PokerView.CardSelected -= OnCardSelected;

            TargetObject.PokerView.CardPickedUpEvent -= OnFTUECardPickedUP;
            TargetObject.PokerView.CardSelected -= OnFTUECardSelected;
            TargetObject.PokerView.CardReturnedHomeEvent -= OnFTUECardReturnedHome;
        }
    }
}
