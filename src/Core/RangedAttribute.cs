/*
 * A named numeric range read from data, such as a unit's attack at its lowest and highest level.
 * Lerp gives the value at a fraction of the way from Min to Max, RandomValue a value picked
 * evenly within the range, and Contains whether a value lies in it, both ends included.
 */
namespace Core
{
	public class RangedAttribute
	{
		public string Name;
		public float Min;
		public float Max;

		public RangedAttribute(string name, float min, float max)
		{
			Name = name;
			Min = min;
			Max = max;
		}

		public float Lerp(float t)
		{
			return UnityEngine.Mathf.Lerp(Min, Max, t);
		}

		public float RandomValue()
		{
			return UnityEngine.Random.Range(Min, Max);
		}

		public bool Contains(float value)
		{
			return value >= Min && value <= Max;
		}
	}
}
