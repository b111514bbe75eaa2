/*
 * Extension helpers that build and return a combined array from an array and more elements; the
 * single-element and list overloads convert their input to an array and reuse the array overload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    static public class ArrayExtensions
    {
		// EXTENSION METHODS....
		public static T[] Append<T>(this T[] array, T[] appendArray)
		{
			if (array == null)
			{
				array = new T[appendArray.Length];
				for (int i = 0; i < appendArray.Length; i++)
				{
					array[i] = appendArray[i];
				}
			}
			else
			{
				// Existing elements are copied first, then the appended ones, so [1,2] with [3]
				// gives [1,2,3].
				T[] newarray = new T[array.Length + appendArray.Length];
				for (int ii = 0; ii < array.Length; ii++)
				{
					newarray[ii] = array[ii];
				}
				for (int ii = 0; ii < appendArray.Length; ii++)
				{
					newarray[ii + array.Length] = appendArray[ii];
				}
				array = newarray;
			}
			return array;
		}

		public static T[] Append<T>(this T[] array, T newElement)
		{
			return Append(array, new List<T> { newElement });
		}

		public static T[] Append<T>(this T[] array, List<T> appendList)
		{
			return Append(array, appendList.ToArray());
		}
    }
}
