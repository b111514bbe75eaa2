/*
 * Notes the managed heap size in the log: Record and FlagUsedHeapSize at a named point of a named
 * process, and Dump for the sizes recorded so far.
 */
using System.Collections.Generic;

namespace Core
{
	public static class MemoryUtils
	{
		private const string LOG_CATEGORY = "Memory";

		private static List<string> records = new List<string>();

		public static void Record(string point, string process)
		{
			string entry = process + " / " + point + ": " + (System.GC.GetTotalMemory(false) / 1024) + " KB";
			records.Add(entry);
			Logger.Log(LOG_CATEGORY, entry);
		}

		public static void FlagUsedHeapSize(string process, string point)
		{
			Record(point, process);
		}

		public static void Dump()
		{
			foreach (string entry in records)
			{
				Logger.Log(LOG_CATEGORY, entry);
			}

			records.Clear();
		}
	}
}
