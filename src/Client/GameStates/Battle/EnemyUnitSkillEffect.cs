/*
 * Base for skill effects aimed at enemy units. It fixes the target type to Enemy and decides when
 * such an effect may fire. An already activated effect always passes. Otherwise the trigger
 * location must match the def, the effect must not be in the Active state, and any trigger and
 * target criteria must each find at least one enemy or card.
 */
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Battle
{
    public abstract class EnemyUnitSkillEffect : SkillEffect
    {
        public EnemyUnitSkillEffect( SkillModel owner, SkillEffectDef skillEffectDef )
            : base( owner, skillEffectDef )
        {
        }

        public override void Init()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        //-----------------------------------------------------------------------------
        //  ITrigger Implementation
        //
        public override bool CanActivate( SkillDef.TriggerLocations trigger )
        {
            //  If this effect is already activated then return true, the effect has
            //      determined that it wants to be activated during the Battle once when it is activated
            if ( IsActivated() )
                return true;

            // Check trigger we are waiting for, also make sure its not already partially active.
            if ( Def.Trigger != trigger || state == States.Active )
                return false;

            // Null or empty criteria arrays count as matched. Defined criteria pass when either an
            // enemy unit or a card meets them.
            bool triggerCriteriaMatched = true;
            if ( Def.TriggerCriteriaDefs != null && Def.TriggerCriteriaDefs.Length > 0 )
                triggerCriteriaMatched = GetTriggeringEnemyUnits().Count > 0 || GetTriggeringCards().Count > 0;

            bool targetCriteriaMatched = true;
            if ( Def.TargetCriteriaDefs != null && Def.TargetCriteriaDefs.Length > 0 )
                targetCriteriaMatched = GetTargetEnemyUnitModels().Count > 0 || GetTargetCardModels().Count > 0;

            return triggerCriteriaMatched && targetCriteriaMatched;
        }

        //-----------------------------------------------------------------------------
        //  ISkillEffect implementation
        //
        public override SkillEffect.TargetType Target
        {
            // Subclasses that aim elsewhere override this getter.
            get
            {
                return SkillEffect.TargetType.Enemy;
            }
        }
    }
}
