/*
 * World-space helpers for RectTransforms: the rectangle a RectTransform covers in world space,
 * and drawing its four corners as debug lines.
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

		public static void DrawCorners(this RectTransform rectTransform, Color color, float duration = 0f)
		{
			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);

			for (int i = 0; i < 4; i++)
			{
				Debug.DrawLine(corners[i], corners[(i + 1) % 4], color, duration);
			}
		}
	}
}
