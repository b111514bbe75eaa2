/*
 * A stable insertion sort over a list, for the short card lists whose equal elements must keep
 * their order (List.Sort is not stable).
 */
using System;
using System.Collections.Generic;

namespace Core
{
	public static class ContainerUtils
	{
		public static void InsertionSort<T>(IList<T> list, Func<T, T, int> comparison)
		{
			for (int i = 1; i < list.Count; i++)
			{
				T item = list[i];
				int j = i - 1;

				while (j >= 0 && comparison(list[j], item) > 0)
				{
					list[j + 1] = list[j];
					j--;
				}

				list[j + 1] = item;
			}
		}
	}
}
