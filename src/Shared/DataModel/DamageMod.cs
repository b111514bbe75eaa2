/*
 * A skill-effect damage modifier that applies only to attackers matching its filters and can play
 * the skill's announce effect. GetDamageModValue returns the full modifier when FromAll is set, or
 * when the attacker's affinity group or unit class appears in the lists that callers fill through
 * AffinitiesToCheck and ClassesToCheck; otherwise it returns 0. PlayAnnounce shows the skill
 * effect's first visual effect with the skill's localized announce text.
 */
using UnityEngine;
using System.Collections.Generic;

using Core;
using Poker.Client.GameStates.Battle;
using Poker.Client.FX;

namespace Poker.Shared.DataModel
{
    public class DamageMod
    {
        private float damageModifier = 0;
        private bool fromAll = false;
        private List<AffinityGroups> affinitiesToCheck = new List<AffinityGroups>();
        private StringList classesToCheck = new StringList();
        private StringList factionsToCheck = new StringList();

        SkillEffectVisualFxDef visualFxDef;
		SkillDef skillDef;
        FXActionController fxActionController = new FXActionController();

        public DamageMod(float damageModifier, SkillDef skillDef, SkillEffectDef skillEffectDef)
        {
            this.damageModifier = damageModifier;
            this.skillDef = skillDef;
            // Only the first visual effect of the skill effect is used; a null result makes
            // PlayAnnounce do nothing.
            visualFxDef = skillEffectDef.GetVisualFxDef(0);
        }

        /// <summary>
        /// All-or-nothing: a match returns the whole modifier, never a partial value. With empty
        /// lists and FromAll off, the result is always 0.
        /// </summary>
        public float GetDamageModValue(BaseUnitVO attackingUnitVO)
        {
            if (fromAll)
            {
                return damageModifier;
            }

            if (affinitiesToCheck.Count > 0)
            {
                foreach (AffinityGroups affinityGroup in affinitiesToCheck)
                {
                    if (attackingUnitVO.UnitDef.AffinityGroup == affinityGroup)
                    {
                        return damageModifier;
                    }
                }
            }
            if (classesToCheck.Count > 0)
            {
                foreach (string unitClass in classesToCheck)
                {
                    if (attackingUnitVO.UnitDef.UnitClass == unitClass)
                    {
                        return damageModifier;
                    }
                }

            }
            return 0;
        }

        public bool FromAll
        {
            get { return fromAll; }
            set { fromAll = value; }
        }
        public List<AffinityGroups> AffinitiesToCheck
        {
            get { return affinitiesToCheck; }
        }
        public StringList ClassesToCheck
        {
            get { return classesToCheck; }
        }
        private StringList FactionsToCheck
        {
            get { return factionsToCheck; }
        }

        public FXAction PlayAnnounce(Transform targetTransform = null)
        {
            if (visualFxDef != null)
            {
                // The effect receives the localized announce description under the "value"
                // property.
                PropertyList p = new PropertyList();
                p.Add("value", Localization.Get(skillDef.AnnounceDescription));
                // Anchors the effect on the poker camera's transform.
                FXAction a = fxActionController.PlayFXAction(BattleController.Instance.PokerView.PokerCamera.transform, false, p, visualFxDef.AssetPath, null, true);
                return a;
            }
            return null;
        }
    }
}
