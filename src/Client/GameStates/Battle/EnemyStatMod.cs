/*
 * Applies a flat or percentage change to one stat of each saved target enemy, shows the change as
 * floating text over that enemy, and takes the change back out when deactivated. Activate reads
 * the effect string from the def to pick the stat and whether its base value or its current value
 * changes. It records the change on the enemy model keyed by this effect, refreshes the enemy's
 * stat view and plays one FX per enemy. The effect completes at once when no FX plays, otherwise
 * when a visual FX finishes. Deactivate removes the keyed changes for the ATK, DEF and RCV effects
 * and leaves HP changes in place.
 */
using UnityEngine;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.FX;

namespace Poker.Client.GameStates.Battle
{
    /// <summary>
    /// The constants below are the values of skillEffectDef.Effect that Activate and Deactivate
    /// switch on.
    /// </summary>
    [SkillEffectClass( "EnemyStatMod" )]
    public class EnemyStatMod : EnemyUnitSkillEffect
    {
        public const string HP_ADDS = "HP-Adds";
        public const string ATK_ADDS = "ATK-Adds";
        public const string DEF_ADDS = "DEF-Adds";
        public const string RCV_ADDS = "RCV-Adds";
        public const string BASE_HP_ADDS = "BaseHP-Adds";
        public const string BASE_ATK_ADDS = "BaseATK-Adds";
        public const string BASE_DEF_ADDS = "BaseDEF-Adds";
        public const string BASE_RCV_ADDS = "BaseRCV-Adds";
        public const string AFFINITY_BOOST_MULT_ADDS = "AffinityBoostMult-Adds";

        public EnemyStatMod( SkillModel owner, SkillEffectDef skillEffectDef )
            : base( owner, skillEffectDef )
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

        public override bool CanActivate( SkillDef.TriggerLocations trigger )
        {
            // Only HP-Adds may fire again once activated; every other effect refuses, because for
            // an already activated effect the base check returns true.
            if ( skillEffectDef.Effect != HP_ADDS && IsActivated() )
                return false;

            return base.CanActivate( trigger );
        }

