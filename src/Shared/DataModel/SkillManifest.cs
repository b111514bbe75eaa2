/*
 * Holds every skill-related table loaded from the bundle at "Data/SkillManifest" and offers id
 * lookups over them. Init fills each array from a named section of the first JSON object. The most
 * recently constructed manifest is exposed through the static Instance. Each lookup scans one
 * array linearly and returns the first entry whose Id matches, or null when the table is missing
 * or nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;

using Core;
using Core.JSON;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	[System.Serializable]
	public class SkillManifest : BundleObject
	{
		// ** Consts ** //
		public const string PATH = "Data/SkillManifest";

		// ** Serialized Vars ** //
    [SerializeField] public SkillDef[] SkillDefs;
    [SerializeField] public SkillAnnounceDef[] SkillAnnounceDefs;
    [SerializeField] public SkillIconDef[] SkillIconDefs;
    [SerializeField] public SkillCategoryDef[] SkillCategoryDefs;
    [SerializeField] public SkillBuffTypeDef[] SkillBuffTypeDefs;
    [SerializeField] public SkillEffectVisualFxDef[] SkillEffectVisualFxDefs;
    [SerializeField] public SkillEffectDef[] SkillEffectDefs;
    [SerializeField] public SkillEffectCriteriaDef[] SkillTriggerCriteriaDefs;
    [SerializeField] public SkillEffectCriteriaDef[] SkillEffectTargetCriteriaDefs;
		
		// ** Static Vars ** //
		public static SkillManifest Instance;
		
		// ** Public Functions **//
		public SkillManifest() { Instance = this; }

    public void AddSkillDefs(List<SkillDef> skillDefs)
    {
      List<SkillDef> combined = new List<SkillDef>(SkillDefs);
      combined.AddRange(skillDefs);
      SkillDefs = combined.ToArray();
    }

		// ** JSONBinaryInitializable ** //
    public override void Init(List<JSONObject> jsonObjects)
    {
      this.LoadItems(jsonObjects[0], "VisualFX", ref SkillEffectVisualFxDefs);
      this.LoadItems(jsonObjects[0], "Announce", ref SkillAnnounceDefs);
      this.LoadItems(jsonObjects[0], "Skill Icons", ref SkillIconDefs);
      this.LoadItems(jsonObjects[0], "Skill Categories", ref SkillCategoryDefs);
      this.LoadItems(jsonObjects[0], "Buff Types", ref SkillBuffTypeDefs);
      this.LoadItems(jsonObjects[0], "Skill Trigger Criteria", ref SkillTriggerCriteriaDefs);
      this.LoadItems(jsonObjects[0], "Skill Effect Target Criteria", ref SkillEffectTargetCriteriaDefs);
      this.LoadItems(jsonObjects[0], "Skill Effects", ref SkillEffectDefs);
      this.LoadItems(jsonObjects[0], "Skills", ref SkillDefs);
    }

    /// <summary>
    /// Ids compare with ordinal string equality, so matching is case-sensitive and the first
    /// duplicate wins.
    /// </summary>
    public SkillEffectVisualFxDef FindSkillEffectVisualFxDef(string id)
    {
      if (SkillEffectVisualFxDefs == null)
        return null;

      for (int i = 0; i < SkillEffectVisualFxDefs.Length; ++i)
      {
        if (SkillEffectVisualFxDefs[i].Id == id)
          return SkillEffectVisualFxDefs[i];
      }
      return null;
    }

    public SkillEffectCriteriaDef FindSkillEffectTargetCriteria(string id)
    {
      if (SkillEffectTargetCriteriaDefs == null)
        return null;

      for (int i = 0; i < SkillEffectTargetCriteriaDefs.Length; ++i)
      {
        if (SkillEffectTargetCriteriaDefs[i].Id == id)
          return SkillEffectTargetCriteriaDefs[i];
      }
      return null;
    }

    /// <summary>
    /// Searches SkillTriggerCriteriaDefs, the table loaded from the "Skill Trigger Criteria"
    /// section.
    /// </summary>
    public SkillEffectCriteriaDef FindSkillTargetCriteria(string id)
    {
      if (SkillTriggerCriteriaDefs == null)
        return null;

      for (int i = 0; i < SkillTriggerCriteriaDefs.Length; ++i)
      {
        if (SkillTriggerCriteriaDefs[i].Id == id)
          return SkillTriggerCriteriaDefs[i];
      }
      return null;
    }

    public SkillEffectDef FindSkillEffectDef(string id)
    {
      if (SkillEffectDefs == null)
        return null;

      for (int i = 0; i < SkillEffectDefs.Length; ++i)
      {
        if (SkillEffectDefs[i].Id == id)
          return SkillEffectDefs[i];
      }
      return null;
    }

    public SkillAnnounceDef FindSkillAnnounceDef(string id)
    {
      if (SkillAnnounceDefs == null)
        return null;

      for (int i = 0; i < SkillAnnounceDefs.Length; ++i)
      {
        if (SkillAnnounceDefs[i].Id == id)
          return SkillAnnounceDefs[i];
      }
      return null;
    }
	}
}
