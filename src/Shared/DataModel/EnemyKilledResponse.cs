/*
 * Records which enemy died so the battle flow can react to its defeat; it carries no damage
 * values.
 */
namespace Poker.Shared.DataModel
{
    public class EnemyKilledResponse : BattlefieldAction
    {
        public readonly EnemyUnitModel EnemyUnitModel;

        public EnemyKilledResponse(EnemyUnitModel enemyUnitModel)
        {
            this.EnemyUnitModel = enemyUnitModel;
        }
    }
}
