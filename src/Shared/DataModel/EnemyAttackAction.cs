/*
 * Computes the damage one enemy deals to the player's company in a turn. It also remembers which
 * damage modifiers changed that damage, so PlayDamageModAnnounce can show them later.
 */
using System.Collections.Generic;
using System.Linq;
using Poker.Client.FX;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    public class EnemyAttackAction : BattlefieldAction
    {
        public readonly EnemyUnitModel AttackingUnit;
        public readonly int BaseHPDelta;
        public readonly int AdjustedHPDelta;
        public readonly int FinalHPDelta;
        public readonly int DefensiveMitigation;
        public readonly bool Invincible;
        private List<DamageMod> damageModsToAnnounce = new List<DamageMod>();

        public EnemyAttackAction(EnemyUnitModel attackingUnit, int baseHPDelta, int defensiveMitigation, bool invincible, 
            int debugBattleMultiplier, List<DamageMod> damageMods)
        {
            AttackingUnit = attackingUnit;
            Invincible = invincible;

            // When invincible, every delta is zero and no modifier is checked, so nothing is
            // queued for announcing.
            if (Invincible)
            {
                BaseHPDelta = 0;
                AdjustedHPDelta = 0;
                DefensiveMitigation = 0;
                FinalHPDelta = 0;
            }
            else
            {
                this.AdjustedHPDelta = this.BaseHPDelta = baseHPDelta;
                this.DefensiveMitigation = defensiveMitigation;
                // Defence is subtracted first and the result is floored at 0; for example, base
                // 100 with mitigation 30 gives 70.
                this.FinalHPDelta = Mathf.Max(baseHPDelta - DefensiveMitigation, 0);
                float modMultiplier = 0f;
                foreach (DamageMod damageMod in damageMods)
                {
                    float modValue = damageMod.GetDamageModValue(attackingUnit.VO);
                    // Modifiers whose value is 0 neither change damage nor get announced; the rest
                    // are summed, not multiplied.
                    if (modValue != 0f)
                    {
                        damageModsToAnnounce.Add(damageMod);
                        modMultiplier += modValue;
                    }
                }
                if (modMultiplier != 0f)
                {
                    // Example: 70 with modifiers summing to -0.2 adds round(-14) to give 56; a sum
                    // of -1.5 would go below 0 and is clamped to 0.
                    int modBonusValue = Mathf.RoundToInt(this.FinalHPDelta * modMultiplier);
                    this.FinalHPDelta = Mathf.Max(this.FinalHPDelta + modBonusValue, 0);
                }
                this.FinalHPDelta *= debugBattleMultiplier;
            }
        }

        public void PlayDamageModAnnounce()
        {
            float xOffset = 0f;
            float yOffset = 0f;
            float zOffset = 8f;
            float spacing = 0.5f;
            int maxAnnounces = 5;
            for (int i = 0; i < damageModsToAnnounce.Count; i++)
            {
                DamageMod damageMod = damageModsToAnnounce[i];
                FXAction announce = damageMod.PlayAnnounce(null);
                // Each announce sits 0.5 units above the previous one and 8 units forward of its
                // parent's origin.
                if (announce != null)
                {
                    announce.transform.localPosition = new Vector3(xOffset, yOffset + spacing * i, zOffset);
                }
                if (i >= maxAnnounces)
                {
                    break;
                }
            }
        }
    }
}
