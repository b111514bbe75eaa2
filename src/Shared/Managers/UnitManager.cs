/*
 * Serves lookups into one unit manifest held in static state, and keeps per-tier and overall stat
 * maxima derived from it. Init takes a ready manifest, while InitForValidation builds one from
 * unit and curve JSON text. Both then run PrecalculateStatRanges, and one of them must run before
 * any other member, since every lookup dereferences the manifest. The precalculation walks all
 * player unit definitions and, for each one, the enemy definition named by its PvP unit id,
 * raising the tier and overall maxima that the range properties and GetKeyStatRangePercentage
 * read. Lookups that miss log and return null, zero or an empty string.
 */
namespace Poker.Shared.Managers
{
    using Core;
    using Poker.Shared.DataModel;
    using System.Collections.Generic;
    using UnityEngine;

    public static class UnitManager
    {
        private const string LOG_CATEGORY = "Unit Manager";
        /// <summary>
        /// Highest tier seeded in the range dictionaries; keys run from 1 to MAX_TIER inclusive, so
        /// a definition whose Tier falls outside that span has no entry and the indexer throws
        /// KeyNotFoundException during precalculation.
        /// </summary>
        private const int MAX_TIER = 100;

        public enum PrimaryStat
        {
            ATK,
            DEF,
            HP,
            RCV,
            FORTRESS_ATK,
            FORTRESS_DEF,
            FORTRESS_HP
        }

        /// <summary>
        /// Stays null until Init or InitForValidation assigns it; both paths recompute the cached
        /// ranges right after, so the ranges always describe the current manifest.
        /// </summary>
        private static UnitManifest data;

        /// <summary>
        /// Per-tier maxima of player unit stats, keyed by tier.
        /// </summary>
        private static Dictionary<int, RangedAttribute> atkRangeDic;
        private static Dictionary<int, RangedAttribute> defRangeDic;
        private static Dictionary<int, RangedAttribute> hpRangeDic;
        private static Dictionary<int, RangedAttribute> rcvRangeDic;
        /// <summary>
        /// Maxima across all tiers, used as the divisors in GetKeyStatRangePercentage.
        /// </summary>
        private static RangedAttribute totalAtkRange;
        private static RangedAttribute totalDefRange;
        private static RangedAttribute totalHPRange;
        private static RangedAttribute totalRcvRange;

        /// <summary>
        /// Per-tier and overall maxima of the enemy definitions linked from player units through
        /// PvPUnitId, bucketed by the player unit's tier; there is no recovery counterpart.
        /// </summary>
        private static Dictionary<int, RangedAttribute> fortressAtkRangeDic;
        private static Dictionary<int, RangedAttribute> fortressDefRangeDic;
        private static Dictionary<int, RangedAttribute> fortressHPRangeDic;
        private static RangedAttribute totalFortressAtkRange;
        private static RangedAttribute totalFortressDefRange;
        private static RangedAttribute totalFortressHPRange;

        /// <summary>
        /// bundleData must be a UnitManifest: the as cast turns anything else into null, and the
        /// precalculation then throws on its first manifest access.
        /// </summary>
        public static void Init(Object bundleData)
        {
            data = bundleData as UnitManifest;
            PrecalculateStatRanges();
        }

        public static void InitForValidation(Object unitData, Object curveData)
        {
            var unitTextAsset = unitData as TextAsset;
            if (unitTextAsset == null)
            {
                Debug.LogError("Unit data is not a text asset");
                // Each failed check logs and returns before data is touched, so the manifest and
                // ranges from any earlier init stay in place.
                return;
            }
            var unitJson = new JSONObject(unitTextAsset.text);
            if (unitJson == null)
            {
                Debug.LogError("Unit data is not valid JSON");
                return;
            }

            var curveTextAsset = curveData as TextAsset;
            if (curveTextAsset == null)
            {
                Debug.LogError("Curve data is not a text asset");
                return;
            }
            var curveJson = new JSONObject(curveTextAsset.text);
            if (curveJson == null)
            {
                Debug.LogError("Curve data is not valid JSON");
                return;
            }

            // The ScriptableObject is made through CreateInstance and filled from both JSON
            // documents before the ranges are computed from it.
            data = ScriptableObject.CreateInstance<UnitManifest>();
            data.Init(unitJson, curveJson);
            PrecalculateStatRanges();
        }

