/*
 * Timing marks for the log. StartSingleInstanceTimer and EndSingleInstanceTimer time a named span
 * (a second start of a running name restarts it); Mark notes a named point; Record logs the time
 * since the previous Mark or Record, with an optional label. All times are real seconds since
 * startup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public static class TimerUtils
	{
		private const string LOG_CATEGORY = "Timer";

		private static Dictionary<string, float> runningTimers = new Dictionary<string, float>();
		private static float lastMarkTime = 0f;
		private static string lastMarkName = "Start";

		public static void StartSingleInstanceTimer(string name)
		{
			runningTimers[name] = Time.realtimeSinceStartup;
		}

		public static void EndSingleInstanceTimer(string name)
		{
			float startTime;

			if (!runningTimers.TryGetValue(name, out startTime))
			{
				return;
			}

			runningTimers.Remove(name);
			Logger.Log(LOG_CATEGORY, name + ": " + (Time.realtimeSinceStartup - startTime).ToString("0.000") + "s");
		}

		public static void Mark(string name)
		{
			lastMarkTime = Time.realtimeSinceStartup;
			lastMarkName = name;
			Logger.Log(LOG_CATEGORY, "Mark " + name + " at " + lastMarkTime.ToString("0.000") + "s");
		}

		public static void Record()
		{
			Record(string.Empty);
		}

		public static void Record(string label)
		{
			float now = Time.realtimeSinceStartup;
			Logger.Log(LOG_CATEGORY, label + " (" + (now - lastMarkTime).ToString("0.000") + "s since " + lastMarkName + ")");
			lastMarkTime = now;
			lastMarkName = string.IsNullOrEmpty(label) ? lastMarkName : label;
		}
	}
}
