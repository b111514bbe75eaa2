/*
 * Converts between DateTime and unix timestamps in whole seconds. FromTimestamp gives a UTC
 * DateTime and accepts the timestamp as a number or as the numeric string the save keeps; an
 * empty or unreadable string reads as the epoch. GetTimestamp(false) stamps the device's local
 * wall-clock time instead of UTC, for the server to see the player's own day.
 */
using System;

namespace Core
{
	public static class DateUtils
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static DateTime FromTimestamp(this long timestamp)
		{
			return Epoch.AddSeconds(timestamp);
		}

		public static DateTime FromTimestamp(this string timestamp)
		{
			double seconds;

			if (!double.TryParse(timestamp, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
			{
				seconds = 0;
			}

			return Epoch.AddSeconds(seconds);
		}

		public static long ToTimestamp(DateTime dateTime)
		{
			if (dateTime.Kind == DateTimeKind.Local)
			{
				dateTime = dateTime.ToUniversalTime();
			}

			return (long)(dateTime - Epoch).TotalSeconds;
		}

		public static long GetTimestamp(bool utc = true)
		{
			if (utc)
			{
				return ToTimestamp(DateTime.UtcNow);
			}

			return (long)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified)).TotalSeconds;
		}
	}
}
