/*
 * Checks for the data loaders: CheckNull logs an error, under the given log category, when a
 * value the data refers to could not be found.
 */
using Core;

namespace Poker.Shared
{
	public static class DebugUtils
	{
		/// <summary>
		/// Returns true when the value is there.
		/// </summary>
		public static bool CheckNull(object value, string logCategory, string message)
		{
			if (value == null)
			{
				Core.Logger.LogError(logCategory, message);
				return false;
			}
			return true;
		}
	}
}
