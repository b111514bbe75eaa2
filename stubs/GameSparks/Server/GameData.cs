/*
 * Part of the game-server stand-in: the game's definitions as the server reads them, from the
 * data files the client ships in src/Resources (the local bundles' data_* files and
 * Data/PlayerDefaults). A section is found by its name wherever it sits in a data set, also inside
 * JSON kept as text; the sections follow shared/server-protocol.md section 2.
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
		/// The first section of that name in any data set, or null.
		/// </summary>
		public static JToken Section(string sectionName)
		{
			return Section(null, sectionName);
		}

		/// <summary>
		/// The section of that name in one data set (any, when dataSetName is null), or null.
		/// </summary>
		public static JToken Section(string dataSetName, string sectionName)
		{
			Load();
			foreach (JToken set in dataSetName == null ? dataSets.Values : new[] { DataSet(dataSetName) })
			{
				if (set == null)
				{
					continue;
				}
				JToken found = FindSection(set, sectionName);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The rows of a section, each an object.
		/// </summary>
		public static IEnumerable<JObject> Rows(string sectionName)
		{
			return Rows(null, sectionName);
		}

		public static IEnumerable<JObject> Rows(string dataSetName, string sectionName)
		{
			JArray rows = Section(dataSetName, sectionName) as JArray;
			return rows == null ? Enumerable.Empty<JObject>() : rows.OfType<JObject>();
		}

		public static JObject Row(string sectionName, string idField, string id)
		{
			return Row(null, sectionName, idField, id);
		}

		public static JObject Row(string dataSetName, string sectionName, string idField, string id)
		{
			return Rows(dataSetName, sectionName).FirstOrDefault(row => string.Equals((string)row[idField], id, StringComparison.OrdinalIgnoreCase));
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
			return Rows("Level Data Map")
				.Where(row => Int(row, "minxp") <= xp)
				.OrderByDescending(row => Int(row, "minxp"))
				.FirstOrDefault();
		}

		/// <summary>
		/// The least XP of a player unit at that level: its XP curve's entry for the level.
		/// </summary>
		public static int UnitXP(string unitId, int level)
		{
			JObject unit = Row("Player Units", "unituniqueid", unitId);
			JObject curves = Section("UnitXPCurves") as JObject;
			if (unit == null || curves == null)
			{
				return 0;
			}
			string curveId = ((string)unit["xp-curve"] ?? string.Empty).ToLowerInvariant().Replace(" ", string.Empty);
			if (!curveId.Contains("curve"))
			{
				curveId = "curve" + curveId;
			}
			JProperty curve = curves.Properties().FirstOrDefault(p => p.Name.ToLowerInvariant().Replace(" ", string.Empty) == curveId);
			if (curve == null)
			{
				return 0;
			}
			int[] minXP = ((string)curve.Value).Split(',').Select(s => int.Parse(s.Trim())).ToArray();
			return minXP[Math.Clamp(level - 1, 0, minXP.Length - 1)];
		}

		public static int Int(JObject row, string field, int defaultValue = 0)
		{
			int value;
			JToken token = row == null ? null : row[field];
			return token != null && int.TryParse(token.ToString(), out value) ? value : defaultValue;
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
				foreach (string file in Directory.GetFiles(bundles, "data_*", SearchOption.AllDirectories))
				{
					Add(Path.GetFileName(file).Split('.')[0], file);
				}
			}
			string defaults = Directory.Exists(Path.Combine(folder, "Data")) ? Directory.GetFiles(Path.Combine(folder, "Data"), "PlayerDefaults.*").FirstOrDefault() : null;
			if (defaults != null)
			{
				Add("Data/PlayerDefaults", defaults);
			}
		}

		private static void Add(string name, string file)
		{
			JToken parsed = Parse(File.ReadAllText(file));
			if (parsed != null)
			{
				dataSets[name.ToLowerInvariant()] = parsed;
			}
		}

		private static JToken Parse(string text)
		{
			text = text.Trim();
			if (!text.StartsWith("{") && !text.StartsWith("["))
			{
				return null;
			}
			try
			{
				return JToken.Parse(text);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static JToken FindSection(JToken token, string sectionName)
		{
			if (token is JObject obj)
			{
				foreach (JProperty property in obj.Properties())
				{
					if (string.Equals(property.Name, sectionName, StringComparison.OrdinalIgnoreCase))
					{
						return property.Value.Type == JTokenType.String ? Parse((string)property.Value) ?? property.Value : property.Value;
					}
				}
			}
			if (token is JContainer container)
			{
				foreach (JToken child in container.Children())
				{
					JToken value = child is JProperty property ? property.Value : child;
					if (value.Type == JTokenType.String)
					{
						value = Parse((string)value);
					}
					JToken found = value == null ? null : FindSection(value, sectionName);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}
	}
}
