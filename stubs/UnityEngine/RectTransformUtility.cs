/*
 * Stand-in for the Unity engine: UnityEngine.RectTransformUtility, screen and rect
 * conversions. Screen points are taken as world points when no camera is given (an overlay
 * canvas), else through the camera.
 */
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		static Vector3 ScreenToWorld(Vector2 screenPoint, Camera cam)
		{
			return cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			Vector3 world = ScreenToWorld(screenPoint, cam);
			Vector3 local = rect.InverseTransformPoint(world);
			local.z = 0f;
			worldPoint = rect.TransformPoint(local);
			// This always reports a hit and drops the point onto the rect's plane along its local
			// z, while Unity casts a ray from the screen point and returns false when it misses
			// that plane.
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 local = rect.InverseTransformPoint(ScreenToWorld(screenPoint, cam));
			localPoint = new Vector2(local.x, local.y);
			return true;
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}

		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
			if (rects.Length == 0)
			{
				return new Bounds(Vector3.zero, Vector3.zero);
			}
			Vector3[] corners = new Vector3[4];
			Matrix4x4 toRoot = root.worldToLocalMatrix;
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			foreach (RectTransform r in rects)
			{
				r.GetWorldCorners(corners);
				foreach (Vector3 c in corners)
				{
					Vector3 p = toRoot.MultiplyPoint3x4(c);
					min = Vector3.Min(p, min);
					max = Vector3.Max(p, max);
				}
			}
			Bounds b = new Bounds(min, Vector3.zero);
			b.Encapsulate(max);
			return b;
		}

		public static Bounds CalculateRelativeRectTransformBounds(Transform trans)
		{
			return CalculateRelativeRectTransformBounds(trans, trans);
		}
	}
}
