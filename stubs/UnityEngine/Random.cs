/*
 * Stand-in for the Unity engine: UnityEngine.Random, a seeded pseudo-random source.
 */
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int seedValue = Environment.TickCount;
		static System.Random generator = new System.Random(seedValue);

		public static int seed
		{
			get { return seedValue; }
			set
			{
				seedValue = value;
				generator = new System.Random(value);
			}
		}

		public static float value
		{
			get { return (float)generator.NextDouble(); }
		}

		public static float Range(float min, float max)
		{
			// The range here leaves out max, while Unity's float Range includes it.
			return min + (float)generator.NextDouble() * (max - min);
		}

		public static int Range(int min, int max)
		{
			return max <= min ? min : generator.Next(min, max);
		}

		public static Quaternion rotation
		{
			get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
		}
	}
}
