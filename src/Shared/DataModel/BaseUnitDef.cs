/*
 * Holds a unit type's static data read from one JSON row: text ids for its name and rarity, class,
 * action types, min/max ranges for attack, defense, HP, recovery and level, affinity, passive
 * skill ids and asset key. Unit value objects interpolate these ranges by level. In the editor, a
 * static override string can replace the passive skill list of every unit built.
 */
using System;
using System.Collections.Generic;

using Core;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[System.Serializable]
	public class BaseUnitDef
	{
    // ** Consts ** //
    protected const string LOG_CATEGORY = "Unit VO";

    // ** Serialized Consts ** //
    public const string UNIT_ACTION_TYPE_UNKNOWN = "Unknown";
    public const string UNIT_ACTION_TYPE_DEFAULT = "LightPistol";
    
    // ** Serialized Vars ** //
    [SerializeField]
    public string Id;
    [SerializeField]
    public string DisplayNameId;
    [SerializeField]
    public string RarityNameId;
    [SerializeField]
    public string UnitClass;
    [SerializeField]
    public string PrimaryUnitActionType;
    [SerializeField]
    public string SecondaryUnitActionType;
    [SerializeField]
    public RangedAttribute AttackRange;
    [SerializeField]
    public RangedAttribute DefenseRange;
    [SerializeField]
    public RangedAttribute HPRange;
    [SerializeField]
    public RangedAttribute RecoveryRange;
    [SerializeField]
    public RangedAttribute LevelRange;   
    [SerializeField]
    public AffinityGroups AffinityGroup;
    [SerializeField]
    public string[] PassiveSkillIds;
    [SerializeField]
    public string AssetKey;

    [SerializeField]
    public static string SkillOverrides;
    [SerializeField]
    public static string PassiveSkillOverrides;

    private static Dictionary<string, int> abilityCooldowns;

    public BaseUnitDef() {}

    /// <summary>
    /// A row without "unituniqueid" stops parsing here and leaves every other field at its default,
    /// including a null PassiveSkillIds and LevelRange.
    /// </summary>
    public BaseUnitDef(JSONObject unitModelJson)
    {
      Id = JSONUtils.String(unitModelJson, "unituniqueid", string.Empty);

      if (string.IsNullOrEmpty(Id))
        return;

      DisplayNameId = JSONUtils.GetString(unitModelJson, "displaynamestringid", string.Empty);
      RarityNameId = JSONUtils.GetString(unitModelJson, "weightmsgid", string.Empty);
      UnitClass = JSONUtils.String(unitModelJson, "class", string.Empty);

      // Missing action types default to "Unknown".
      PrimaryUnitActionType = JSONUtils.String(unitModelJson, "primaryunitactiontype", UNIT_ACTION_TYPE_UNKNOWN);
      SecondaryUnitActionType = JSONUtils.String(unitModelJson, "secondaryunitactiontype", UNIT_ACTION_TYPE_UNKNOWN);
      
      AffinityGroup = JSONUtils.Enum<AffinityGroups>(unitModelJson, "affinitygroup", AffinityGroups.None);
      // Each stat range is built from its raw min and max strings, and reading those strings is
      // left to RangedAttribute.
      AttackRange = new RangedAttribute("ATK", JSONUtils.GetString(unitModelJson, "atk-min", string.Empty), JSONUtils.GetString(unitModelJson, "atk-max", string.Empty));
      DefenseRange = new RangedAttribute("DEF", JSONUtils.GetString(unitModelJson, "def-min", string.Empty), JSONUtils.GetString(unitModelJson, "def-max", string.Empty));
      HPRange = new RangedAttribute("HP", JSONUtils.GetString(unitModelJson, "hp-min", string.Empty), JSONUtils.GetString(unitModelJson, "hp-max", string.Empty));
      RecoveryRange = new RangedAttribute("RCV", JSONUtils.GetString(unitModelJson, "rcv-min", string.Empty), JSONUtils.GetString(unitModelJson, "rcv-max", string.Empty));

      // lvl-start defaults to 1 and lvl-max to the start level, and a failed parse falls back the
      // same way: "5" with no lvl-max gives a range of 5 to 5, while "abc" gives 1.
      int startLevel = 1;
      if (!int.TryParse(JSONUtils.GetString(unitModelJson, "lvl-start", startLevel.ToString()), out startLevel))
        startLevel = 1;

      int maxLevel = startLevel;
      if (!int.TryParse(JSONUtils.GetString(unitModelJson, "lvl-max", startLevel.ToString()), out maxLevel))
        maxLevel = startLevel;

      LevelRange = new RangedAttribute("LVL-RANGE", startLevel, maxLevel);
      
      // Passive skill info
      string passiveAbilityIds = JSONUtils.String(unitModelJson, "passiveabilityids", string.Empty);
      // Only in the editor does a non-empty PassiveSkillOverrides replace the row's list, and
      // because it is static it applies to every unit built afterwards.
      if (Application.isEditor)
      {
        if (!string.IsNullOrEmpty(PassiveSkillOverrides))
          passiveAbilityIds = PassiveSkillOverrides;
      }

      // Ids are split on commas without trimming, so "a, b" yields "a" and " b".
      if (!string.IsNullOrEmpty(passiveAbilityIds))
        PassiveSkillIds = passiveAbilityIds.Split(',');

      // From here on the array is never null, only possibly empty.
      if (PassiveSkillIds == null)
        PassiveSkillIds = new string[0];
            
      AssetKey = JSONUtils.String(unitModelJson, "unitassetkey", string.Empty);
    }
    
    /// <summary>
    /// The casts truncate the range bounds toward zero.
    /// </summary>
    public int MinLevel { get { return (int)LevelRange.Min; } }
    public int MaxLevel { get { return (int)LevelRange.Max; } }    
    /// <summary>
    /// Only these three rarity text ids map to a rarity; anything else, including an empty id,
    /// gives Unknown.
    /// </summary>
    public Poker.Shared.DataModel.Rarities Rarity 
    {
      get 
      {
        switch (RarityNameId)
        {
          case "rid_hero_common":
            return Poker.Shared.DataModel.Rarities.Common;
          case "rid_hero_rare":
            return Poker.Shared.DataModel.Rarities.Rare;
          case "rid_hero_veryrare":
            return Poker.Shared.DataModel.Rarities.VeryRare;
        }

        return Poker.Shared.DataModel.Rarities.Unknown;
      }
    }
	}
}
