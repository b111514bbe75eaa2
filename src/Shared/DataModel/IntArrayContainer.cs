/*
 * Wraps an int array so that an array of them can be serialized, which an array of arrays
 * cannot.
 */
using System;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[Serializable]
	public class IntArrayContainer
	{
		[SerializeField]
		public int[] IntArray;

		public IntArrayContainer()
		{
			IntArray = new int[0];
		}

		/// <summary>
		/// Copies the first length values of the array.
		/// </summary>
		public IntArrayContainer(int[] array, int length)
		{
			IntArray = new int[length];
			Array.Copy(array, IntArray, length);
		}
	}
}
