/*
 * Loads player level definitions and general key/value settings from one bundled JSON text asset
 * and answers lookups from them. Init fills a level map keyed by level number, tracks the highest
 * level, then walks the levels from the top down, giving each level the next level's MinXP minus
 * one as the bound for its XP range and the top level int.MaxValue. XP-to-level lookups scan those
 * ranges, and GetSetting reads the "Misc" pairs. Init must run before lookups, and Dispose clears
 * everything back to the defaults.
 */
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Shared.Managers
{
    /// <summary>
    /// Manager that will handle getting change values for player level ups.
    /// XP values needed for every player level, etc.
    /// </summary>
    public static class PlayerSettingsManager
    {
        public static string LOG_CATEGORY = "Player Level Data Manager";

        /// <summary>
        /// Level number to its definition; Dictionary.Add throws on a repeated level number, which
        /// stops Init part way through.
        /// </summary>
        private static Dictionary<int, PlayerLevelDef> levelDefMap = new Dictionary<int, PlayerLevelDef>();
        /// <summary>
        /// Number of loaded levels; the XP range chain and the fallback in GetLevelDefFromXP read
        /// levels by this number, so they expect levels numbered from 1 up to LevelCount with no
        /// gaps.
        /// </summary>
        public static int LevelCount = 0;
        private static StringStringMap keyValueSettings = new StringStringMap();
        /// <summary>
        /// Highest level number seen, starting at 1 so it stays 1 when no level data is loaded.
        /// </summary>
        static int maxLevel = 1;

        /// <summary>
        /// Initialize the Player Level Data with a specified Resource TextAsset.
        /// </summary>
        /// <param name="data"></param>
        public static void Init(UnityEngine.Object data)
        {
            Dispose();

            UnityEngine.TextAsset textAsset = data as UnityEngine.TextAsset;

            if (textAsset == null)
            {
                Logger.LogError(LOG_CATEGORY, "Unable to locate Player Settings JSON");
                return;
            }

            JSONObject json = new JSONObject(textAsset.text);

            if (json == null)
            {
                Logger.LogError(LOG_CATEGORY, "Player Settings JSON data is null");
                return;
            }

            JSONObject dataMap = json.GetField("Level Data Map");

            foreach (JSONObject obj in dataMap.list)
            {
                PlayerLevelDef playerLvlDef = new PlayerLevelDef();
                Core.JSON.JSONSerializer.Deserialize(obj, playerLvlDef);
                levelDefMap.Add(playerLvlDef.Level, playerLvlDef);
                if (playerLvlDef.Level > maxLevel)
                    maxLevel = playerLvlDef.Level;
            }

            LevelCount = levelDefMap.Count;

            // could possibly happen is invalid / corrupt data is presented here
            if (LevelCount == 0)
            {
                Logger.LogError(LOG_CATEGORY, "No data was parsed for player level.");
                return;
            }

            // The top level gets int.MaxValue as its bound so any larger XP still falls in a
            // range. Example: levels 1, 2, 3 with MinXP 0, 100, 250 give bounds 99 for level 1,
            // 249 for level 2 and int.MaxValue for level 3.
            levelDefMap[LevelCount].InitXPRange(int.MaxValue);
            // The loop runs downward because each bound comes from the MinXP of the level above
            // it.
            for (int i = LevelCount - 1; i >= 1; i--)
            {
                levelDefMap[i].InitXPRange(levelDefMap[i + 1].MinXP - 1);
            }

            foreach (PlayerLevelDef def in levelDefMap.Values)
            {
                Logger.Log(LOG_CATEGORY, def.ToString());
            }

            JSONObject miscMap = json.GetField("Misc");
            // A repeated key is logged and skipped, so the first value for a key wins.
            foreach (JSONObject obj in miscMap.list)
            {
                string key = JSONUtils.String(obj, "key", string.Empty);
                if (keyValueSettings.ContainsKey(key))
                {
                    Logger.Log(LOG_CATEGORY, "key value settings already contains key:" + key);
                    continue;
                }

                keyValueSettings.Add(key, JSONUtils.String(obj, "value", string.Empty));
            }
        }

        /// <summary>
        /// Gets a reference to a PlayerLevelDef by level.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public static PlayerLevelDef GetLevelDef(int level)
        {
            // prevent crash
            if (!levelDefMap.ContainsKey(level))
            {
                return null;
            }

            return levelDefMap[level];
        }

        /// <summary>
        /// Returns a reference to a PlayerLevel. Uses the xp range to find out what player level
        /// the xp range pertains to. If the player xp is >= max level, then they
        /// will return the max level
        /// </summary>
        /// <param name="xp"></param>
        /// <returns></returns>
        public static PlayerLevelDef GetLevelDefFromXP(int xp)
        {
            // With no level data, a new default PlayerLevelDef is returned instead of null, so
            // callers always get an object.
            if (LevelCount == 0)
            {
                return new PlayerLevelDef();
            }

            // Returns the first level whose XP range contains the value; XP that falls in no range
            // falls through to the top level.
            foreach (PlayerLevelDef def in levelDefMap.Values)
            {
                if (def.XPRange.Contains(xp))
                {
                    return def;
                }
            }

            return levelDefMap[LevelCount];
        }

        /// <summary>
        /// Uses xp value to determine the level
        /// that the player should be at
        /// 
        /// *There was a player bug with level 0*
        /// </summary>
        /// <param name="xp"></param>
        /// <returns></returns>
        public static int GetLevelFromXP(int xp)
        {
            PlayerLevelDef def = GetLevelDefFromXP(xp);

            // def is compared with null so that a missing definition gives level 1.
            return def == null ? 1 : def.Level;
        }

        /// <summary>
        /// Returns null for an unknown key, unlike JSON values with no "value" field, which are
        /// stored as empty strings.
        /// </summary>
        public static string GetSetting(string key)
        {
            if (!keyValueSettings.ContainsKey(key))
                return null;
            
            return keyValueSettings[key];
        }

        public static int MaxLevel
        {
            get { return maxLevel; }
        }

        /// <summary>
        /// Also resets LevelCount and maxLevel to their starting values so lookups after Dispose
        /// behave as before any Init.
        /// </summary>
        public static void Dispose()
        {
            levelDefMap.Clear();
            keyValueSettings.Clear();
            LevelCount = 0;
            maxLevel = 1;
        }
    }
}
