/*
 * Marks the player's defeat as a battlefield action with no data of its own.
 */
namespace Poker.Shared.DataModel
{
    public class PlayerKilledAction : BattlefieldAction
    {
        public PlayerKilledAction() : base()
        {
        }
    }
}
