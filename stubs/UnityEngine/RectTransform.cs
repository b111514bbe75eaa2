/*
 * Stand-in for the Unity engine: UnityEngine.RectTransform, the transform of UI objects.
 * Keeps anchors, pivot and sizeDelta; anchoredPosition is the local position's x and y; the
 * rect's size is sizeDelta plus the anchored share of the parent's rect. A new sizeDelta lays
 * out the parent's layout group again.
 */
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);

		public Vector2 sizeDelta
		{
			get { return sizeDeltaValue; }
			set
			{
				sizeDeltaValue = value;
				UI.LayoutGroup.ChildChanged(parent);
			}
		}

		internal void CopyRect(RectTransform from)
		{
			anchorMin = from.anchorMin;
			anchorMax = from.anchorMax;
			pivot = from.pivot;
			sizeDeltaValue = from.sizeDeltaValue;
		}

		public Vector2 anchoredPosition
		{
			// The anchored position is just the local x and y here; in Unity it is measured from
			// the anchors' reference point and equals the local position only when that point lies
			// at the parent's pivot.
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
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
