/*
 * Reads colours written as hex: "RRGGBB" or "RRGGBBAA", with or without a leading '#'. Text that
 * is not such a colour gives white.
 */
using System.Globalization;
using UnityEngine;

namespace Core
{
	public static class ColorUtils
	{
		public static Color HexToColor(string hex)
		{
			if (string.IsNullOrEmpty(hex))
			{
				return Color.white;
			}

			hex = hex.Trim().TrimStart('#');
			uint value;

			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			{
				return Color.white;
			}

			if (hex.Length == 6)
			{
				value = (value << 8) | 0xFF;
			}

			return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
		}
	}
}
