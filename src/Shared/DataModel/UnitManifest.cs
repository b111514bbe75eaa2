/*
 * Builds the game's unit catalogue: player and enemy unit definitions, impact assets keyed by
 * material and damage type, XP curves, level-and-tier value curves for XP generation and sell
 * prices, an affinity multiplier table, action assets and intro types. Init fills the public
 * dictionaries from two JSON objects. It reads the curves first because player unit definitions
 * are built with the XP curve map. Unity's serializer cannot store dictionaries, so
 * OnBeforeSerialize copies each map into the private serialized arrays, and OnAfterDeserialize
 * rebuilds the maps from those arrays and then drops them. The nested helper types flatten and
 * rebuild the three-level curve maps and the affinity table in the same way.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Logger = Core.Logger;

namespace Poker.Shared.DataModel
{
  /// <summary>
  /// Serves as the bundle entry for unit data, and hooks Unity's serialization callbacks to move
  /// data between the dictionaries and the flat arrays declared further down.
  /// </summary>
  public class UnitManifest : BundleObject, ISerializationCallbackReceiver
  {
    private const string LOG_CATEGORY = "Unit Manifest";
    public const string PATH = "Data/UnitManifest";
    
    public Dictionary<string, PlayerUnitDef> PlayerUnitDefMap = new Dictionary<string, PlayerUnitDef>();
    public Dictionary<string, EnemyUnitDef> EnemyUnitDefMap = new Dictionary<string, EnemyUnitDef>();
    /// <summary>
    /// Two-level lookup: the outer key is the unit material type and the inner key is the weapon
    /// damage type, so reading [material][damageType] gives the impact assets for that pair.
    /// </summary>
    public Dictionary<string, Dictionary<string, UnitMaterialTypeDef>> UnitMaterialMap = new Dictionary<string, Dictionary<string, UnitMaterialTypeDef>>();
    /// <summary>
    /// Each curve is the comma-separated list from the curve JSON, parsed in order into integers.
    /// </summary>
    public Dictionary<string, int[]> XPCurves = new Dictionary<string, int[]>();
    /// <summary>
    /// Keys are curve ids lower-cased with spaces removed, then level, then tier; see
    /// InitCurveData.
    /// </summary>
    public LevelTierValueCurveMap XPGenerationCurves = new LevelTierValueCurveMap();
    public LevelTierValueCurveMap SellPriceCurves = new LevelTierValueCurveMap();
    public Dictionary<string, UnitAssetDef> UnitAssetMap = new Dictionary<string, UnitAssetDef>();
    public UnitAffinityTable AffinityTable = new UnitAffinityTable();
    /// <summary>
    /// Maps an action type name to its asset string, which is empty when the entry gives no asset.
    /// </summary>
    public Dictionary<string, string> UnitActionAssetMap = new Dictionary<string, string>();
    public Dictionary<string, UnitIntroTypeDef> UnitIntroTypeDefMap = new Dictionary<string, UnitIntroTypeDef>();

    public UnitManifest()
    {
    }

    /// <summary>
    /// Takes the unit JSON and the curve JSON. It fills the maps by appending to whatever they
    /// already hold, so a second call on the same instance mixes both loads.
    /// </summary>
    public void Init(JSONObject unitJson, JSONObject curveJson)
    {
      // Must run before the player unit loop, because each PlayerUnitDef is constructed with
      // XPCurves and would see an empty map otherwise.
      InitCurveData(curveJson);

      var assetKeys = unitJson["Unit Asset Keys"];
      foreach (var jsonEntry in assetKeys.list)
      {
        var unitAssetDef = new UnitAssetDef(jsonEntry);

        // On a duplicate asset key the first definition wins and the later one is only reported.
        if (UnitAssetMap.ContainsKey(unitAssetDef.Key))
        {
          Debug.LogError("Dupe Key: " + unitAssetDef.Key);
        }
        else
        {
          UnitAssetMap.Add(unitAssetDef.Key, unitAssetDef);
          Logger.Log(LOG_CATEGORY, unitAssetDef.ToString());
        }
      }

      var jsonMaterials = unitJson["Unit Material Types"];
      foreach (var jsonEntry in jsonMaterials.list)
      {
        var unitMaterialTypeDef = new UnitMaterialTypeDef(jsonEntry);
        Dictionary<string, UnitMaterialTypeDef> map = null;
        // Creates the inner damage-type map the first time a material type appears, so entries
        // that share a material end up in one inner dictionary.
        if (!UnitMaterialMap.TryGetValue(unitMaterialTypeDef.Type, out map))
        {
          map = new Dictionary<string, UnitMaterialTypeDef>();
          UnitMaterialMap.Add(unitMaterialTypeDef.Type, map);
        }

        map.Add(unitMaterialTypeDef.DamageType, unitMaterialTypeDef);
        Logger.Log(LOG_CATEGORY, unitMaterialTypeDef.ToString());
      }

      // Deserialize player unit defs
      var pcs = unitJson["Player Units"];
      // The player units section is optional; when the lookup yields null the loop is skipped and
      // the map stays as it was.
      if (pcs != null)
      {
        foreach (var className in pcs.list)
        {
          var unitDef = new PlayerUnitDef(className, this.XPCurves);

          // Entries without an id are skipped with a warning, and duplicates are skipped with an
          // error, so the first definition of an id is the one kept.
          if (string.IsNullOrEmpty(unitDef.Id))
          {
            Logger.LogWarning(LOG_CATEGORY, "Unit is missing id");
            continue;
          }

          if (this.PlayerUnitDefMap.ContainsKey(unitDef.Id))
          {
            Logger.LogError(LOG_CATEGORY, "Map already contains unit with the id: " + unitDef.Id);
            continue;
          }

          this.PlayerUnitDefMap.Add(unitDef.Id, unitDef);
          Logger.Log(LOG_CATEGORY, unitDef.ToString());
        }
      }

      // Deserialize enemy unit defs
      var ais = unitJson["Enemy Units"];
      // The enemy units section uses the same optional, skip-on-missing-id and first-wins rules as
      // the player units.
      if (ais != null)
      {
        foreach (var ai in ais.list)
        {
          var unitDef = new EnemyUnitDef(ai);

          if (string.IsNullOrEmpty(unitDef.Id))
          {
            Logger.LogWarning(LOG_CATEGORY, "Unit is missing id");
            continue;
          }

          if (this.EnemyUnitDefMap.ContainsKey(unitDef.Id))
          {
            Logger.LogError(LOG_CATEGORY, "Map already contains unit with the id: " + unitDef.Id);
            continue;
          }

          this.EnemyUnitDefMap.Add(unitDef.Id, unitDef);
          Logger.Log(LOG_CATEGORY, unitDef.ToString());
        }
      }

      // Adds one AffinityDef per JSON entry into the existing table, keyed by the group each entry
      // names.
      AffinityTable.Deserialize(unitJson["Unit Affinity Table"]);

      var actionAssetsJsonObj = unitJson["Unit Action Asset Table"];
      if (actionAssetsJsonObj != null)
      {
        foreach (var actionEntry in actionAssetsJsonObj.list)
        {
          // Entries that give no action type fall back to "Unknown", which the next check treats
          // like the legend row.
          string unitActionType = JSONUtils.String(actionEntry, "unitactiontype", "Unknown");
          if (unitActionType == "Unknown")  //Ignore from JSON as it's just a legend
            continue;

          if (this.UnitActionAssetMap.ContainsKey(unitActionType))
          {
            Logger.LogError(LOG_CATEGORY, "Map already contains unit with the id: " + unitActionType);
            continue;
          }

          // The asset path defaults to an empty string, so a known action type is still registered
          // when its asset field is missing.
          this.UnitActionAssetMap.Add(unitActionType, JSONUtils.GetString(actionEntry, "unitactionasset", string.Empty));
        }
      }

      // Intro types are optional and follow the same missing-id and duplicate rules as the unit
      // definitions.
      var unitIntroJsonObj = unitJson["Unit Intro Types"];
      if (unitIntroJsonObj != null)
      {
        foreach (var unitIntroEntry in unitIntroJsonObj.list)
        {
          var unitIntroDef = new UnitIntroTypeDef(unitIntroEntry);
          if (string.IsNullOrEmpty(unitIntroDef.Id))
          {
            Logger.LogWarning(LOG_CATEGORY, "Unit intro type is missing an Id");
            continue;
          }

          if (this.UnitIntroTypeDefMap.ContainsKey(unitIntroDef.Id))
          {
            Logger.LogError(LOG_CATEGORY, "Map already contains unit intro type with id: " + unitIntroDef.Id);
            continue;
          }

          this.UnitIntroTypeDefMap.Add(unitIntroDef.Id, unitIntroDef);
        }
      }
    }

    #region Serialization
    /// <summary>
    /// Unity calls this before writing the object. Each map is copied into a fresh array sized to
    /// its count, and i is reset before each copy because every array is filled from index 0.
    /// </summary>
    public void OnBeforeSerialize()
    {
      int i = 0;

      this.playerUnitDefArray = new PlayerUnitDef[this.PlayerUnitDefMap.Count];
      foreach (PlayerUnitDef entry in this.PlayerUnitDefMap.Values)
      {
        this.playerUnitDefArray[i++] = entry;
      }

      i = 0;
      this.enemyUnitDefArray = new EnemyUnitDef[this.EnemyUnitDefMap.Count];
      foreach (EnemyUnitDef entry in this.EnemyUnitDefMap.Values)
      {
        this.enemyUnitDefArray[i++] = entry;
      }

      // The dictionary is used only as a set, so each material def is written once even if it
      // appears in several inner maps. Since UnitMaterialTypeDef does not override equality, the
      // check compares object references, not field values.
      var uniqueMats = new Dictionary<UnitMaterialTypeDef, bool>();
      foreach (var innerMap in this.UnitMaterialMap.Values)
      {
        foreach (var mat in innerMap.Values)
        {
          if (uniqueMats.ContainsKey(mat))
            continue;

          uniqueMats.Add(mat, true);
        }
      }

      i = 0;
      this.unitMaterialTypeDefArray = new UnitMaterialTypeDef[uniqueMats.Count];
      foreach (var mat in uniqueMats.Keys)
      {
        this.unitMaterialTypeDefArray[i++] = mat;
      }

      i = 0;
      // Keys and values are copied into separate parallel arrays. This relies on a dictionary's
      // Keys and Values enumerating in the same order, so index i of CurveKeys pairs with index i
      // of CurveValues.
      this.serializableXPCurveMap = new SerializableXPCurveMap(this.XPCurves.Count);
      this.XPCurves.Keys.CopyTo(this.serializableXPCurveMap.CurveKeys, 0);

      foreach (var entry in XPCurves.Values)
      {
        // IntArrayContainer wraps each int[] because Unity cannot serialize an array of arrays
        // directly.
        this.serializableXPCurveMap.CurveValues[i++] = new IntArrayContainer(entry, entry.Length);
      }

      this.serializableXPGenerationCurves = XPGenerationCurves.Serialize();
      this.serializableSellPriceCurves = SellPriceCurves.Serialize();

      i = 0;
      this.unitAssetDefArray = new UnitAssetDef[this.UnitAssetMap.Count];
      foreach (var entry in UnitAssetMap.Values)
      {
        this.unitAssetDefArray[i++] = entry;
      }

      i = 0;
      this.unitIntroTypeDefArray = new UnitIntroTypeDef[this.UnitIntroTypeDefMap.Count];
      foreach (var entry in UnitIntroTypeDefMap.Values)
      {
        this.unitIntroTypeDefArray[i++] = entry;
      }

      this.serializableUnitAffinityTable = this.AffinityTable.Serialize();

      // As with the XP curves, the action types and asset paths are stored as parallel arrays that
      // pair up by index.
      this.serializableUnitActionAssetMap = new SerializableUnitActionAssetMap();
      this.serializableUnitActionAssetMap.ActionTypes = new string[this.UnitActionAssetMap.Count];
      this.UnitActionAssetMap.Keys.CopyTo(serializableUnitActionAssetMap.ActionTypes, 0);
      this.serializableUnitActionAssetMap.AssetPaths = new string[this.UnitActionAssetMap.Count];
      this.UnitActionAssetMap.Values.CopyTo(serializableUnitActionAssetMap.AssetPaths, 0);
    }

    /// <summary>
    /// Unity calls this after reading the arrays. Each map is rebuilt with the array length as
    /// capacity, and then the array is set to null so the data is held only by the dictionaries
    /// until the next OnBeforeSerialize.
    /// </summary>
    public void OnAfterDeserialize()
    {
      this.PlayerUnitDefMap = new Dictionary<string, PlayerUnitDef>(this.playerUnitDefArray.Length);
      for (int i = 0; i < this.playerUnitDefArray.Length; ++i)
      {
        // Ids come from the serialized defs themselves, so a map key is always the Id of the def
        // stored under it.
        this.PlayerUnitDefMap.Add(this.playerUnitDefArray[i].Id, this.playerUnitDefArray[i]);
      }

      this.playerUnitDefArray = null;

      this.EnemyUnitDefMap = new Dictionary<string, EnemyUnitDef>(this.enemyUnitDefArray.Length);
      for (int i = 0; i < this.enemyUnitDefArray.Length; ++i)
      {
        this.EnemyUnitDefMap.Add(this.enemyUnitDefArray[i].Id, this.enemyUnitDefArray[i]);
      }

      this.enemyUnitDefArray = null;

      // The flat material list is regrouped by Type, then DamageType, which restores the same
      // nesting that Init builds.
      this.UnitMaterialMap = new Dictionary<string, Dictionary<string, UnitMaterialTypeDef>>(this.unitMaterialTypeDefArray.Length);
      for (int i = 0; i < this.unitMaterialTypeDefArray.Length; ++i)
      {
        var mat = this.unitMaterialTypeDefArray[i];
        Dictionary<string, UnitMaterialTypeDef> map = null;
        if (!UnitMaterialMap.TryGetValue(mat.Type, out map))
        {
          map = new Dictionary<string, UnitMaterialTypeDef>();
          UnitMaterialMap.Add(mat.Type, map);
        }
        map.Add(mat.DamageType, mat);
      }

      this.unitMaterialTypeDefArray = null;

      // Count is the shorter of the two parallel arrays, so unmatched trailing keys or values are
      // ignored rather than read out of range.
      int count = this.serializableXPCurveMap.Count;
      this.XPCurves = new Dictionary<string, int[]>(count);

      for (int i = 0; i < count; ++i)
      {
        this.XPCurves.Add(this.serializableXPCurveMap.CurveKeys[i], this.serializableXPCurveMap.CurveValues[i].IntArray);
      }

      this.serializableXPCurveMap = null;

      this.XPGenerationCurves = LevelTierValueCurveMap.Deserialize(this.serializableXPGenerationCurves);
      this.serializableXPGenerationCurves = null;

      this.SellPriceCurves = LevelTierValueCurveMap.Deserialize(this.serializableSellPriceCurves);
      this.serializableSellPriceCurves = null;

      this.UnitAssetMap = new Dictionary<string, UnitAssetDef>(this.unitAssetDefArray.Length);
      for (int i = 0; i < this.unitAssetDefArray.Length; ++i)
      {
        this.UnitAssetMap.Add(this.unitAssetDefArray[i].Key, this.unitAssetDefArray[i]);
      }

      this.unitAssetDefArray = null;

      this.AffinityTable = UnitAffinityTable.Deserialize(this.serializableUnitAffinityTable);
      this.serializableUnitAffinityTable = null;

      // Pairs action types with asset paths by index, up to the shorter of the two arrays.
      count = this.serializableUnitActionAssetMap.Count;
      this.UnitActionAssetMap = new Dictionary<string, string>(count);
      for (int i = 0; i < count; ++i)
      {
        this.UnitActionAssetMap.Add(this.serializableUnitActionAssetMap.ActionTypes[i], this.serializableUnitActionAssetMap.AssetPaths[i]);
      }
      this.serializableUnitActionAssetMap = null;

      this.UnitIntroTypeDefMap = new Dictionary<string, UnitIntroTypeDef>(this.unitIntroTypeDefArray.Length);
      for (int i = 0; i < this.unitIntroTypeDefArray.Length; ++i)
      {
        this.UnitIntroTypeDefMap.Add(this.unitIntroTypeDefArray[i].Id, this.unitIntroTypeDefArray[i]);
      }

      this.unitIntroTypeDefArray = null;
    }

    /// <summary>
    /// Three-level map from curve id to level to tier to value. The four-argument Add creates the
    /// missing inner levels on demand.
    /// </summary>
    public class LevelTierValueCurveMap : Dictionary<string, Dictionary<int, Dictionary<int, int>>>
    {
      /// <summary>
      /// Example: Add("rareunit", 5, 2, 20) then Add("rareunit", 5, 1, 10) leaves one level-5 map
      /// holding tiers 1 and 2. Adding the same id, level and tier twice goes through
      /// Dictionary.Add, which throws on the existing key.
      /// </summary>
      public void Add(string curveId, int level, int tier, int value)
      {
        if (!this.ContainsKey(curveId))
        {
          // With two arguments this resolves to the inherited Dictionary.Add, not to the
          // four-argument overload above.
          this.Add(curveId, new Dictionary<int, Dictionary<int, int>>());
        }

        if (!this[curveId].ContainsKey(level))
        {
          this[curveId].Add(level, new Dictionary<int, int>());
        }

        this[curveId][level].Add(tier, value);
      }

      public bool ContainsCurve(string curveId)
      {
        return this.ContainsKey(curveId);
      }

      public bool ContainsLevel(string curveId, int level)
      {
        return this.ContainsKey(curveId) && this[curveId].ContainsKey(level);
      }

      /// <summary>
      /// Returns defaultValue when the curve, the level or the tier is absent. For example, with
      /// only the entries above, Get("rareunit", 5, 3, 0) returns 0 and Get("rareunit", 5, 2, 0)
      /// returns 20.
      /// </summary>
      public int Get(string curveId, int level, int tier, int defaultValue = 0)
      {
        if (!this.ContainsKey(curveId) || !this[curveId].ContainsKey(level) || !this[curveId][level].ContainsKey(tier))
        {
          return defaultValue;
        }

        return this[curveId][level][tier];
      }

      /// <summary>
      /// Flattens each level into paired Levels and TierValueCurves arrays, and each tier map into
      /// paired Tiers and Values arrays. All of this relies on Keys and Values of one dictionary
      /// enumerating in the same order.
      /// </summary>
      public SerializableLevelTierValueCurveMap Serialize()
      {
        var serializableMap = new SerializableLevelTierValueCurveMap();
        serializableMap.CurveIds = new string[this.Keys.Count];
        this.Keys.CopyTo(serializableMap.CurveIds, 0);

        serializableMap.LevelTierValueCurves = new SerializableLevelTierValueCurveMap.SerializableLevelTierValueCurve[this.Values.Count];

        int outerIndex = 0;
        foreach (var levelValueCurve in this.Values)
        {
          var serializableCurve = new SerializableLevelTierValueCurveMap.SerializableLevelTierValueCurve();
          serializableCurve.Levels = new int[levelValueCurve.Count];
          levelValueCurve.Keys.CopyTo(serializableCurve.Levels, 0);

          serializableCurve.TierValueCurves = new SerializableLevelTierValueCurveMap.SerializableLevelTierValueCurve.SerializableTierValueCurve[levelValueCurve.Count];

          int tierIndex = 0;
          foreach (var tierValueCurve in levelValueCurve.Values)
          {
            var serializableTierCurve = new SerializableLevelTierValueCurveMap.SerializableLevelTierValueCurve.SerializableTierValueCurve();
            serializableTierCurve.Tiers = new int[tierValueCurve.Count];
            tierValueCurve.Keys.CopyTo(serializableTierCurve.Tiers, 0);
            serializableTierCurve.Values = new int[tierValueCurve.Count];
            tierValueCurve.Values.CopyTo(serializableTierCurve.Values, 0);

            serializableCurve.TierValueCurves[tierIndex++] = serializableTierCurve;
          }

          serializableMap.LevelTierValueCurves[outerIndex++] = serializableCurve;
        }

        return serializableMap;
      }

      /// <summary>
      /// Walks the three nested array levels and rebuilds entries through the four-argument Add.
      /// Each loop stops at the shorter of its paired arrays, so mismatched lengths drop the extras
      /// instead of failing.
      /// </summary>
      public static LevelTierValueCurveMap Deserialize(SerializableLevelTierValueCurveMap serializedMap)
      {
        var deserializedMap = new LevelTierValueCurveMap();
        for (int curveIndex = 0; curveIndex < serializedMap.CurveIds.Length && curveIndex < serializedMap.LevelTierValueCurves.Length; curveIndex++)
        {
          for (int levelIndex = 0; levelIndex < serializedMap.LevelTierValueCurves[curveIndex].Levels.Length
              && levelIndex < serializedMap.LevelTierValueCurves[curveIndex].TierValueCurves.Length; levelIndex++)
          {
            for (int tierIndex = 0; tierIndex < serializedMap.LevelTierValueCurves[curveIndex].TierValueCurves[levelIndex].Tiers.Length
                && tierIndex < serializedMap.LevelTierValueCurves[curveIndex].TierValueCurves[levelIndex].Values.Length; tierIndex++)
            {
              deserializedMap.Add(serializedMap.CurveIds[curveIndex]
                  , serializedMap.LevelTierValueCurves[curveIndex].Levels[levelIndex]
                  , serializedMap.LevelTierValueCurves[curveIndex].TierValueCurves[levelIndex].Tiers[tierIndex]
                  , serializedMap.LevelTierValueCurves[curveIndex].TierValueCurves[levelIndex].Values[tierIndex]);
            }
          }
        }

        return deserializedMap;
      }
    }

    /// <summary>
    /// Unity-serializable form of LevelTierValueCurveMap, in which matching indexes across the
    /// paired arrays belong together.
    /// </summary>
    [Serializable]
    public class SerializableLevelTierValueCurveMap
    {
      public string[] CurveIds;
      public SerializableLevelTierValueCurve[] LevelTierValueCurves;

      [Serializable]
      public class SerializableLevelTierValueCurve
      {
        public int[] Levels;
        public SerializableTierValueCurve[] TierValueCurves;

        [Serializable]
        public class SerializableTierValueCurve
        {
          public int[] Tiers;
          public int[] Values;
        }
      }
    }

    /// <summary>
    /// One attacker group's row of the affinity table. It also implements the serialization
    /// callbacks so its multiplier dictionary survives Unity serialization as two parallel arrays.
    /// </summary>
    [Serializable]
    public class AffinityDef
      : ISerializationCallbackReceiver
    {
      [SerializeField]
      private AffinityGroups[] affinityMutliplierKeys;
      [SerializeField]
      private float[] affinityMutliplierValues;
      /// <summary>
      /// Not serialized itself: it is filled by Init or rebuilt by OnAfterDeserialize from the two
      /// arrays above.
      /// </summary>
      private Dictionary<AffinityGroups, float> affinityMultiplierMap;

      [SerializeField]
      public AffinityGroups AffinityGroup;

      [SerializeField]
      public string FriendlyStringId;

      [SerializeField]
      public Color Color;

      [SerializeField]
      public string SpriteIconPath;

      /// <summary>
      /// The group comes from the entry's first key and falls back to None when that key does not
      /// parse. A multiplier is then stored for every AffinityGroups value, read from the field
      /// named by the lower-cased enum name and defaulting to 1.0 when the field is missing.
      /// </summary>
      public void Init(JSONObject jsonEntry)
      {
        this.AffinityGroup = EnumUtils.StringToEnum<AffinityGroups>(jsonEntry.keys[0], AffinityGroups.None);
        
        this.affinityMultiplierMap = new Dictionary<AffinityGroups, float>();
        var types = EnumUtils.GetValues<AffinityGroups>();
        foreach (var type in types)
        {
          this.affinityMultiplierMap.Add(type, JSONUtils.Float(jsonEntry, type.ToString().ToLower(), 1.0f));
        }

        this.FriendlyStringId = JSONUtils.String(jsonEntry, "friendlystringid", string.Empty);
        // The hex colour defaults to "000000" when the entry has none.
        this.Color = ColorUtils.HexToColor(JSONUtils.String(jsonEntry, "hexcolor", "000000"));
        this.SpriteIconPath = JSONUtils.String(jsonEntry, "spriteiconpath", string.Empty);
      }

      /// <summary>
      /// Looks up the multiplier against the defender's group. Because Init fills every enum value,
      /// the 1.0 fallback is reached only when the map came from serialized arrays that lack that
      /// group.
      /// </summary>
      public float GetMultiplier(AffinityGroups defender)
      {
        if (this.affinityMultiplierMap.ContainsKey(defender))
        {
          return this.affinityMultiplierMap[defender];
        }

        return 1.0f;
      }

      #region Serialization
      /// <summary>
      /// Copies keys and values as parallel arrays; index i of one pairs with index i of the other.
      /// </summary>
      public void OnBeforeSerialize()
      {
        this.affinityMutliplierKeys = new AffinityGroups[this.affinityMultiplierMap.Keys.Count];
        this.affinityMultiplierMap.Keys.CopyTo(this.affinityMutliplierKeys, 0);
        this.affinityMutliplierValues = new float[this.affinityMultiplierMap.Values.Count];
        this.affinityMultiplierMap.Values.CopyTo(this.affinityMutliplierValues, 0);
      }

      public void OnAfterDeserialize()
      {
        // Rebuilds the map up to the shorter of the two arrays, then clears them.
        this.affinityMultiplierMap = new Dictionary<AffinityGroups, float>(this.affinityMutliplierKeys.Length);
        for (int i = 0; i < this.affinityMutliplierKeys.Length && i < this.affinityMutliplierValues.Length; ++i)
        {
          this.affinityMultiplierMap.Add(this.affinityMutliplierKeys[i], this.affinityMutliplierValues[i]);
        }

        this.affinityMutliplierKeys = null;
        this.affinityMutliplierValues = null;
      }
      #endregion

      public override string ToString()
      {
        string newLine = "[AffinityEntry]" + "\n"
          + "Affinity: " + this.AffinityGroup.ToString() + "\n";

        foreach (var type in this.affinityMultiplierMap.Keys)
        {
          newLine += type + " : " + this.affinityMultiplierMap[type].ToString() + "\n";
        }

        newLine += "Friendly String Id: " + FriendlyStringId + "\n";
        return string.Format(newLine);
      }
    }

    /// <summary>
    /// Affinity table keyed by attacker group. Each AffinityDef holds that attacker's multipliers
    /// against every defender group.
    /// </summary>
    public class UnitAffinityTable : Dictionary<AffinityGroups, AffinityDef>
    {
      public UnitAffinityTable()
      {
      }

      public UnitAffinityTable(int capacity) : base(capacity)
      {
      }

      /// <summary>
      /// Appends one AffinityDef per JSON entry, keyed by the group parsed from that entry's first
      /// key.
      /// </summary>
      public void Deserialize(JSONObject jsonData)
      {
        var entries = jsonData.list;
        foreach (var entry in entries)
        {
          var affinityEntry = new AffinityDef();
          affinityEntry.Init(entry);

          this.Add(affinityEntry.AffinityGroup, affinityEntry);
        }
      }

      /// <summary>
      /// An attacker group with no row counts as neutral and gives 1.0. Otherwise its row answers
      /// for the defender: for example, a row whose field for the defender is 1.5 yields 1.5, and
      /// one without that field yields 1.0.
      /// </summary>
      public float GetValue(AffinityGroups attacker, AffinityGroups defender)
      {
        if (!this.ContainsKey(attacker))
        {
          return 1.0f;
        }

        return this[attacker].GetMultiplier(defender);
      }

      /// <summary>
      /// Returns null rather than a default row when the attacker group has no entry, so callers
      /// need to check the result.
      /// </summary>
      public AffinityDef GetAffinityDef(AffinityGroups attacker)
      {
        if (!this.ContainsKey(attacker))
        {
          return null;
        }

        return this[attacker];
      }

      /// <summary>
      /// Stores groups and definitions as parallel arrays in the same dictionary enumeration order.
      /// </summary>
      public SerializableUnitAffinityTable Serialize()
      {
        var serializableTable = new SerializableUnitAffinityTable();
        serializableTable.AffinityGroups = new AffinityGroups[this.Keys.Count];
        this.Keys.CopyTo(serializableTable.AffinityGroups, 0);
        serializableTable.AffinityDefinitions = new AffinityDef[this.Keys.Count];
        this.Values.CopyTo(serializableTable.AffinityDefinitions, 0);
        return serializableTable;
      }

      /// <summary>
      /// Rebuilds the table with capacity and loop bound set to Count, which is the shorter of the
      /// two arrays.
      /// </summary>
      public static UnitAffinityTable Deserialize(SerializableUnitAffinityTable serializedTable)
      {
        int count = serializedTable.Count;
        var deserializedTable = new UnitAffinityTable(count);

        for (int i = 0; i < count; ++i)
        {
          deserializedTable.Add(serializedTable.AffinityGroups[i], serializedTable.AffinityDefinitions[i]);
        }

        return deserializedTable;
      }
    }

    /// <summary>
    /// Unity-serializable form of UnitAffinityTable, with groups and definitions paired by index.
    /// </summary>
    [Serializable]
    public class SerializableUnitAffinityTable
    {
      [SerializeField]
      public AffinityGroups[] AffinityGroups;
      [SerializeField]
      public AffinityDef[] AffinityDefinitions;

      public int Count
      {
        get
        {
          // Taking the minimum guards against arrays of different lengths, so readers never index
          // past the shorter one.
          return Mathf.Min(this.AffinityGroups.Length, this.AffinityDefinitions.Length);
        }
      }
    }

    /// <summary>
    /// Unity-serializable form of UnitActionAssetMap, with action types and asset paths paired by
    /// index.
    /// </summary>
    [Serializable]
    public class SerializableUnitActionAssetMap
    {
      [SerializeField]
      public string[] ActionTypes;
      [SerializeField]
      public string[] AssetPaths;

      public int Count
      {
        get
        {
          return Mathf.Min(this.ActionTypes.Length, this.AssetPaths.Length);
        }
      }
    }

    /// <summary>
    /// Unity-serializable form of XPCurves, with curve keys and wrapped int arrays paired by index.
    /// </summary>
    [Serializable]
    public class SerializableXPCurveMap
    {
      [SerializeField]
      public string[] CurveKeys;
      [SerializeField]
      public IntArrayContainer[] CurveValues;

      public SerializableXPCurveMap()
      {
      }

      /// <summary>
      /// Allocates both arrays at the given length so callers can fill them by index, as
      /// OnBeforeSerialize does.
      /// </summary>
      public SerializableXPCurveMap(int length)
      {
        this.CurveKeys = new string[length];
        this.CurveValues = new IntArrayContainer[length];
      }

      public int Count
      {
        get
        {
          return Mathf.Min(this.CurveKeys.Length, this.CurveValues.Length);
        }
      }
    }
    #endregion

    /// <summary>
    /// These arrays are what Unity actually stores. They are filled by OnBeforeSerialize and set to
    /// null again by OnAfterDeserialize, so at runtime the public maps are the only source of the
    /// data.
    /// </summary>
    [SerializeField]
    private PlayerUnitDef[] playerUnitDefArray;
    [SerializeField]
    private EnemyUnitDef[] enemyUnitDefArray;
    [SerializeField]
    private UnitMaterialTypeDef[] unitMaterialTypeDefArray;
    [SerializeField]
    private SerializableXPCurveMap serializableXPCurveMap;
    [SerializeField]
    private SerializableLevelTierValueCurveMap serializableXPGenerationCurves;
    [SerializeField]
    private SerializableLevelTierValueCurveMap serializableSellPriceCurves;
    [SerializeField]
    private UnitAssetDef[] unitAssetDefArray;
    [SerializeField]
    private SerializableUnitAffinityTable serializableUnitAffinityTable;
    [SerializeField]
    private SerializableUnitActionAssetMap serializableUnitActionAssetMap;
    [SerializeField]
    private UnitIntroTypeDef[] unitIntroTypeDefArray;

    #region Initialization
    /// <summary>
    /// Reads three sections from the curve JSON. XP curves become int arrays. XP generation and
    /// sell price curves become level-and-tier tables whose ids are lower-cased with spaces
    /// removed, so "Rare Unit" is stored as "rareunit".
    /// </summary>
    private void InitCurveData(JSONObject curveJson)
    {
      var curveJsonObj = curveJson["UnitXPCurves"];
      foreach (var curveId in curveJsonObj.keys)
      {
        // Each value is a comma-separated string: "10,20,30" becomes {10, 20, 30}. int.Parse
        // throws if any element is not a whole number.
        this.XPCurves.Add
          (
            curveId,
            Array.ConvertAll<string, int>(curveJsonObj.GetField(curveId).str.Split(new char[] { ',' }), element => int.Parse(element))
          );
      }

      var pubCurvesJsonObj = curveJson["UnitXPGenerationCurves"];
      foreach (var curveId in pubCurvesJsonObj.keys)
      {
        var tierCurves = pubCurvesJsonObj.GetField(curveId);
        var trimmedKey = curveId.ToLower().Replace(" ", string.Empty);

        // Each list element is one level. Its first key names the level, and the fields after it
        // give that level's tier values in order.
        foreach (var curveLevel in tierCurves.list)
        {
          int level = 0;
          // If the level key does not parse, the error is logged and level stays 0, so the tier
          // values are still added under level 0.
          if (!int.TryParse(curveLevel.keys[0], out level))
          {
            Logger.LogError(LOG_CATEGORY, "Cannot parse level of XP Generation curve");
          }

          // Starts at 1 because key 0 is the level, which makes the tier number equal the key's
          // position. An element with keys "5", then two more fields holding "10" and "20", adds
          // level 5 with tier 1 = 10 and tier 2 = 20.
          for (int tier = 1; tier < curveLevel.keys.Count; tier++)
          {
            int value = 0;
            // A tier value that does not parse is logged and stored as 0.
            if (!int.TryParse(curveLevel.GetField(curveLevel.keys[tier]).str, out value))
            {
              Logger.LogError(LOG_CATEGORY, "Cannot parse value of XP Generation curve");
            }
            this.XPGenerationCurves.Add(trimmedKey, level, tier, value);
          }
        }
      }

      // Sell price curves use exactly the same layout and parsing rules as the XP generation
      // curves above.
      var sellPricesJsonObj = curveJson["UnitSellPriceCurves"];
      foreach (var curveId in sellPricesJsonObj.keys)
      {
        var tierCurves = sellPricesJsonObj.GetField(curveId);
        var trimmedKey = curveId.ToLower().Replace(" ", string.Empty);

        foreach (var curveLevel in tierCurves.list)
        {
          int level = 0;
          if (!int.TryParse(curveLevel.keys[0], out level))
          {
            Logger.LogError(LOG_CATEGORY, "Cannot parse level of sell price curve");
          }

          for (int tier = 1; tier < curveLevel.keys.Count; tier++)
          {
            int value = 0;
            if (!int.TryParse(curveLevel.GetField(curveLevel.keys[tier]).str, out value))
            {
              Logger.LogError(LOG_CATEGORY, "Cannot parse value of sell price curve");
            }
            this.SellPriceCurves.Add(trimmedKey, level, tier, value);
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Expects the unit JSON at index 0 and the curve JSON at index 1.
    /// </summary>
    public override void Init(List<JSONObject> jsonObjects)
    {
      this.Init(jsonObjects[0], jsonObjects[1]);
    }
  }

  /// <summary>
  /// Impact assets for one pair of unit material type and weapon damage type, with separate assets
  /// for hits on player and on enemy units.
  /// </summary>
  [Serializable]
  public class UnitMaterialTypeDef
  {
    [SerializeField]
    public string Type;
    [SerializeField]
    public string DamageType;
    [SerializeField]
    public string ImpactAssetOnPlayer;
    [SerializeField]
    public string ImpactAssetOnEnemy;

    public UnitMaterialTypeDef()
    {
    }

    /// <summary>
    /// Missing JSON fields become empty strings, so Type and DamageType are never null when built
    /// from JSON.
    /// </summary>
    public UnitMaterialTypeDef(JSONObject json)
    {
      this.Type = JSONUtils.String(json, "unitmaterialtype", string.Empty);
      this.DamageType = JSONUtils.String(json, "weapondamagetype", string.Empty);
      this.ImpactAssetOnPlayer = JSONUtils.String(json, "impactassetonplayer", string.Empty);
      this.ImpactAssetOnEnemy = JSONUtils.String(json, "impactassetonenemy", string.Empty);
    }

    public UnitMaterialTypeDef(string type, string damageType, string impactAssetPlayer, string impactAssetEnemy)
    {
      this.Type = type;
      this.DamageType = damageType;
      this.ImpactAssetOnPlayer = impactAssetPlayer;
      this.ImpactAssetOnEnemy = impactAssetEnemy;
    }

    public override string ToString()
    {
      return "Unit material type '" + Type + "', damage type '" + DamageType + "', impact asset '" + ImpactAssetOnPlayer + "'";
    }
  }
}
