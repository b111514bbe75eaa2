/*
 * Checks used while data is being read: CheckNull logs an error under the caller's log category
 * when a looked-up value is missing.
 */
namespace Core
{
	public static class DebugUtils
	{
		public static bool CheckNull(object value, string category, string message)
		{
			if (value == null)
			{
				Logger.LogError(category, message);
				return true;
			}

			return false;
		}
	}
}