        private static void PrecalculateStatRanges()
        {
            // Fresh dictionaries and totals are built on every call, so a dictionary obtained from
            // AtkRangeDic or its siblings before a re-init keeps the old values.
            atkRangeDic = new Dictionary<int, RangedAttribute>();
            defRangeDic = new Dictionary<int, RangedAttribute>();
            hpRangeDic = new Dictionary<int, RangedAttribute>();
            rcvRangeDic = new Dictionary<int, RangedAttribute>();
            // Each holder is built with float.MinValue as its last constructor argument, and the
            // loops below only ever raise Max.
            totalAtkRange = new RangedAttribute(string.Empty, 0, float.MinValue);
            totalDefRange = new RangedAttribute(string.Empty, 0, float.MinValue);
            totalHPRange = new RangedAttribute(string.Empty, 0, float.MinValue);
            totalRcvRange = new RangedAttribute(string.Empty, 0, float.MinValue);

            fortressAtkRangeDic = new Dictionary<int, RangedAttribute>();
            fortressDefRangeDic = new Dictionary<int, RangedAttribute>();
            fortressHPRangeDic = new Dictionary<int, RangedAttribute>();
            totalFortressAtkRange = new RangedAttribute(string.Empty, 0, float.MinValue);
            totalFortressDefRange = new RangedAttribute(string.Empty, 0, float.MinValue);
            totalFortressHPRange = new RangedAttribute(string.Empty, 0, float.MinValue);

            // Seeds every tier from 1 to MAX_TIER so that each definition's Tier indexes an
            // existing entry; tiers with no definitions keep their seed.
            for (int i = 1; i <= MAX_TIER; i++)
            {
                atkRangeDic.Add(i, new RangedAttribute(string.Empty, 0, float.MinValue));
                defRangeDic.Add(i, new RangedAttribute(string.Empty, 0, float.MinValue));
                hpRangeDic.Add(i, new RangedAttribute(string.Empty, 0, float.MinValue));
                rcvRangeDic.Add(i, new RangedAttribute(string.Empty, 0, float.MinValue));

                fortressAtkRangeDic.Add(i, new RangedAttribute(string.Empty, 0, float.MinValue));
                fortressDefRangeDic.Add(i, new RangedAttribute(string.Empty, 0, float.MinValue));
                fortressHPRangeDic.Add(i, new RangedAttribute(string.Empty, 0, float.MinValue));
            }

            List<PlayerUnitDef> playerUnitDefs = GetPlayerUnitDefs();
            foreach (PlayerUnitDef def in playerUnitDefs)
            {
                // Each stat keeps a running maximum per tier and overall. For example, two tier 3
                // units with attack maxima 120 and 150 leave atkRangeDic[3].Max at 150, and
                // totalAtkRange.Max becomes the largest attack maximum of any tier.
                if (def.AttackRange.Max > atkRangeDic[def.Tier].Max)
                {
                    atkRangeDic[def.Tier].Max = def.AttackRange.Max;
                }

                if (def.AttackRange.Max > totalAtkRange.Max)
                {
                    totalAtkRange.Max = def.AttackRange.Max;
                }

                if (def.HPRange.Max > hpRangeDic[def.Tier].Max)
                {
                    hpRangeDic[def.Tier].Max = def.HPRange.Max;
                }

                if (def.HPRange.Max > totalHPRange.Max)
                {
                    totalHPRange.Max = def.HPRange.Max;
                }

                if (def.DefenseRange.Max > defRangeDic[def.Tier].Max)
                {
                    defRangeDic[def.Tier].Max = def.DefenseRange.Max;
                }

                if (def.DefenseRange.Max > totalDefRange.Max)
                {
                    totalDefRange.Max = def.DefenseRange.Max;
                }
                 
                if (def.RecoveryRange.Max > rcvRangeDic[def.Tier].Max)
                {
                    rcvRangeDic[def.Tier].Max = def.RecoveryRange.Max;
                }

                if (def.RecoveryRange.Max > totalRcvRange.Max)
                {
                    totalRcvRange.Max = def.RecoveryRange.Max;
                }

                // Fortress maxima come from the enemy definition named by the player unit's
                // PvPUnitId and are recorded under the player unit's tier; when none exists,
                // GetEnemyUnitDef logs a warning and the unit adds nothing to the fortress ranges.
                EnemyUnitDef enemyDef = GetEnemyUnitDef(def.PvPUnitId);
                if (enemyDef != null)
                {
                    if (enemyDef.AttackRange.Max > fortressAtkRangeDic[def.Tier].Max)
                    {
                        fortressAtkRangeDic[def.Tier].Max = enemyDef.AttackRange.Max;
                    }

                    if (enemyDef.AttackRange.Max > totalFortressAtkRange.Max)
                    {
                        totalFortressAtkRange.Max = enemyDef.AttackRange.Max;
                    }

                    if (enemyDef.HPRange.Max > fortressHPRangeDic[def.Tier].Max)
                    {
                        fortressHPRangeDic[def.Tier].Max = enemyDef.HPRange.Max;
                    }

                    if (enemyDef.HPRange.Max > totalFortressHPRange.Max)
                    {
                        totalFortressHPRange.Max = enemyDef.HPRange.Max;
                    }

                    if (enemyDef.DefenseRange.Max > fortressDefRangeDic[def.Tier].Max)
                    {
                        fortressDefRangeDic[def.Tier].Max = enemyDef.DefenseRange.Max;
                    }

                    if (enemyDef.DefenseRange.Max > totalFortressDefRange.Max)
                    {
                        totalFortressDefRange.Max = enemyDef.DefenseRange.Max;
                    }

                }
            }
        }

