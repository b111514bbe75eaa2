/*
 * Float comparison within a tolerance.
 */
namespace Core.EventManager
{
	public static class MathUtils
	{
		public static bool IsEqual(float a, float b, float tolerance)
		{
			return System.Math.Abs(a - b) <= tolerance;
		}
	}
}
