/*
 * Holds a battlefield action for a combat view. AttackResponseView keeps the action it is built
 * with in a protected field, so only the class and types derived from it can read it; nothing is
 * exposed publicly.
 */
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.View
{
    /// <summary>
    /// Represents an attack response during a players action in combat
    /// </summary>
    public class AttackResponseView
    {
        /// <summary>
        /// The battlefield attack response
        /// </summary>
        protected BattlefieldAction attackResponse;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="attackResponse">The battlefield attack response</param>
        public AttackResponseView( BattlefieldAction attackResponse )
        {
            this.attackResponse = attackResponse;
        }
    }

    /// <summary>
    /// Represents an attack response to an enemy hit
    /// </summary>
    public class EnemyHitAttackResponseView
    {

    }
}
