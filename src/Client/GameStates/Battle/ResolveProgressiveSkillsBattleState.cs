/*
 * Activates player skills for one trigger location once the hand is static. If no enemies remain
 * it completes at once. Otherwise it notifies player skills through SkillManager and completes
 * when notifications finish. A staggered chain walks skillActivationList by index: announced
 * skills play card and banner effects after a delay and activate when the banner ends. Other
 * skills activate immediately. Each activation or deactivation is counted, and once the count
 * reaches the list size WaitForSkillEffects takes over. OnExit detaches every handler and clears
 * the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.FX;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
    public class ResolveProgressiveSkillsBattleState : BaseBattleState
    {
        public const string LOG_CATEGORY = "Resolve Progressive Skills";

        /// <summary>
        /// Pairs a skill with the skill type read from its definition when the entry is built.
        /// </summary>
        private class SkillActivationData
        {
            public readonly SkillModel SkillModel;
            public readonly SkillDef.SkillTypes Type;

            public SkillActivationData( SkillModel skillModel )
            {
                SkillModel = skillModel;
                Type = skillModel.Def.SkillType;
            }
        }

        /// <summary>
        /// Local Y of the skill banner relative to the battle FX controller.
        /// </summary>
        private const float BANNER_START_Y = -1f;
        private const float BANNER_INC_Y = 0.5f;
        /// <summary>
        /// Seconds added before each announced skill, which spaces their announcements out.
        /// </summary>
        private const float SKILL_ANNOUNCE_DELAY = 0.5f;


        private SkillDef.TriggerLocations triggerLocation;
        private List<SkillActivationData> skillActivationList;
        /// <summary>
        /// Counts both Activated and DeActivated events toward the list size.
        /// </summary>
        private int activatedSkillAmt;

        public ResolveProgressiveSkillsBattleState( SkillDef.TriggerLocations triggerLocation, BattleController targetObject, Hashtable stateData = null ) : base ( targetObject, stateData )
        {
            this.triggerLocation = triggerLocation;
        }

        public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine )
        {
            // Targeting is set right away, while notification waits until every card is static.
            TargetObject.PokerView.WaitForStaticHand( ProcessNotifications );

            // Progress Skills can change targeting and disable it when called out of order
            if ( stateData != null && stateData.ContainsKey( "targetingActive" ) )
            {
                TargetObject.BattlefieldView.TargetingActive = true;
            }
        }

        // Basically starts the progressive skills activation
        private void ProcessNotifications()
        {
            // With no enemies left, no player skills are notified and the state completes at once.
            if ( TargetObject.BattleModel.BattlefieldModel.RemainingEnemyCount == 0 )
            {
                Complete();
                return;
            }

            // Process the notifications
            SkillManager.NotificationsComplete += OnNotificationsComplete;
            SkillManager.Notify ( triggerLocation, null, SkillManager.SkillCollectionType.Player );
        }

        private void OnNotificationsComplete()
        {
            SkillManager.NotificationsComplete -= OnNotificationsComplete;
            ProcessSkills();
        }

        private void ProcessSkills()
        {
            Complete();
        }

        // Staggered activation for cards
        private void ActivateSkill( int skillIdx )
        {
            // An index past the end stops the chain; this is how the recursion below terminates.
            if ( skillIdx < 0 || skillIdx >= GetSkillActivationListCount() )
            {
                return;
            }

            SkillActivationData skillActivationData = skillActivationList[skillIdx];
            SkillModel skillModel = skillActivationData.SkillModel;

            SkillAnnounceDef skillAnnounceDef = skillModel.Def.AnnounceDef;
            if ( skillAnnounceDef != null )
            {
                // The next index is only started inside this delayed call, so three announced
                // skills begin at about 0.5, 1.0 and 1.5 seconds.
                DelayedCallController.DelayCall( SKILL_ANNOUNCE_DELAY, () =>
                {
                    CardModel cardModel = skillModel.PropertyList.Get<CardModel>( "cardmodel" );
                    if ( cardModel == null )
                    {
                        // A skill without a "cardmodel" property is logged and skipped; the chain
                        // moves on without activating it.
                        Logger.LogError ( LOG_CATEGORY, "Unable to locate card model property on skill " + skillModel.Def.Id );
                        ActivateSkill ( skillIdx + 1 );
                        return;
                    }

                    CardView cardView = TargetObject.PokerView.GetCardView( cardModel, false );
                    if ( cardView == null )
                    {
                        // A missing card view also skips the skill and continues with the next
                        // index.
                        Logger.LogError ( LOG_CATEGORY, "Unable to locate card view for card model " + cardModel.PlayerUnitBattleModel.PlayerUnitDef.Id );
                        ActivateSkill ( skillIdx + 1 );
                        return;
                    }

                    PropertyList cardPropertyList = new PropertyList() {
                        { "value", Localization.Get( skillModel.Def.AnnounceTitle ) },
                        { "cardmodel", cardModel },
                        { "skillmodel", skillModel }
                    };

                    // Spin around the card...
                    cardView.FxActionController.PlayFXAction( cardView.transform, true, cardPropertyList, "Card/FXActions/CardSkillExecute/CardSkillExecute", null, true );

                    // Appear UI elements on the card in a localized manner
                    PropertyList subjectPropertyList = new PropertyList()
                    {
                        { "SkillCategory", Localization.Get( SkillManager.FindSkillCategoryLabel( skillModel.Def.SkillCategory ) ) },
                        { "SkillValue", skillModel.Def.SkillValue },
                        { "iconPath", SkillManager.FindSkillIconPath( skillModel.Def.SkillIcon ) }
                    };

                    cardView.FxActionController.PlayFXAction( cardView.transform, false, subjectPropertyList, "Card/FXActions/CardSkillAnnounce/CardSkillAnnounce", null, true );

                    // Banner...
                    FXAction fxAction = TargetObject.FxActionController.PlayFXAction( null, false, cardPropertyList, "Battle/FXActions/CardSkillBanner/CardSkillBanner", OnAnnounceComplete, true );
                    fxAction.transform.localPosition = new Vector3( 0f, BANNER_START_Y, 0f );

                    // Do the rest of the skills...
                    ActivateSkill ( skillIdx + 1 );
                } );
            }
            else
            {
                // Skills without an announcement activate at once and the chain continues with no
                // delay.
                skillModel.Activated += OnSkillActivated;
                skillModel.DeActivated += OnSkillDeActivated;
                SkillManager.ActivateSkill( skillModel );

                ActivateSkill ( skillIdx + 1 );
            }
        }

        private void OnAnnounceComplete( FXAction fxAction )
        {
            CardModel cardModel = fxAction.Data.Get<CardModel>( "cardmodel" );
            if ( cardModel != null )
            {
                // Activating through an announcement resets the card's ProgressionCount to zero.
                cardModel.ProgressionCount = 0;
            }

            SkillModel skillModel = fxAction.Data.Get<SkillModel>( "skillmodel" );
            skillModel.Activated += OnSkillActivated;
            skillModel.DeActivated += OnSkillDeActivated;
            SkillManager.ActivateSkill( skillModel );
        }

        private void OnSkillActivated( SkillModel skillModel )
        {
            skillModel.Activated -= OnSkillActivated;
            activatedSkillAmt++;
            CheckToWaitForSkillEffects();
        }

        private void OnSkillDeActivated( SkillModel skillModel )
        {
            skillModel.DeActivated -= OnSkillDeActivated;
            // A deactivation counts only when its skill is in the activation list.
            SkillActivationData data = skillActivationList.Find( x => x.SkillModel == skillModel );
            if ( data != null )
            {
                activatedSkillAmt++;
                CheckToWaitForSkillEffects();
            }
            else
            {
                Logger.LogWarning ( LOG_CATEGORY, "Could not find Skill Activation Data that contains de activated skill model" );
            }
        }

        private void CheckToWaitForSkillEffects()
        {
            // Example: with three listed skills, two activations and one deactivation reach 3 and
            // skill effects are then awaited.
            if ( activatedSkillAmt >= GetSkillActivationListCount() )
            {
                WaitForSkillEffects();
            }
        }

        public override void OnExit()
        {
            // Detaching handlers before clearing keeps late skill events from reaching this state
            // after it has exited.
            ClearSkillActivationList();

            base.OnExit();
        }

        #region Skill Activation List

        private void AddSkillActivationData( SkillActivationData skillActivationData )
        {
            if ( skillActivationData == null )
            {
                Logger.LogError( LOG_CATEGORY, "Skill Activation Data is null and will we ignored!" );
                return;
            }

            // The list is created lazily on the first add.
            if ( skillActivationList == null)
            {
                skillActivationList = new List<SkillActivationData>( new[] { skillActivationData } );
            }
            else
            {
                skillActivationList.Add( skillActivationData );
            }
        }

        private void ClearSkillActivationList()
        {
            if ( skillActivationList != null )
            {
                foreach ( SkillActivationData skillActivationData in skillActivationList )
                {
                    skillActivationData.SkillModel.Activated -= OnSkillActivated;
                    skillActivationData.SkillModel.DeActivated -= OnSkillDeActivated;
                }

                skillActivationList.Clear();
            }
        }

        private int GetSkillActivationListCount()
        {
            // A list never created counts as empty, so ActivateSkill returns at once for any
            // index.
            if ( skillActivationList == null )
            {
                return 0;
            }

            return skillActivationList.Count;
        }

        #endregion
    }
}
