/*
 * Describes one skill effect: which SkillEffect subclass runs it, the trigger location it waits
 * for, its effect string, and the visual fx and criteria defs it uses. InitFromJSON resolves the
 * numbered visual fx, trigger criteria and target criteria ids through SkillManager lookups,
 * keeping only what those lookups find. SkillModel calls CreateEffectClass to build a live effect
 * bound to itself and to this def. The static CalcOutput helpers turn a configured value string
 * into a final number.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;
using Core.JSON;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
  [Serializable]
  public class SkillEffectDef : IJSONInitializable
  {
    // ** Serialized Vars ** //
    [SerializeField]
    public string Id;
    
    [SerializeField]
    public string EffectClass;

    [SerializeField]
    public SkillDef.TriggerLocations Trigger;
    
    [SerializeField]
    public string Effect;

    [SerializeField]
    public SkillEffectVisualFxDef[] VisualFx;

    [SerializeField]
    public string[] VisualFxData;

    [SerializeField]
    public SkillEffectCriteriaDef[] TargetCriteriaDefs;

    [SerializeField]
    public SkillEffectCriteriaDef[] TriggerCriteriaDefs;

    public SkillEffectDef() {}
    public SkillEffectDef(JSONObject srcJson)
    {
      InitFromJSON(srcJson);
    }

    /// <summary>
    /// The looked-up class is built by Activator.CreateInstance with the arguments (owner, this),
    /// so it needs a public constructor taking a SkillModel and a SkillEffectDef; without one
    /// CreateInstance throws instead of returning null.
    /// </summary>
    public SkillEffect CreateEffectClass(SkillModel owner)
    {
      SkillEffect effect = Activator.CreateInstance(SkillManager.FindSkillEffectClass(EffectClass), new object[] {owner, this}) as SkillEffect;
      return effect;
    }

    /// <summary>
    /// A missing array or out-of-range index gives null here and an empty string from
    /// GetVisualFxData, so callers can walk both by the same index.
    /// </summary>
    public SkillEffectVisualFxDef GetVisualFxDef(int index)
    {
      if (VisualFx == null || index < 0 || index >= VisualFx.Length)
        return null;
      return VisualFx[index];
    }
    public string GetVisualFxData(int index)
    {
      if (VisualFxData == null || index < 0 || index >= VisualFxData.Length)
        return string.Empty;
      return VisualFxData[index];
    }

    /// <summary>
    /// A value ending in '%' scales the base: base 200 with "50%" gives 100. Any other value is
    /// added: 200 with "-30" gives 170. An empty or null value returns the base unchanged, and text
    /// that is not a number makes float.Parse throw.
    /// </summary>
    public static float CalcOutput(float baseValue, string value)
    {
      if (string.IsNullOrEmpty(value))
        return baseValue;
      
      // Is this a percentage
      if (value[(value.Length - 1)] == '%')
      {
        float percent = (float.Parse(value.Substring(0, value.Length - 1)) / 100.0f);
        return (baseValue * percent);
      }
      else
        return (baseValue + float.Parse(value));
    }
    /// <summary>
    /// Same rules as the single-base form, but a percentage scales baseValuePercentage while a flat
    /// value adds to baseValueAbsolute: (10, 80, "25%") gives 20 and (10, 80, "5") gives 15.
    /// </summary>
    public static float CalcOutput(float baseValueAbsolute, float baseValuePercentage, string value)
    {
      if (string.IsNullOrEmpty(value))
        return baseValueAbsolute;
      
      // Is this a percentage
      if (value[(value.Length - 1)] == '%')
      {
        float percent = (float.Parse(value.Substring(0, value.Length - 1)) / 100.0f);
        return (baseValuePercentage * percent);
      }
      else
        return (baseValueAbsolute + float.Parse(value));
    }

    // ** IJSONInitializable ** //
    public void InitFromJSON(JSONObject srcJson)
    {
      Id = JSONUtils.String(srcJson, "id", string.Empty);
      EffectClass = JSONUtils.String(srcJson, "effectclass", string.Empty);
      Effect = JSONUtils.String(srcJson, "effect", string.Empty);      
      // Immediate is passed as the fallback, so a row without a usable trigger column is read as
      // an immediate effect.
      Trigger = EnumUtils.StringToEnum<SkillDef.TriggerLocations>(JSONUtils.String(srcJson, "trigger", string.Empty), SkillDef.TriggerLocations.Immediate);
      
      
      List<SkillEffectVisualFxDef> vfxDefs = new List<SkillEffectVisualFxDef>();
      List<string> vfxData = new List<string>();
      
      // Load and add VisualFx Defs
      for (int i = 1;;++i)
      {
        string id = JSONUtils.String(srcJson, "visualfx" + i.ToString(), string.Empty);

        if (string.IsNullOrEmpty(id))
          break;
        
        SkillEffectVisualFxDef skillEffectVisualFxDef = SkillManager.FindSkillEffectVisualFxDef(id);

        if (skillEffectVisualFxDef == null)
          break;

        vfxDefs.Add(skillEffectVisualFxDef);
        // The data string is gathered at the same index as its fx def, so "visualfxdata2" pairs
        // with "visualfx2".
        vfxData.Add(JSONUtils.String(srcJson, "visualfxdata" + i.ToString(), string.Empty));
      }

      if (vfxDefs.Count > 0)
      {
        VisualFx = vfxDefs.ToArray();
        VisualFxData = vfxData.ToArray();
      }

      // Load and add SkillTriggerCriteria Defs
      for (int i = 1;;++i)
      {
        string id = JSONUtils.String(srcJson, "triggercriteria" + i.ToString(), string.Empty);

        if (string.IsNullOrEmpty(id))
          break;

        SkillEffectCriteriaDef skillTriggerCriteria = SkillManager.FindSkillTriggerCriteria(id);

        if (skillTriggerCriteria == null)
          break;

        AddSkillTriggerCriteriaDef(skillTriggerCriteria);
      }

      // Load and add SkillEffectTargetCriteria Defs
      for (int i = 1;;++i)
      {
        string id = JSONUtils.String(srcJson, "targetcriteria" + i.ToString(), string.Empty);

        if (string.IsNullOrEmpty(id))
          break;

        SkillEffectCriteriaDef skillEffectTargetCriteria = SkillManager.FindSkillEffectTargetCriteria(id);

        if (skillEffectTargetCriteria == null)
          break;

        AddSkillTargetCriteriaDef(skillEffectTargetCriteria);
      }
    }

    /// <summary>
    /// The first call creates a one-element array holding the given def.
    /// </summary>
    public void AddSkillTargetCriteriaDef(SkillEffectCriteriaDef skillEffectTargetCriteriaDef)
    {
      if (TargetCriteriaDefs == null)
        TargetCriteriaDefs = new SkillEffectCriteriaDef[] { skillEffectTargetCriteriaDef };
      else
      {
        Array.Resize(ref TargetCriteriaDefs, TargetCriteriaDefs.Length + 1);
        TargetCriteriaDefs[TargetCriteriaDefs.Length - 1] = skillEffectTargetCriteriaDef;
      }
    }

    public void AddSkillTriggerCriteriaDef(SkillEffectCriteriaDef skillTriggerCriteriaDef)
    {
      if (TriggerCriteriaDefs == null)
        TriggerCriteriaDefs = new SkillEffectCriteriaDef[] { skillTriggerCriteriaDef };
      else
      {
        Array.Resize(ref TriggerCriteriaDefs, TriggerCriteriaDefs.Length + 1);
        TriggerCriteriaDefs[TriggerCriteriaDefs.Length - 1] = skillTriggerCriteriaDef;
      }
    }
  }
}
