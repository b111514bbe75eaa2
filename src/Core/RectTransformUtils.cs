/*
 * World-space helpers for RectTransforms: the rectangle a RectTransform covers in world space,
 * and marking its four corners with gizmo spheres of a given radius.
 */
using UnityEngine;

namespace Core
{
	public static class RectTransformUtils
	{
		public static Rect GetWorldRect(this RectTransform rectTransform)
		{
			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);

			float xMin = Mathf.Min(corners[0].x, corners[2].x);
			float xMax = Mathf.Max(corners[0].x, corners[2].x);
			float yMin = Mathf.Min(corners[0].y, corners[2].y);
			float yMax = Mathf.Max(corners[0].y, corners[2].y);

			return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}

		public static void DrawCorners(this RectTransform rectTransform, Color color, float radius = 1f)
		{
			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);
			Gizmos.color = color;

			foreach (Vector3 corner in corners)
			{
				Gizmos.DrawSphere(corner, radius);
			}
		}
	}
}
