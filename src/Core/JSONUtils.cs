/*
 * Typed reads out of a JSONObject. The key may be a '/'-separated path of field names, as in
 * "scriptData/messages". Each read gives the default when the value is missing, null or cannot be
 * read as the asked type; numbers and booleans stored as strings ("250", "True") are parsed, as
 * the server sends many of them that way.
 */
using System;
using System.Globalization;

namespace Core
{
	public static class JSONUtils
	{
		/// <summary>
		/// The value at the path, or null when any step is missing.
		/// </summary>
		public static JSONObject Json(JSONObject json, string path)
		{
			if (json == null || path == null)
			{
				return null;
			}

			JSONObject current = json;

			foreach (string name in path.Split('/'))
			{
				current = current.GetField(name);

				if (current == null)
				{
					return null;
				}
			}

			return current;
		}

		public static string String(JSONObject json, string key, string defaultValue = null)
		{
			JSONObject value = Json(json, key);

			if (value == null)
			{
				return defaultValue;
			}

			switch (value.type)
			{
				case JSONObject.Type.STRING:
					return value.str;
				case JSONObject.Type.NUMBER:
				case JSONObject.Type.BOOL:
				case JSONObject.Type.OBJECT:
				case JSONObject.Type.ARRAY:
					return value.IsBool ? value.b.ToString() : value.ToString();
				default:
					return defaultValue;
			}
		}

		public static string GetString(JSONObject json, string key, string defaultValue)
		{
			return String(json, key, defaultValue);
		}

		private static double Number(JSONObject json, string key, double defaultValue)
		{
			JSONObject value = Json(json, key);

			if (value == null)
			{
				return defaultValue;
			}

			if (value.IsNumber)
			{
				return value.n;
			}

			if (value.IsBool)
			{
				return value.b ? 1 : 0;
			}

			double result;

			if (value.IsString && double.TryParse(value.str, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}

			return defaultValue;
		}

		public static int Integer(JSONObject json, string key, int defaultValue = 0)
		{
			return (int)Number(json, key, defaultValue);
		}

		public static long Long(JSONObject json, string key, long defaultValue = 0)
		{
			return (long)Number(json, key, defaultValue);
		}

		public static float Float(JSONObject json, string key, float defaultValue = 0f)
		{
			return (float)Number(json, key, defaultValue);
		}

		public static bool Boolean(JSONObject json, string key, bool defaultValue = false)
		{
			JSONObject value = Json(json, key);

			if (value == null)
			{
				return defaultValue;
			}

			if (value.IsBool)
			{
				return value.b;
			}

			if (value.IsNumber)
			{
				return value.n != 0;
			}

			bool result;

			if (value.IsString && bool.TryParse(value.str, out result))
			{
				return result;
			}

			if (value.IsString && (value.str == "1" || value.str == "0"))
			{
				return value.str == "1";
			}

			return defaultValue;
		}

		/// <summary>
		/// Reads an enum from its name, in any letter case, or from its number.
		/// </summary>
		public static T Enum<T>(JSONObject json, string key, T defaultValue) where T : struct
		{
			string text = String(json, key, null);
			T result;

			if (!string.IsNullOrEmpty(text) && System.Enum.TryParse<T>(text.Trim(), true, out result) && System.Enum.IsDefined(typeof(T), result))
			{
				return result;
			}

			return defaultValue;
		}

		/// <summary>
		/// A unix timestamp in seconds, given as a number or a numeric string, as a UTC DateTime.
		/// </summary>
		public static DateTime Timestamp(JSONObject json, string key)
		{
			return DateUtils.FromTimestamp(Long(json, key, 0));
		}
	}
}
