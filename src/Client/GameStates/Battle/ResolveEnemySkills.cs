/*
 * Runs enemy unit skills for one trigger location. On enter it may turn targeting back on. If the
 * player company is dead it completes at once. Otherwise it notifies enemy skills through
 * SkillManager and waits for NotificationsComplete. It then queues every eligible enemy skill and
 * runs them one at a time: each is rechecked, dequeued after a short delay, optionally announced
 * with an FX action over its enemy, then activated. Its Activated event starts the next one. When
 * the queue is empty, WaitForSkillEffects takes over.
 */
using UnityEngine;
using System.Collections;
using Core;
using System.Collections.Generic;
using Poker.Client.Analytics;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle
{
    public class ResolveEnemySkills : BaseBattleState
    {
        /// <summary>
        /// Fixed per instance; both the notification and the queue filter use it.
        /// </summary>
        private SkillDef.TriggerLocations triggerLocation;
        /// <summary>
        /// Shared by ProcessSkills and ProcessNextSkill; it is cleared at the start of each pass so
        /// skills from an earlier entry are not rerun.
        /// </summary>
        private Queue<SkillModel> processQueue = new Queue<SkillModel>();

        public ResolveEnemySkills( SkillDef.TriggerLocations triggerLocation, BattleController targetObject, Hashtable stateData = null ) : base( targetObject, stateData )
        {
            this.triggerLocation = triggerLocation;
        }

        public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine )
        {
            base.OnEnter( lastStateName, lastStateData, stateMachine );

            // NOTE: Enemy Skills will only enable targeting if skill ready when poker hand is used on current turn
            if ( stateData != null && stateData.ContainsKey( "targetingActive" ) )
            {
                TargetObject.BattlefieldView.TargetingActive = true;
            }

            ProcessNotifications();
        }

        // Basically starts the enemy skills activation
        private void ProcessNotifications()
        {
            // Get the company and if "Dead", then skip Enemy skills
            if ( TargetObject.BattleModel.PlayerCompanyBattleModel.CurrentHP <= 0 )
            {
                Complete();
                return;
            }

            // The handler is attached before Notify so a completion raised during the call is not
            // missed.
            SkillManager.NotificationsComplete += OnNotificationsComplete;
            SkillManager.Notify( triggerLocation, null, SkillManager.SkillCollectionType.Enemy );
        }

        private void OnNotificationsComplete()
        {
            SkillManager.NotificationsComplete -= OnNotificationsComplete;
            ProcessSkills();
        }


        private void ProcessSkills()
        {
            processQueue.Clear();

            // Loop thru Enemy Units and activate skills of Enemy Units
            List<EnemyUnitModel> enemyUnits = BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits;

            // Filters run in order: no skill, dead unit, skill already active, no uses left,
            // failed chance roll, then wrong trigger location. The chance roll therefore also runs
            // for units whose trigger location does not match.
            foreach ( EnemyUnitModel enemyUnitModel in enemyUnits )
            {
                // FYI - Ignore Enemy Units without skills
                if ( enemyUnitModel.SkillModel == null )
                    continue;
                
                // FYI - Need to skip dead enemies
                if ( enemyUnitModel.IsDead )
                    continue;

                // Skip enemies with skills are active
                if ( enemyUnitModel.SkillModel.IsActive == true )
                    continue;

                // Skip if no uses left on the skill
                if ( enemyUnitModel.SkillModel.UseCounter == 0 )
                    continue;

                // Last chance to check if Enemy Skill is immediately procable AND chance
                if ( enemyUnitModel.SkillModel.ProcImmediate == false && enemyUnitModel.CheckActivateSkill() == false )
                    continue;

                // Finally, enque the enemy if their Trigger Location matches the current
                if ( enemyUnitModel.SkillModel.Def.TriggerLocation == triggerLocation )
                {
                    processQueue.Enqueue( enemyUnitModel.SkillModel );
                }
            }

            // With nothing queued, skill effects are awaited at once instead of starting the
            // chain.
            if ( processQueue.Count == 0 )
            {
                WaitForSkillEffects();
                return;
            }

            ProcessNextSkill();
        }

        private void ProcessNextSkill()
        {
            // Checking to see if this is still valid and popping off
            if ( processQueue.Count > 0 )
            {
                // Only the skill at the head of the queue is rechecked; Peek leaves it in place so
                // the delayed call below dequeues it.
                SkillModel skillModel = processQueue.Peek();
                EnemyUnitModel enemyUnitModel = skillModel.PropertyList.Get<EnemyUnitModel>( "enemyunitmodel" );
                // A skill without an "enemyunitmodel" property is never rechecked; a failed
                // recheck drops just that head skill. Its chance was rolled when it was queued.
                if ( enemyUnitModel != null && enemyUnitModel.CheckActivateSkill( false ) == false )
                {
                    processQueue.Dequeue();
                }
            }

            if ( processQueue.Count == 0 )
            {
                WaitForSkillEffects();
                return;
            }

            // Dequeue and process the skill
            DelayedCallController.DelayCall( 0.1f, () =>
            {
                SkillModel skillModel = processQueue.Dequeue();
                SkillAnnounceDef skillAnnounceDef = skillModel.Def.AnnounceDef;
                int fxActionCount = 0;
                if ( skillAnnounceDef != null )
                {
                    EnemyUnitModel enemyUnitModel = skillModel.PropertyList.Get<EnemyUnitModel>( "enemyunitmodel" );
                    EnemyUnitView enemyUnitView = BattleController.Instance.BattlefieldView.FindEnemyUnitView( enemyUnitModel );

                    string path = "Units/Enemy/FXActions/EnemySkill_Announce";
                
                    if ( enemyUnitView != null )
                    {
                        PropertyList propertyList = new PropertyList()
                        {
                            { "value", Localization.Get( skillModel.Def.AnnounceTitle ) },
                            { "skillmodel", skillModel }
                        };

                        // OnAnnounceComplete activates the skill when the announcement ends, so
                        // the skill is not activated here for this path.
                        FX.FXAction fxAction = enemyUnitView.FXActionController.PlayFXAction( enemyUnitView.transform, false, propertyList, path, OnAnnounceComplete );
                        if ( fxAction != null )
                        {
                            fxAction.transform.position = enemyUnitView.Bottom;
                            fxActionCount++;
                        }
                    }
                }

                // Ok, just doing it!
                if ( fxActionCount == 0 )
                {
                    skillModel.Activated += OnSkillActivated;
                    SkillManager.ActivateSkill( skillModel );
                }
            } );
        }

        /// <summary>
        /// The skill is read back from the action data under the "skillmodel" key set in the
        /// announce property list.
        /// </summary>
        private void OnAnnounceComplete( FX.FXAction fxAction )
        {
            SkillModel skillModel = fxAction.Data.Get<SkillModel>( "skillmodel" );
            skillModel.Activated += OnSkillActivated;
            SkillManager.ActivateSkill( skillModel );
        }

        /// <summary>
        /// Unsubscribing before moving on keeps a second Activated raise from advancing the queue
        /// twice.
        /// </summary>
        private void OnSkillActivated( SkillModel skillModel )
        {
            skillModel.Activated -= OnSkillActivated;
            ProcessNextSkill();
        }

    }
}
