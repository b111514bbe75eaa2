/*
 * Stand-in for the Unity engine: UnityEngine.PlayerPrefs, kept in PlayerPrefs.json in the run
 * folder and written on every change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, JToken> values;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Player.RunFolder, "PlayerPrefs.json"); }
		}

		static Dictionary<string, JToken> Values
		{
			get
			{
				// Prefs are reread from disk when Player.RunFolder points elsewhere, so each run
				// folder has its own store.
				if (values == null || loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = File.Exists(loadedFrom)
						? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(loadedFrom)) ?? new Dictionary<string, JToken>()
						: new Dictionary<string, JToken>();
				}
				return values;
			}
		}

		static void Set(string key, JToken value)
		{
			Values[key] = value;
			// Every change is written to the file at once, whereas Unity keeps changes in memory
			// until Save or quit.
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Save();
			}
		}

		public static void SetInt(string key, int value)
		{
			Set(key, new JValue(value));
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, new JValue(value));
		}

		public static void SetString(string key, string value)
		{
			Set(key, new JValue(value));
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			JToken v;
			return Values.TryGetValue(key, out v) && v.Type == JTokenType.Integer ? v.Value<int>() : defaultValue;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			JToken v;
			return Values.TryGetValue(key, out v) && (v.Type == JTokenType.Float || v.Type == JTokenType.Integer) ? v.Value<float>() : defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			JToken v;
			return Values.TryGetValue(key, out v) && v.Type == JTokenType.String ? v.Value<string>() : defaultValue;
		}

		internal static void Forget()
		{
			values = null;
		}
	}
}
