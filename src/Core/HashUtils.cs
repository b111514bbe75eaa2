/*
 * Builds a Hashtable from alternating keys and values, as state data is passed around.
 */
using System.Collections;

namespace Core
{
	public static class HashUtils
	{
		public static Hashtable Hash(params object[] keysAndValues)
		{
			Hashtable hashtable = new Hashtable();

			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			{
				hashtable[keysAndValues[i]] = keysAndValues[i + 1];
			}

			return hashtable;
		}
	}
}
