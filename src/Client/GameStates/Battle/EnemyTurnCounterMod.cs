/*
 * Shifts each saved target enemy's current attack countdown up or down, then plays an FX at the
 * bottom of each enemy. The shift is either a flat number of turns or a fraction of the enemy's
 * current or full countdown, always rounded away from zero. Although the class derives from
 * PlayerSkillEffect, it overrides Target to aim at enemies. The change is made once per Activate,
 * and Deactivate adds nothing beyond the base.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.FX;

namespace Poker.Client.GameStates.Battle
{
    [SkillEffectClass( "EnemyTurnCounterMod" )]
    public class EnemyTurnCounterMod : PlayerSkillEffect
    {
        public const string PERC_OF_CUR_TURN_COUNT = "PercOfCurTurnCount";
        public const string PERC_OF_MAX_TURN_COUNT = "PercOfMaxTurnCount";

        public EnemyTurnCounterMod( SkillModel owner, SkillEffectDef abilityEffectDef )
            : base( owner, abilityEffectDef )
        {
        }

        public override void Init()
        {
            //  Do nothing
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Overrides the Player target inherited from PlayerSkillEffect.
        /// </summary>
        public override SkillEffect.TargetType Target
        {
            get
            {
                return SkillEffect.TargetType.Enemy;
            }
        }

        public override bool CanActivate( SkillDef.TriggerLocations trigger )
        {
            return base.CanActivate( trigger );
        }

        public override void Activate( SkillDef.TriggerLocations trigger, SkillDef skillDef )
        {
            base.Activate( trigger, skillDef );

            float value = GetSkillEffectValue();
            // Sign and magnitude are split so that rounding goes away from zero. Example: value
            // -0.5 on a current counter of 3 gives revMod -1 and CeilToInt(1.5) = 2, so
            // finalModCount is -2 and the counter becomes 1. Unity's Mathf.Sign returns 1 for
            // zero, so a value of 0 changes nothing.
            int revMod = (int)Mathf.Sign( value );
            value = Mathf.Abs( value );
            int fxActionCount = 0;

            List<EnemyUnitModel> enemyUnitModels = GetSavedTargetEnemyUnitModels();
            for ( int i = 0; i < enemyUnitModels.Count; i++ )
            {
                EnemyUnitModel targetEnemyUnitModelModel = enemyUnitModels[i];
                EnemyUnitView enemyUnitView = BattleController.Instance.BattlefieldView.FindEnemyUnitView( targetEnemyUnitModelModel );
                // Enemies without a view are skipped entirely, so their counter is not changed.
                if ( enemyUnitView == null )
                    continue;

                int finalModCount = 0;
                if ( IsSkillEffectValuePercentage() )
                {
                    // Any effect string other than PercOfCurTurnCount scales by AttackCounter, the
                    // full countdown.
                    if ( skillEffectDef.Effect == PERC_OF_CUR_TURN_COUNT )
                        finalModCount = revMod * Mathf.CeilToInt( targetEnemyUnitModelModel.VO.CurrentAttackCounter * value );
                    else
                        finalModCount = revMod * Mathf.CeilToInt( targetEnemyUnitModelModel.VO.AttackCounter * value );
                }
                else
                {
                    // Flat amounts also round up in magnitude, so 2.3 becomes 3 turns.
                    finalModCount = revMod * Mathf.CeilToInt( value );
                }

                // The result is not clamped here.
                targetEnemyUnitModelModel.VO.CurrentAttackCounter += finalModCount;

                FXAction fxAction = PlayFx( enemyUnitView.FXActionController, 0, enemyUnitView.transform, null );
                if ( fxAction != null )
                {
                    ++fxActionCount;
                    fxAction.transform.position = enemyUnitView.Bottom;
                }
                else
                {
                    Complete();
                }
            }

            // Completes at once when no enemy produced an FX, including when there were no
            // targets.
            if ( fxActionCount == 0 )
                Complete();
        }

        protected override void OnVisualFxComplete( FXAction fxAction )
        {
            base.OnVisualFxComplete( fxAction );

            Complete();
        }

        protected override void Complete()
        {
            base.Complete();
        }

        public override void Deactivate( bool reset )
        {
            base.Deactivate( reset );
        }
    }
}
