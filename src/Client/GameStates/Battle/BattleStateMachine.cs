/*
 * A QueueStateMachine over BattleController with no added behaviour.
 */
using Core;

namespace Poker.Client.GameStates.Battle
{
    public class BattleStateMachine : QueueStateMachine<BattleController>
    {
        public BattleStateMachine() : base()
        {
        }
    }
}