        /// <summary>
        /// Scales a stat value against that stat's overall maximum across all tiers; values above
        /// the maximum give results over 1.
        /// </summary>
        public static float GetKeyStatRangePercentage(int tier, PrimaryStat statType, float value)
        {
            // Placeholder that every named case replaces; an unlisted enum value returns 0 before
            // the placeholder is used.
            RangedAttribute totalRange = new RangedAttribute(string.Empty, 0f, 0f);
            switch (statType)
            {
                case PrimaryStat.ATK:
                    totalRange = totalAtkRange;
                    break;
                case PrimaryStat.DEF:
                   totalRange = totalDefRange;
                    break;

                case PrimaryStat.HP:
                    totalRange = totalHPRange;
                    break;

                case PrimaryStat.RCV:
                    totalRange = totalRcvRange;
                    break;

                case PrimaryStat.FORTRESS_ATK:
                    totalRange = totalFortressAtkRange;
                    break;
                case PrimaryStat.FORTRESS_DEF:
                    totalRange = totalFortressDefRange;
                    break;
                case PrimaryStat.FORTRESS_HP:
                    totalRange = totalFortressHPRange;
                    break;
                default:
                    return 0;
                   
            }

            

            // For example, with totalAtkRange.Max at 500, an ATK value of 250 gives 0.5 and 600
            // gives 1.2.
            return value / totalRange.Max;
        }

        /// <summary>
        /// Provides a multiplier based on the attacking affinity group's weakness/strengths against the defending affinity group
        /// </summary>
        /// <param name="attacker">affinity group of the attacker</param>
        /// <param name="defender">affinity group of the defender</param>
        /// <returns>Multiplier for the attack strength</returns>
        public static float GetAffinityMultiplier(AffinityGroups attacker, AffinityGroups defender)
        {
            return data.AffinityTable.GetValue(attacker, defender);
        }

        public static UnitManifest.AffinityDef GetAffinityDef(AffinityGroups attacker)
        {
            return data.AffinityTable.GetAffinityDef(attacker);
        }

