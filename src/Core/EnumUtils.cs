/*
 * Enum helpers: the values of an enum in declaration order less any excluded ones, a check that a
 * string names a value, and string-to-enum conversion that ignores letter case and falls back to
 * a default (or reports failure) when the string names no value.
 */
using System;
using System.Collections.Generic;

namespace Core
{
	public static class EnumUtils
	{
		public static List<T> GetValues<T>(List<T> exclusions = null) where T : struct
		{
			List<T> values = new List<T>();

			foreach (T value in Enum.GetValues(typeof(T)))
			{
				if (exclusions == null || !exclusions.Contains(value))
				{
					values.Add(value);
				}
			}

			return values;
		}

		public static bool IsValidEnumValue<T>(string value) where T : struct
		{
			T result;
			return StringToEnum(value, default(T), out result);
		}

		public static T StringToEnum<T>(this string value, T defaultValue = default(T)) where T : struct
		{
			T result;
			StringToEnum(value, defaultValue, out result);
			return result;
		}

		/// <summary>
		/// True when value names a member of T; result is that member, or defaultValue otherwise.
		/// </summary>
		public static bool StringToEnum<T>(string value, T defaultValue, out T result) where T : struct
		{
			if (!string.IsNullOrEmpty(value) && Enum.TryParse<T>(value.Trim(), true, out result) && Enum.IsDefined(typeof(T), result))
			{
				return true;
			}

			result = defaultValue;
			return false;
		}
	}
}
