/*
 * Base for skill effects aimed at the player side; it only fixes the target type to Player, and
 * subclasses supply the behavior.
 */
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Battle
{
    public class PlayerSkillEffect : SkillEffect
    {
        public PlayerSkillEffect( SkillModel owner, SkillEffectDef abilityEffectDef )
            : base( owner, abilityEffectDef )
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
        //  ISkillEffect implementation
        //
        public override SkillEffect.TargetType Target
        {
            get
            {
                return SkillEffect.TargetType.Player;
            }
        }
    }
}
