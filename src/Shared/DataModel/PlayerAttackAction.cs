/*
 * Builds one card's attack on a list of enemies. The damage starts from base ATK, may be raised by
 * a critical hit, then is scaled by an affinity multiplier taken from the card's and the first
 * target's affinity groups. The matchup also shifts crit chance up or down by a configurable
 * amount. GetFinalHPDelta then subtracts each target's defence.
 */
using System.Collections.Generic;
using UnityEngine;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
    public class PlayerAttackAction : BattlefieldAction
    {
        public readonly CardModel CardModel;
        public readonly int BaseHPDelta;
        public readonly int BaseRecoveryDelta;
        public readonly int AdjustedHPDelta;
        public readonly float AffinityMultiplier;
        public readonly List<EnemyUnitModel> EnemyUnitModels;
        public readonly AffinityAttackResults AffinityAttackResult;
        public readonly string UnitActionType;

        public PlayerAttackAction(CardModel cardModel, List<EnemyUnitModel> enemyUnitModels, int DebugBattleMultiplier, string unitActionType)
        {
            this.CardModel = cardModel;
            this.EnemyUnitModels = enemyUnitModels;

            this.BaseHPDelta = cardModel.Stats["ATK"].ValueRounded;

            float affinityBoostMult = cardModel.Stats["AFFINITY_BOOST_MULTIPLIER"].Value;
            var critOffsetValue = GameSettings.GetFloat("CriticalHit", "affinity_percentage_multiplier", 0.5f);

            // Only the first enemy's affinity is read, so the list must hold at least one enemy.
            this.AffinityMultiplier = UnitManager.GetAffinityMultiplier(
                cardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup,
                enemyUnitModels[0].VO.UnitDef.AffinityGroup);

            var critChance = cardModel.Stats["CRIT_CHANCE"].Value;
            var baselineCritChance = cardModel.Stats["CRIT_CHANCE"].BaseValue;
            if (this.AffinityMultiplier < 1f)
            {
                this.AffinityAttackResult = AffinityAttackResults.Weakened;
                // Example with a base crit chance of 0.1 and the default 0.5 setting: a weak
                // matchup lowers the chance by 0.05, and a strong one raises it by 0.05.
                critChance -= (baselineCritChance * critOffsetValue);
            }
            else if (this.AffinityMultiplier > 1f)
            {
                // The boost stat applies only to favoured matchups, and only when it is positive.
                if (affinityBoostMult > 0f)
                {
                    this.AffinityMultiplier *= affinityBoostMult;
                }
                this.AffinityAttackResult = AffinityAttackResults.Strengthened;

                critChance += (baselineCritChance * critOffsetValue);
            }
            else
            {
                this.AffinityAttackResult = AffinityAttackResults.Unaffected;
            }

            int modifiedHpDelta = this.BaseHPDelta;

            var critDamageMult = cardModel.Stats["CRIT_DAMAGE"].Value;
            if (PerformCriticalHitTest(critChance))
            {
                modifiedHpDelta = Mathf.CeilToInt(critDamageMult * this.BaseHPDelta);
            }

            // Example: ATK 100 with crit damage 1.5 gives 150; affinity 1.5 boosted by 1.2 gives
            // 1.8, and ceil(150 × 1.8) = 270.
            this.AdjustedHPDelta = Mathf.CeilToInt(modifiedHpDelta * this.AffinityMultiplier);
            this.AdjustedHPDelta *= DebugBattleMultiplier;

            this.UnitActionType = unitActionType;
        }

        public int GetFinalHPDelta(EnemyUnitModel enemyUnitModel)
        {
            // A listed target takes at least 1 damage however high its DEF is (270 against DEF 50
            // gives 220); an enemy not in the list gets 0.
            return EnemyUnitModels.Contains(enemyUnitModel) ? Mathf.Max(this.AdjustedHPDelta - (int)enemyUnitModel.DEF, 1) : 0;
        }
    }
}
