/*
 * Stand-in for the Unity engine: the UnityEngine.UI layout components. A horizontal or vertical
 * layout group places its active RectTransform children in a row or a column by their sizes, with
 * its spacing between them and its padding around them, the row aligned in its rect by its
 * childAlignment; the children keep their sizes. It lays them out when it is enabled, when its
 * settings change and when a child is added, removed, reordered, shown, hidden or resized.
 * LayoutElement keeps its settings.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class LayoutElement : UIBehaviour
	{
		public float minWidth { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField]
		protected RectOffset m_Padding = new RectOffset();
		[SerializeField]
		protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

		public RectOffset padding
		{
			get { return m_Padding; }
			set { m_Padding = value; SetDirty(); }
		}

		public TextAnchor childAlignment
		{
			get { return m_ChildAlignment; }
			set { m_ChildAlignment = value; SetDirty(); }
		}

		protected override void OnEnable()
		{
			SetDirty();
		}

		void OnTransformChildrenChanged()
		{
			SetDirty();
		}

		/// <summary>
		/// A child of parent was shown, hidden or resized: the layout groups on parent redo their
		/// layout.
		/// </summary>
		internal static void ChildChanged(Transform parent)
		{
			if (parent == null)
			{
				return;
			}
			foreach (LayoutGroup group in parent.gameObject.GetComponents<LayoutGroup>())
			{
				group.SetDirty();
			}
		}

		protected void SetDirty()
		{
			if (IsActive() && transform is RectTransform)
			{
				SetLayout();
			}
		}

		protected abstract void SetLayout();

		/// <summary>
		/// The active children that are laid out, in sibling order.
		/// </summary>
		protected List<RectTransform> rectChildren
		{
			get
			{
				List<RectTransform> children = new List<RectTransform>();
				for (int i = 0; i < transform.childCount; i++)
				{
					RectTransform child = transform.GetChild(i) as RectTransform;
					if (child != null && child.gameObject.activeSelf)
					{
						children.Add(child);
					}
				}
				return children;
			}
		}

		/// <summary>
		/// Where in the rect (0 left or top, 0.5 middle, 1 right or bottom) the children are
		/// aligned along an axis (0 horizontal, 1 vertical).
		/// </summary>
		protected float GetAlignmentOnAxis(int axis)
		{
			return axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
		}

		/// <summary>
		/// The distance from the rect's left (axis 0) or top (axis 1) edge at which children
		/// needing that much room along the axis start.
		/// </summary>
		protected float GetStartOffset(int axis, float requiredSpace)
		{
			Rect rect = ((RectTransform)transform).rect;
			float available = axis == 0 ? rect.width - m_Padding.horizontal : rect.height - m_Padding.vertical;
			return (axis == 0 ? m_Padding.left : m_Padding.top) + (available - requiredSpace) * GetAlignmentOnAxis(axis);
		}

		/// <summary>
		/// Puts child's edge at offset from the rect's left (axis 0) or top (axis 1) edge.
		/// </summary>
		protected void SetChildAlongAxis(RectTransform child, int axis, float offset)
		{
			Rect rect = ((RectTransform)transform).rect;
			Rect childRect = child.rect;
			Vector3 position = child.localPosition;
			if (axis == 0)
			{
				position.x = rect.xMin + offset + childRect.width * child.pivot.x;
			}
			else
			{
				position.y = rect.yMax - offset - childRect.height * (1f - child.pivot.y);
			}
			child.localPosition = position;
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField]
		protected float m_Spacing;

		public float spacing
		{
			get { return m_Spacing; }
			set { m_Spacing = value; SetDirty(); }
		}

		/// <summary>
		/// Lays the children out one after another along the axis and aligns each across it.
		/// </summary>
		protected void SetChildrenAlongAxis(int axis)
		{
			List<RectTransform> children = rectChildren;
			float required = 0f;
			foreach (RectTransform child in children)
			{
				required += axis == 0 ? child.rect.width : child.rect.height;
			}
			required += m_Spacing * Mathf.Max(0, children.Count - 1);

			int across = 1 - axis;
			float offset = GetStartOffset(axis, required);
			foreach (RectTransform child in children)
			{
				Vector2 size = child.rect.size;
				SetChildAlongAxis(child, axis, offset);
				SetChildAlongAxis(child, across, GetStartOffset(across, across == 0 ? size.x : size.y));
				offset += (axis == 0 ? size.x : size.y) + m_Spacing;
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override void SetLayout()
		{
			SetChildrenAlongAxis(0);
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override void SetLayout()
		{
			SetChildrenAlongAxis(1);
		}
	}
}
