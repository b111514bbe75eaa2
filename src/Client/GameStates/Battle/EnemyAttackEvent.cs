/*
 * Skill event that carries the attacking enemy's VO together with the extra data passed to the
 * base event.
 */
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Battle
{
    public class EnemyAttackEvent : SkillEvent
    {
        public readonly EnemyUnitVO EnemyUnit;

        public EnemyAttackEvent( EnemyUnitVO enemyUnit, PropertyList extraData )
            : base( extraData )
        {
            EnemyUnit = enemyUnit;
        }
    }
}
