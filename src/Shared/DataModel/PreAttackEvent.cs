/*
 * Skill event that carries no data of its own.
 */
using Core;

namespace Poker.Shared.DataModel
{
    public class PreAttackEvent : SkillEvent
    {
        public PreAttackEvent() : base(null)
        {
        }
    }
}
