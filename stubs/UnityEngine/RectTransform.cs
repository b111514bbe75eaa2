/*
 * Stand-in for the Unity engine: UnityEngine.RectTransform, the transform of UI objects.
 * Keeps anchors, pivot and sizeDelta; anchoredPosition is the local position's x and y; the
 * rect's size is sizeDelta plus the anchored share of the parent's rect.
 */
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Edge
		{
			Left = 0,
			Right = 1,
			Top = 2,
			Bottom = 3
		}

		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		internal void CopyRect(RectTransform from)
		{
			anchorMin = from.anchorMin;
			anchorMax = from.anchorMax;
			pivot = from.pivot;
			sizeDelta = from.sizeDelta;
		}

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { return localPosition; }
			set { localPosition = value; }
		}

		Vector2 ParentSize
		{
			get
			{
				RectTransform p = parent as RectTransform;
				return p == null ? Vector2.zero : p.rect.size;
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 parentSize = ParentSize;
				Vector2 size = new Vector2(
					sizeDelta.x + parentSize.x * (anchorMax.x - anchorMin.x),
					sizeDelta.y + parentSize.y * (anchorMax.y - anchorMin.y));
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 parentSize = ParentSize;
			Vector2 delta = sizeDelta;
			int i = (int)axis;
			delta[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]);
			sizeDelta = delta;
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			Vector2 min = anchorMin;
			Vector2 max = anchorMax;
			min[axis] = end ? 1f : 0f;
			max[axis] = min[axis];
			anchorMin = min;
			anchorMax = max;
			Vector2 delta = sizeDelta;
			delta[axis] = size;
			sizeDelta = delta;
			Vector2 position = anchoredPosition;
			position[axis] = end ? -inset - size * (1f - pivot[axis]) : inset + size * pivot[axis];
			anchoredPosition = position;
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			Matrix4x4 m = localToWorldMatrix;
			for (int i = 0; i < 4; i++)
			{
				fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
			}
		}
	}
}
