/*
 * A named numeric range read from data, such as a unit's attack at its lowest and highest level;
 * the ends may be given as the data's text, where an end that is not a number reads as 0. Lerp
 * gives the value at a fraction of the way from Min to Max, RandomValue a value picked
 * evenly within the range, and Contains whether a value lies in it, both ends included.
 */
namespace Core
{
	[System.Serializable]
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

		public RangedAttribute(string name, string min, string max) : this(name, Parse(min), Parse(max))
		{
		}

		private static float Parse(string text)
		{
			float value;
			return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0f;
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
