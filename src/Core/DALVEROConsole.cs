/*
 * The in-game debug console's log: messages are kept (the most recent ones) for the console to
 * show and are also written to the log.
 */
using System.Collections.Generic;

namespace Core
{
	public static class DALVEROConsole
	{
		private const int MAX_LINES = 200;

		private static List<string> lines = new List<string>();

		public static void Log(string message)
		{
			lines.Add(message);

			if (lines.Count > MAX_LINES)
			{
				lines.RemoveAt(0);
			}

			Logger.Log(message);
		}
	}
}
