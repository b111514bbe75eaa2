/*
 * Presents the resolved poker hand. It applies the hand bonus, records stats, achievements and
 * analytics, and shows the hand result banner. When that banner signals, any bet is settled: the
 * chip count gets chipsBet times BetMultiplier, and a won, push or lost banner and UI animation
 * play. The flow then splits. With a bet, the attack hand is revealed and multiplier animations
 * follow once the cards are static. Without one, a bonus banner may gate the multiplier
 * animations. Every path ends in OnMultiplierAnimationsComplete, which plays the exit animations,
 * resets the bet and completes. Fields carry the FX actions and chip amounts between these
 * callbacks.
 */
using UnityEngine;
using System.Collections;
using Core;
using Poker.Client.Analytics;
using Poker.Client.FX;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
    public class ResolvePokerHandStrengthBattleState  : BaseBattleState
    {
        public const string LOG_CATEGORY = "Resolve Poker Hand Strength Battle State";

        /// <summary>
        /// Kept so the banners can be replayed with their exit animations at the end of the flow.
        /// </summary>
        private FXAction handResultFXAction;
        private FXAction betResultFXAction;
        private FXAction handBonusFXAction;
        /// <summary>
        /// Chip amounts are computed once when the hand banner shows and reused by
        /// OnBetResultBannerShown.
        /// </summary>
        private int chipsBet;
        private int totalChipsToCollect;
        private int totalChipsEarned;

        public ResolvePokerHandStrengthBattleState( BattleController targetObject, Hashtable stateData = null ) : base( targetObject, stateData ) { }

        public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine )
        {
            // Update the base battle state
            base.OnEnter( lastStateName, lastStateData, stateMachine );

            // Apply the hand bonus
            TargetObject.BattleModel.PokerModel.ApplyHandBonus();

            // Track stats for the hand results that occured - straight
            PokerHandDef pokerHandDef = TargetObject.BattleModel.PokerModel.CurrentHandResult.HandDef;
            // Hand names are compared as raw definition names, so a renamed definition stops these
            // stats from counting.
            if ( pokerHandDef.Name == "straight" )
            {
                TargetObject.BattleModel.BattleResultVO.NumStraights++;
            }
            else if ( pokerHandDef.Name == "five_of_a_kind" )
            {
                // Cards are scanned in hand order and only the first Ace or King found decides
                // which achievement is marked; break stops after one.
                foreach( CardModel cardModel in TargetObject.BattleModel.PokerModel.CurrentHandResult.Hand )
                {
                    if( cardModel.FaceValue == FaceValues.Ace )
                    {
                        AchievementManager.MarkAchievementComplete( "five_aces_one_hand" );
                        break;
                    }
                    else if( cardModel.FaceValue == FaceValues.King )
                    {
                        AchievementManager.MarkAchievementComplete( "five_kings_one_hand" );
                        break;
                    }
                }
            }

            // Track Face Cards
            foreach ( CardModel cardModel in TargetObject.BattleModel.PokerModel.CurrentHandResult.Hand )
            {
                // Relies on enum order: every face value whose numeric value is at least Jack's
                // counts as a face card.
                if( (int)cardModel.FaceValue >= (int)FaceValues.Jack )
                    TargetObject.BattleModel.BattleResultVO.NumFaceCardsPlayed++;
            }

            // Animate results banner
            string resultAnimPath = pokerHandDef.HandFxAction;
            string resultAnimAction = "Enter";

            AnalyticsEvent analyticsEvent = AnalyticsManager.CreateEvent( "PVE:MISSION:HAND_STRENGTH_USED" );
            // CreateEvent may return null, and then no attribute is added.
            if( analyticsEvent != null )
            {
                analyticsEvent.AddAttribute( "Hand Strength", pokerHandDef.Name );
            }

            // Poker Hand Strength - Gameplay Events
            GameEventTracker.RecordGameEventImmediate( "gameplay.handstrength." + pokerHandDef.Name );

            PropertyList resultPropertyList = PropertyList.Create( "animation", resultAnimAction );

            // NOTE: Temporary fix for not showing rank as friendly names "Hand Strength"
            if ( pokerHandDef.Name == "high_card" || pokerHandDef.Name == "10s_or_worse" )
            {
                resultPropertyList.Add( "value", Localization.Get( pokerHandDef.FriendlyStringId, pokerHandDef.FriendlyStringReplacements ) );
            }

            handResultFXAction = TargetObject.FxActionController.PlayFXAction( null, false, resultPropertyList, resultAnimPath, null, true );
            // This callback, not the return of PlayFXAction, drives the next step of the state.
            handResultFXAction.AssociatedActionCallback += OnHandResultBannerShown;
        }

        private void OnHandResultBannerShown( FXAction fxAction )
        {
            handResultFXAction.AssociatedActionCallback -= OnHandResultBannerShown;

            // Check Bet Count
            PokerHandDef pokerHandDef = TargetObject.BattleModel.PokerModel.CurrentHandResult.HandDef;
            // CurrentBet is still intact here; ResetBet only runs at the very end.
            chipsBet = TargetObject.BattleModel.PokerModel.CurrentBet;

            // With no bet, no banner is created and the flow jumps straight to
            // OnBetResultAnimationShown.
            if ( chipsBet > 0 )
            {
                // Calculate chips earned
                totalChipsToCollect = (int)( chipsBet * pokerHandDef.BetMultiplier );
                totalChipsEarned = totalChipsToCollect - chipsBet;

                // Add chips to chip count
                TargetObject.BattleModel.PokerModel.ChipCount += totalChipsToCollect;

                // Create the FXAction for the Bet Results
                string label;

                // The label and the later UI animation both branch on the sign of
                // totalChipsEarned, so they always agree.
                if ( totalChipsEarned > 0 )
                {
                    label = Localization.Get( "poker_bet_won", new StringList(){ totalChipsEarned.ToString() } );
                }
                else if ( totalChipsEarned == 0 )
                {
                    label = Localization.Get( "poker_bet_push" );
                }
                else
                {
                    label = Localization.Get( "poker_bet_lost" );
                }

                PropertyList propertyList = PropertyList.Create ("value", label,
                                                                 "animation", "BetResultBanner_Enter");

                betResultFXAction = TargetObject.FxActionController.PlayFXAction( null, false, propertyList, "Battle/FXActions/BetResultBanner/BetResultBanner", null, true );
                betResultFXAction.AssociatedActionCallback += OnBetResultBannerShown;
            }
            else
            {
                OnBetResultAnimationShown();
            }
        }
     
        /// <summary>
        /// Each UI animation calls OnBetResultAnimationShown when it ends, joining the no-bet path.
        /// </summary>
        private void OnBetResultBannerShown( FXAction fxAction )
        {
            betResultFXAction.AssociatedActionCallback -= OnBetResultBannerShown;

            // Update the balance...
            if ( totalChipsEarned > 0 )
            {
                TargetObject.BattleUI.ShowBetWin( totalChipsEarned, totalChipsToCollect, OnBetResultAnimationShown );
            }
            else if ( totalChipsEarned == 0 )
            {
                TargetObject.BattleUI.ShowBetPush( totalChipsToCollect, OnBetResultAnimationShown );
            }
            else
            {
                TargetObject.BattleUI.ShowBetLose( OnBetResultAnimationShown );
            }
        }

        private void OnBetResultAnimationShown()
        {

            // With no bet, betResultFXAction was never created in this pass, so there is no exit
            // banner to play.
            if ( betResultFXAction != null )
            {
                betResultFXAction.Data["animation"] = "BetResultBanner_Exit";
                betResultFXAction.Play();
            }
            
            // Hide Chip stack
            TargetObject.BattleUI.BetChipStack.Hide( true );

            // Bet or No Bet... There are different flows after this point...
            if ( TargetObject.BattleModel.PokerModel.CurrentBet > 0 )
            {
                ProcessBetFlow();
            }
            else
            {
                ProcessNonBetFlow();
            }
        }

        // Bet - To determine multiplier, play the card animations!
        private void ProcessBetFlow()
        {
            // For now, nothing for the multipliers will play if wave is destroyed...
            if ( TargetObject.BattleModel.BattlefieldModel.WaveDestroyed )
            {
                DelayedCallController.DelayCall( 0.5f, OnMultiplierAnimationsComplete );
                return;
            }

            // In the bet flow the bonus banner plays alongside the attack hand reveal; nothing
            // waits on it.
            if ( TargetObject.BattleModel.PokerModel.CurrentHandResult.Multiplier > 1f )
            {
                ShowBonusText( null );
            }

            // Subscribe before RevealAttackHand so the completion event is caught.
            TargetObject.PokerView.ActionComplete += OnBetFlowCardsMoved;
            TargetObject.PokerView.RevealAttackHand();
        }

        private void OnBetFlowCardsMoved()
        {
            TargetObject.PokerView.ActionComplete -= OnBetFlowCardsMoved;

            // Wait for all static cards to appear again
            TargetObject.PokerView.WaitForStaticHand( ShowMultiplierAnimations );
        }

        // No Bet
        private void ProcessNonBetFlow()
        {
            // For now, nothing for the multipliers will play if wave is destroyed...
            if ( TargetObject.BattleModel.BattlefieldModel.WaveDestroyed )
            {
                DelayedCallController.DelayCall( 0.5f, OnMultiplierAnimationsComplete );
                return;
            }

            // Do Banner
            if ( TargetObject.BattleModel.PokerModel.CurrentHandResult.Multiplier > 1f )
            {
                ShowBonusText( OnBonusTextShown );
            }
            else
            {
                ShowMultiplierAnimations();
            }
        }

        private void OnBonusTextShown( FXAction fxAction )
        {
            fxAction.AssociatedActionCallback -= OnBonusTextShown;
            ShowMultiplierAnimations();
        }

        /// <summary>
        /// Three cases: a multiplier above 1 plays animations and waits for ActionComplete; a bet
        /// with no multiplier finishes at once, since the reveal already took time; otherwise a 0.5
        /// second pause.
        /// </summary>
        private void ShowMultiplierAnimations()
        {
            //Damage and multiplier
            if ( TargetObject.BattleModel.PokerModel.CurrentHandResult.Multiplier > 1f )
            {
                TargetObject.PokerView.ActionComplete += OnMultiplierAnimationsComplete;
                TargetObject.PokerView.PlayMultiplierAnimations();
            }
            else if ( TargetObject.BattleModel.PokerModel.CurrentBet > 0 )
            {
                OnMultiplierAnimationsComplete();
            }
            else
            {
                // Wait for a moment before moving on
                DelayedCallController.DelayCall( 0.5f, OnMultiplierAnimationsComplete );
            }
        }

        private void OnMultiplierAnimationsComplete()
        {
            // Removing a handler that was never added to a C# event does nothing, so this is
            // harmless on the paths that did not subscribe.
            TargetObject.PokerView.ActionComplete -= OnMultiplierAnimationsComplete;
            // Reuses the banner's own data to switch it to its exit animation and replay it.
            handResultFXAction.Data["animation"] = "Exit";
            handResultFXAction.Play();

            if ( handBonusFXAction != null )
            {
                handBonusFXAction.Data["animation"] = "HandBonusBanner_Exit";
                handBonusFXAction.Play();
            }
            
            // The bet is reset only after both flows have read CurrentBet.
            TargetObject.BattleModel.PokerModel.ResetBet();
            Complete();
        }

        private void ShowBonusText( FXAction.AssociatedActionHandler associatedActionCallback )
        {
            // The bonus fraction is shown as a percentage, e.g. 0.25 becomes "25".
            PropertyList propertyList = PropertyList.Create ("value", Localization.Get ("hand_bonus", new StringList(){(TargetObject.BattleModel.PokerModel.CurrentHandResult.MultiplierPercentageBonus * 100f).ToString()}),
                                                             "animation", "HandBonusBanner_Enter");

            handBonusFXAction = TargetObject.FxActionController.PlayFXAction( null, false, propertyList, "Battle/FXActions/HandBonusBanner/HandBonusBanner", null, true );

            // The bet flow passes null, so no step waits for this banner there.
            if( associatedActionCallback != null )
            {
                handBonusFXAction.AssociatedActionCallback += associatedActionCallback;
            }
        }
    }
}