        public static PlayerUnitDef GetPlayerUnitDef(string unitId)
        {
            // A missing id logs an error and returns null, so callers must null-check the result.
            if (!data.PlayerUnitDefMap.ContainsKey(unitId))
            {
                Logger.LogError(LOG_CATEGORY, "Unable to locate player unit def: " + unitId);
                return null;
            }
            return data.PlayerUnitDefMap[unitId];
        }

        public static EnemyUnitDef GetEnemyUnitDef(string unitId)
        {
            // A miss logs a warning and returns null; PrecalculateStatRanges and
            // TryCreateEnemyUnitVO both rely on that null to skip the unit.
            if (!data.EnemyUnitDefMap.ContainsKey(unitId))
            {
                Logger.LogWarning(LOG_CATEGORY, "Attempting to get enemy unit vo: " + unitId);
                return null;
            }
            return data.EnemyUnitDefMap[unitId];
        }

        public static EnemyUnitVO TryCreateEnemyUnitVO(string unitId, int level)
        {
            // The definition lookup only gates creation: the VO receives the id and level, not the
            // found definition, and the level is passed on unchecked.
            EnemyUnitDef def = GetEnemyUnitDef(unitId);
            if (def != null)
            {
                return new EnemyUnitVO(unitId, level);
            }
            return null;
        }

        public static Dictionary<string, EnemyUnitDef> GetEnemyUnitDefs()
        {
            return data.EnemyUnitDefMap;
        }

        public static BaseUnitDef GetRandomPlayerUnitDef()
        {
            List<PlayerUnitDef> rawDefs = new List<PlayerUnitDef>();
            // Copies the map values into a list so a uniform index can be drawn; Random.Range with
            // int arguments excludes its upper bound, giving indices 0 to Count - 1.
            foreach (PlayerUnitDef def in data.PlayerUnitDefMap.Values)
            {
                rawDefs.Add(def);
            }

            // An empty manifest yields null instead of an out-of-range index.
            if (rawDefs.Count == 0)
            {
                return null;
            }

            return rawDefs[Random.Range(0, rawDefs.Count)];
        }

        public static List<PlayerUnitDef> GetPlayerUnitDefs()
        {
            // A new list is built on each call, so callers may sort or trim it without changing
            // the manifest map, though the definitions themselves are shared.
            List<PlayerUnitDef> rawDefs = new List<PlayerUnitDef>();
            foreach (PlayerUnitDef def in data.PlayerUnitDefMap.Values)
            {
                rawDefs.Add(def);
            }

            return rawDefs;
        }

        public static UnitMaterialTypeDef GetUnitMaterialType(string unitMaterialType, string weaponDamageType)
        {
            Dictionary<string, UnitMaterialTypeDef> materialMap = null;
            // Two-level lookup, material type first and then weapon damage type within it; a miss
            // at either level logs which key was absent and returns null.
            if (!data.UnitMaterialMap.TryGetValue(unitMaterialType, out materialMap))
            {
                Logger.LogError(LOG_CATEGORY, "Unable to locate map for unit material type " + unitMaterialType);
                return null;
            }

            UnitMaterialTypeDef materialDef = null;
            if (!materialMap.TryGetValue(weaponDamageType, out materialDef))
            {
                Logger.LogError(LOG_CATEGORY, "Unable to locate weapon damage type " + weaponDamageType);
                return null;
            }

            return materialDef;
        }

        public static int GetSellPrice(string curveId, int level, int tier)
        {
            // An unknown curve id logs a warning and prices the unit at 0.
            if (!data.SellPriceCurves.ContainsCurve(curveId))
            {
                Logger.LogWarning(LOG_CATEGORY, "Trying to find the sell price for a curve that does not exist.");
                return 0;
            }

            // Steps the level down until the curve has a row for it, so a gap falls back to the
            // nearest lower defined level. With rows at 1, 5 and 10, level 7 checks 7, 6 and then
            // 5, and returns the level 5 value for the given tier. A level below 1, or one with no
            // row at or below it, returns 0.
            for (; level >= 1; level--)
            {
                if (data.SellPriceCurves.ContainsLevel(curveId, level))
                {
                    return data.SellPriceCurves.Get(curveId, level, tier);
                }
            }

            return 0;
        }
        