        public override void Activate( SkillDef.TriggerLocations trigger, SkillDef skillDef )
        {
            base.Activate( trigger, skillDef );
            int fxActionCount = 0;
            // With IsSkillEffectValuePercentage true, value is a fraction of the stat (0.1 means
            // 10%); otherwise it is a flat amount.
            float value = GetSkillEffectValue();

            foreach ( EnemyUnitModel targetEnemyUnitModelModel in GetSavedTargetEnemyUnitModels() )
            {
                EnemyUnitView enemyUnitView = BattleController.Instance.BattlefieldView.FindEnemyUnitView( targetEnemyUnitModelModel );

                // Find FX Action
                string text = string.Empty;
                // target is the number shown after the stat label; only the HP cases replace it
                // with the computed change, and the other stats show value1 as it stands.
                string target = value1;

                switch ( skillEffectDef.Effect )
                {
                    case BASE_HP_ADDS:
                        // Base-stat effects scale by BaseValue. Example: base HP 1000 and a
                        // percentage value of 0.1 give final 100, shown as "HP+ 100"; a value of
                        // -0.1 gives -100, shown as "HP -100".
                        float final = IsSkillEffectValuePercentage() ? targetEnemyUnitModelModel.HP.BaseValue * value : value;
                        targetEnemyUnitModelModel.HP.RecordBaseValueDelta( this, final );
                        // The label's sign follows the raw value, so a negative number supplies
                        // its own minus sign after "HP ".
                        text = value < 0 ? "HP " : "HP+ ";
                        target = ( (int)final ).ToString();
                        break;

                    case BASE_ATK_ADDS:
                        final = IsSkillEffectValuePercentage() ? targetEnemyUnitModelModel.ATK.BaseValue * value : value;
                        targetEnemyUnitModelModel.ATK.RecordBaseValueDelta( this, final );
                        text = value < 0 ? "ATK " : "ATK+ ";
                        break;

                    case BASE_DEF_ADDS:
                        final = IsSkillEffectValuePercentage() ? targetEnemyUnitModelModel.DEF.BaseValue * value : value;
                        targetEnemyUnitModelModel.DEF.RecordBaseValueDelta( this, final );
                        text = value < 0 ? "DEF " : "DEF+ ";
                        break;

                    case BASE_RCV_ADDS:
                        final = IsSkillEffectValuePercentage() ? targetEnemyUnitModelModel.RCV.BaseValue * value : value;
                        targetEnemyUnitModelModel.RCV.RecordBaseValueDelta( this, final );
                        text = value < 0 ? "RCV " : "RCV+ ";
                        break;

                    case HP_ADDS:
                        final = IsSkillEffectValuePercentage() ? targetEnemyUnitModelModel.HP.BaseValue * value : value;
                        // HP_ADDS changes the current HP through RecordDelta but still scales by
                        // base HP, not by current HP.
                        targetEnemyUnitModelModel.HP.RecordDelta( this, final );
                        text = value < 0 ? "HP " : "HP+ ";
                        target = ( (int)final ).ToString();
                        break;

                    case ATK_ADDS:
                        // The non-base ATK, DEF and RCV effects scale by the current Value rather
                        // than by BaseValue.
                        final = IsSkillEffectValuePercentage() ? targetEnemyUnitModelModel.ATK.Value * value : value;
                        targetEnemyUnitModelModel.ATK.RecordDelta( this, final );
                        text = value < 0 ? "ATK " : "ATK+ ";
                        break;

                    case DEF_ADDS:
                        final = IsSkillEffectValuePercentage() ? targetEnemyUnitModelModel.DEF.Value * value : value;
                        targetEnemyUnitModelModel.DEF.RecordDelta( this, final );
                        text = value < 0 ? "DEF " : "DEF+ ";
                        break;

                    case RCV_ADDS:
                        final = IsSkillEffectValuePercentage() ? targetEnemyUnitModelModel.RCV.Value * value : value;
                        targetEnemyUnitModelModel.RCV.RecordDelta( this, final );
                        text = value < 0 ? "RCV " : "RCV+ ";
                        break;
                }

                // The stat view is refreshed before the FX plays, so the new numbers are already
                // shown while the text floats.
                enemyUnitView.UpdateStatView();

                // The FX is spawned under the enemy view and then moved to the enemy's upper
                // middle, converted from battlefield space into poker space.
                Vector3 pokerPos = BattleController.Instance.TransformBattlefieldToPoker( enemyUnitView.UpperMiddleLocation );
                PropertyList pl = new PropertyList { { "value", text + target } };
                FXAction fxAction = PlayFx( enemyUnitView.FXActionController, 0, enemyUnitView.transform, pl );
                if ( fxAction != null )
                {
                    ++fxActionCount;
                    fxAction.transform.position = pokerPos;
                }
            }

            // With no FX to wait for, the effect completes here; otherwise OnVisualFxComplete
            // completes it.
            if ( fxActionCount == 0 )
                Complete();
        }

        protected override void OnVisualFxComplete( FXAction fxAction )
        {
            base.OnVisualFxComplete( fxAction );

            // Complete runs each time a visual FX finishes, not only after the last one.
            Complete();
        }

        public override void Deactivate( bool reset = false )
        {
            // Each removal takes out only the change recorded with this effect as key, so other
            // effects' changes on the same stat stay. BASE_HP_ADDS and HP_ADDS have no case, so
            // their HP changes remain after deactivation.
            switch ( skillEffectDef.Effect )
            {
                case BASE_ATK_ADDS:
                    foreach ( EnemyUnitModel enemyUnitModel in GetSavedTargetEnemyUnitModels() )
                        enemyUnitModel.ATK.RemoveBaseValueDelta( this );
                    break;

                case BASE_DEF_ADDS:
                    foreach ( EnemyUnitModel enemyUnitModel in GetSavedTargetEnemyUnitModels() )
                        enemyUnitModel.DEF.RemoveBaseValueDelta( this );
                    break;

                case BASE_RCV_ADDS:
                    foreach ( EnemyUnitModel enemyUnitModel in GetSavedTargetEnemyUnitModels() )
                        enemyUnitModel.RCV.RemoveBaseValueDelta( this );
                    break;

                case ATK_ADDS:
                    foreach ( EnemyUnitModel enemyUnitModel in GetSavedTargetEnemyUnitModels() )
                        enemyUnitModel.ATK.RemoveDelta( this );
                    break;

                case DEF_ADDS:
                    foreach ( EnemyUnitModel enemyUnitModel in GetSavedTargetEnemyUnitModels() )
                        enemyUnitModel.DEF.RemoveDelta( this );
                    break;

                case RCV_ADDS:
                    foreach ( EnemyUnitModel enemyUnitModel in GetSavedTargetEnemyUnitModels() )
                        enemyUnitModel.RCV.RemoveDelta( this );
                    break;
            }

            // base.Deactivate runs last, after the keyed deltas are gone.
            base.Deactivate( reset );
        }
    }
}
