/*
 * Part of the game-server stand-in: the game's definitions as the server reads them, from the
 * data the client ships in src/Resources (the local bundles' data_* files and
 * Data/PlayerDefaults): JSON sections of rows, and the unit and mission manifests as their
 * ScriptableObject assets hold them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameServer
{
	public static class GameData
	{
		/// <summary>
		/// The game's Resources folder (src/Resources); by default the one the engine reads.
		/// </summary>
		public static string ResourcesFolder;

		private static string loadedFrom;
		private static readonly Dictionary<string, JToken> dataSets = new Dictionary<string, JToken>();

		/// <summary>
		/// The data set of that name (e.g. "data_npc", "Data/PlayerDefaults"), or null.
		/// </summary>
		public static JToken DataSet(string name)
		{
			Load();
			JToken set;
			return dataSets.TryGetValue(name.ToLowerInvariant(), out set) ? set : null;
		}

		/// <summary>
		/// The rows of a section of a JSON data set.
		/// </summary>
		public static IEnumerable<JObject> Rows(string dataSetName, string sectionName)
		{
			JArray rows = DataSet(dataSetName)?[sectionName] as JArray;
			return rows == null ? Enumerable.Empty<JObject>() : rows.OfType<JObject>();
		}

		/// <summary>
		/// A game setting ({Category:[{key, value}]} in data_gamesettings), as the client reads it.
		/// </summary>
		public static int Setting(string category, string key, int defaultValue)
		{
			JObject row = Rows("data_gamesettings", category).FirstOrDefault(r => (string)r["key"] == key);
			int value;
			return row != null && int.TryParse((string)row["value"], out value) ? value : defaultValue;
		}

		public static string PlayerSetting(string key)
		{
			JObject row = Rows("data_playersettings", "Misc").FirstOrDefault(r => (string)r["key"] == key);
			return row == null ? null : (string)row["value"];
		}

		/// <summary>
		/// The row of the level table for this XP (the highest level whose minxp it reaches).
		/// </summary>
		public static JObject LevelRow(int xp)
		{
			return Rows("data_playersettings", "Level Data Map")
				.Where(row => Int(row, "minxp") <= xp)
				.OrderByDescending(row => Int(row, "minxp"))
				.FirstOrDefault();
		}

		public static JObject PlayerUnit(string unitId)
		{
			return ManifestArray("data_unitmanifest", "playerUnitDefArray").FirstOrDefault(unit => (string)unit["Id"] == unitId);
		}

		public static IEnumerable<JObject> PlayerUnits()
		{
			return ManifestArray("data_unitmanifest", "playerUnitDefArray");
		}

		public static JObject EnemyUnit(string unitId)
		{
			return ManifestArray("data_unitmanifest", "enemyUnitDefArray").FirstOrDefault(unit => (string)unit["Id"] == unitId);
		}

		public static JObject Mission(string missionId)
		{
			return ManifestMap("data_missionmanifest", "missionMap", missionId);
		}

		public static JObject Wave(string waveId)
		{
			return ManifestMap("data_missionmanifest", "battlefieldWaveMap", waveId);
		}

		public static JObject SpawnList(string spawnListId)
		{
			return ManifestMap("data_missionmanifest", "spawnListMap", spawnListId);
		}

		public static JObject LootList(string lootListId)
		{
			return ManifestMap("data_missionmanifest", "lootListMap", lootListId);
		}

		/// <summary>
		/// The least XP of a player unit at that level: its XP curve's entry for the level, the
		/// level kept within the unit's level range.
		/// </summary>
		public static int UnitXP(string unitId, int level)
		{
			JObject unit = PlayerUnit(unitId);
			JObject curves = DataSet("data_unitmanifest")?["serializableXPCurveMap"] as JObject;
			if (unit == null || curves == null)
			{
				return 0;
			}
			int index = curves["CurveKeys"].Select(key => (string)key).ToList().IndexOf((string)unit["XPCurveId"]);
			if (index < 0)
			{
				return 0;
			}
			int[] minXP = curves["CurveValues"][index]["IntArray"].Select(xp => (int)xp).ToArray();
			level = Math.Clamp(level, (int)unit["LevelRange"]["Min"], (int)unit["LevelRange"]["Max"]);
			return minXP[Math.Clamp(level - 1, 0, minXP.Length - 1)];
		}

		public static int Int(JObject row, string field, int defaultValue = 0)
		{
			int value;
			JToken token = row == null ? null : row[field];
			return token != null && int.TryParse(token.ToString(), out value) ? value : defaultValue;
		}

		private static IEnumerable<JObject> ManifestArray(string dataSetName, string field)
		{
			JArray array = DataSet(dataSetName)?[field] as JArray;
			return array == null ? Enumerable.Empty<JObject>() : array.OfType<JObject>();
		}

		/// <summary>
		/// A value of a serialized map ({Keys: [...], Values: [...]}) by its key, or null.
		/// </summary>
		private static JObject ManifestMap(string dataSetName, string field, string key)
		{
			JToken map = DataSet(dataSetName)?[field];
			if (map == null || key == null)
			{
				return null;
			}
			int index = map["Keys"].Select(k => (string)k).ToList().IndexOf(key);
			return index < 0 ? null : map["Values"][index] as JObject;
		}

		private static void Load()
		{
			string folder = ResourcesFolder ?? Player.ResourcesRoot;
			if (folder == loadedFrom)
			{
				return;
			}
			dataSets.Clear();
			loadedFrom = folder;
			string bundles = Path.Combine(folder, "Local", "android", "Bundles");
			if (Directory.Exists(bundles))
			{
				foreach (string file in Directory.GetFiles(bundles, "data_*.json", SearchOption.AllDirectories))
				{
					dataSets[Path.GetFileName(file).Split('.')[0].ToLowerInvariant()] = JToken.Parse(File.ReadAllText(file));
				}
			}
			string defaults = Path.Combine(folder, "Data", "PlayerDefaults.json");
			if (File.Exists(defaults))
			{
				dataSets["data/playerdefaults"] = JToken.Parse(File.ReadAllText(defaults));
			}
		}
	}
}
