/*
 * Describes a heal of a card's recovery amount. If the critical-hit test passes, the amount is
 * scaled by the card's CRIT_DAMAGE and rounded up; for example, 41 × 1.5 = 61.5 becomes 62.
 */
using UnityEngine;

namespace Poker.Shared.DataModel
{
    public class MedkitUsedAction : BattlefieldAction
    {
        public readonly CardModel CardModel;
        public readonly int RecoveryDelta;

        public MedkitUsedAction(CardModel cardModel, int recoveryDelta)
        {
            this.CardModel = cardModel;
            this.RecoveryDelta = recoveryDelta;

            var critChance = cardModel.Stats["CRIT_CHANCE"].Value;
            var critDamage = cardModel.Stats["CRIT_DAMAGE"].Value;
            if (PerformCriticalHitTest(critChance))
            {
                this.RecoveryDelta = Mathf.CeilToInt(this.RecoveryDelta * critDamage);
            }
        }
    }
}
