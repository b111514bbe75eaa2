/*
 * Quadratic Bezier curves: Interp gives the point at t (0 to 1) on the curve from st to en that
 * bends toward the control point ctrl.
 */
using UnityEngine;

namespace Core
{
	public static class QuadBez
	{
		public static Vector3 Interp(Vector3 st, Vector3 en, Vector3 ctrl, float t)
		{
			float d = 1.0f - t;
			return d * d * st + 2.0f * d * t * ctrl + t * t * en;
		}
	}
}