        /// <summary>
        /// Gets the generated XP for a unit when sold.
        /// </summary>
        public static int GetGeneratedXP(string curveId, int level, int tier)
        {
            if (!data.XPGenerationCurves.ContainsCurve(curveId))
            {
                Logger.LogWarning(LOG_CATEGORY, "Trying to find the xp generated for a curve that does not exist.");
                return 0;
            }

            // Same downward fallback as GetSellPrice, run against the XP generation curves; no row
            // at or below the level gives 0.
            for (; level >= 1; level--)
            {
                if (data.XPGenerationCurves.ContainsLevel(curveId, level))
                {
                    return data.XPGenerationCurves.Get(curveId, level, tier);
                }
            }

            return 0;
        }

        public static Dictionary<string, int[]> XPCurves
        {
            get { return data.XPCurves; }
        }

        public static string GetPlayerActionAsset(string actionType)
        {
            // An unknown action type returns an empty string without logging, so callers must
            // treat empty as absent.
            if (data.UnitActionAssetMap.ContainsKey(actionType))
            {
                return data.UnitActionAssetMap[actionType];
            }

            return string.Empty;
        }
        
        public static string GetUnitFullAssetId(string unitAssetKey)
        {
            UnitAssetDef assetDef;
            // The three asset id getters share this pattern: a missing key is logged at plain
            // level, not as an error, and an empty string is returned.
            if (!data.UnitAssetMap.TryGetValue(unitAssetKey, out assetDef))
            {
                Logger.Log(LOG_CATEGORY, "Unit asset def could not be found: " + unitAssetKey);
                return string.Empty;
            }
            return assetDef.FullAssetId;
        }

        public static string GetUnitPortraitAssetId(string unitAssetKey)
        {
            UnitAssetDef assetDef;
            if (!data.UnitAssetMap.TryGetValue(unitAssetKey, out assetDef))
            {
                Logger.Log(LOG_CATEGORY, "Unit asset def could not be found: " + unitAssetKey);
                return string.Empty;
            }
            return assetDef.PortraitAssetId;
        }

        public static string GetUnitPortraitSmallAssetId(string unitAssetKey)
        {
            UnitAssetDef assetDef;
            if (!data.UnitAssetMap.TryGetValue(unitAssetKey, out assetDef))
            {
                Logger.Log(LOG_CATEGORY, "Unit asset def could not be found: " + unitAssetKey);
                return string.Empty;
            }
            return assetDef.PortraitSmallAssetId;
        }
        
        /// <summary>
        /// These properties return the live dictionaries built by PrecalculateStatRanges, so a
        /// caller that edits an entry changes what every other caller sees until the next init.
        /// </summary>
        public static Dictionary<int, RangedAttribute> AtkRangeDic
        {
            get { return atkRangeDic; }
        }

        public static Dictionary<int, RangedAttribute> DefRangeDic
        {
            get { return defRangeDic; }
        }

        public static Dictionary<int, RangedAttribute> HpRangeDic
        {
         get { return hpRangeDic; }
        }

        public static Dictionary<int, RangedAttribute> RcvRangeDic
        {
            get { return rcvRangeDic; }
        }

        /// <summary>
        /// PVP Asset Defenses
        /// </summary>
        public static Dictionary<int, RangedAttribute> FortressAtkRangeDic
        {
            get { return fortressAtkRangeDic; }
        }

        public static Dictionary<int, RangedAttribute> FortressDefRangeDic
        {
            get { return fortressDefRangeDic; }
        }

        public static Dictionary<int, RangedAttribute> FortressHPRangeDic
        {
            get { return fortressHPRangeDic; }
        }

        public static UnitIntroTypeDef GetUnitIntroTypeDef(string unitIntroTypeId)
        {
            UnitIntroTypeDef def;
            // A miss logs an error through the overload without a category and returns null.
            if (!data.UnitIntroTypeDefMap.TryGetValue(unitIntroTypeId, out def))
            {
                Logger.LogError("Could not find unit intro type with id: " + unitIntroTypeId);
                return null;
            }
            return def;
        }
    }
}
