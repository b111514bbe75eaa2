/*
 * Stand-in for the Unity engine: UnityEngine.Bounds, an axis-aligned 3D box.
 */
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds
	{
		Vector3 centerValue;
		Vector3 extentsValue;

		public Bounds(Vector3 center, Vector3 size)
		{
			centerValue = center;
			extentsValue = size * 0.5f;
		}

		public Vector3 center
		{
			get { return centerValue; }
			set { centerValue = value; }
		}

		public Vector3 extents
		{
			get { return extentsValue; }
			set { extentsValue = value; }
		}

		public Vector3 size
		{
			get { return extentsValue * 2f; }
			set { extentsValue = value * 0.5f; }
		}

		public Vector3 min
		{
			get { return centerValue - extentsValue; }
			set { SetMinMax(value, max); }
		}

		public Vector3 max
		{
			get { return centerValue + extentsValue; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			extentsValue = (max - min) * 0.5f;
			centerValue = min + extentsValue;
		}

		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return point.x >= lo.x && point.y >= lo.y && point.z >= lo.z && point.x <= hi.x && point.y <= hi.y && point.z <= hi.z;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 aMin = min, aMax = max, bMin = bounds.min, bMax = bounds.max;
			return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
		}

		public override string ToString() { return "Center: " + centerValue + ", Extents: " + extentsValue; }
	}
}
