/*
 * Base for every battlefield action. Subclass constructors call PerformCriticalHitTest, which
 * passes when BattleModel.PermaCriticalHit is set or when a roll between 0.01 and 1 is at most the
 * given chance.
 */
using UnityEngine;

namespace Poker.Shared.DataModel
{
    public abstract class BattlefieldAction
    {
        private bool isCriticalHit;

        public BattlefieldAction()
        {
        }

        protected bool PerformCriticalHitTest(float criticalHitPercentage)
        {
            isCriticalHit = BattleModel.PermaCriticalHit || Random.Range(0.01f, 1f) <= criticalHitPercentage;
            return IsCriticalHit;
        }

        public bool IsCriticalHit
        {
            get
            {
                return isCriticalHit;
            }
        }
    }
}
