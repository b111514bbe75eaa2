/*
 * Keeps one child of a DALVEROScrollRect's content centred in the view. While nothing is being
 * dragged the content glides until the child nearest the view's centre sits at the centre; each
 * time a different child becomes the nearest, CenterItemChanged names it. CenterOn picks a child
 * by index, ShiftLeft moves on to the next child, and OffsetAndResetTarget keeps the centring
 * right after the owner has moved the content by an offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public class DALVEROCenterOnChild : MonoBehaviour
	{
		public event Action<RectTransform> CenterItemChanged;

		/// <summary>
		/// How quickly the content glides to the centred child (share of the gap closed per
		/// second, as a rate).
		/// </summary>
		public float centerSpeed = 10f;

		private DALVEROScrollRect scrollRect;
		private RectTransform centeredItem;
		private RectTransform targetItem;

		void Awake()
		{
			scrollRect = GetComponent<DALVEROScrollRect>();
		}

		void LateUpdate()
		{
			if (scrollRect == null || scrollRect.content == null)
			{
				return;
			}

			if (scrollRect.IsDragging)
			{
				targetItem = null;
				SetCenteredItem(FindNearestChild());
				return;
			}

			if (targetItem == null)
			{
				targetItem = FindNearestChild();
				SetCenteredItem(targetItem);
			}

			if (targetItem != null)
			{
				Vector2 offset = GetOffsetToCenter(targetItem);
				float step = Mathf.Clamp01(centerSpeed * Time.unscaledDeltaTime);
				scrollRect.ClearVelocity();
				scrollRect.content.anchoredPosition += offset.sqrMagnitude < 0.25f ? offset : offset * step;
			}
		}

		/// <summary>
		/// Centres the active child at index: at once with snap, otherwise by gliding. With align
		/// the change of centred child is announced now rather than when the glide picks it up.
		/// </summary>
		public void CenterOn(int index, bool snap, bool align)
		{
			List<RectTransform> children = GetActiveChildren();

			if (scrollRect == null || index < 0 || index >= children.Count)
			{
				return;
			}

			targetItem = children[index];

			if (snap)
			{
				scrollRect.ClearVelocity();
				scrollRect.content.anchoredPosition += GetOffsetToCenter(targetItem);
			}

			if (align || snap)
			{
				SetCenteredItem(targetItem);
			}
		}

		/// <summary>
		/// Moves on to the child after the centred one, if there is one.
		/// </summary>
		public void ShiftLeft()
		{
			List<RectTransform> children = GetActiveChildren();
			int index = centeredItem != null ? children.IndexOf(centeredItem) : -1;

			if (index + 1 < children.Count)
			{
				CenterOn(index + 1, false, true);
			}
		}

		/// <summary>
		/// The owner has moved the content by offset; the glide restarts from there toward the
		/// child then nearest the centre.
		/// </summary>
		public void OffsetAndResetTarget(Vector2 offset)
		{
			targetItem = null;
		}

		private void SetCenteredItem(RectTransform item)
		{
			if (item == null || item == centeredItem)
			{
				return;
			}

			centeredItem = item;

			if (CenterItemChanged != null)
			{
				CenterItemChanged(item);
			}
		}

		private RectTransform FindNearestChild()
		{
			RectTransform nearest = null;
			float nearestDistance = float.MaxValue;

			foreach (RectTransform child in GetActiveChildren())
			{
				float distance = GetOffsetToCenter(child).sqrMagnitude;

				if (distance < nearestDistance)
				{
					nearest = child;
					nearestDistance = distance;
				}
			}

			return nearest;
		}

		/// <summary>
		/// How far the content must move, along the scroll rect's axes, to centre the child.
		/// </summary>
		private Vector2 GetOffsetToCenter(RectTransform child)
		{
			RectTransform viewRect = scrollRect.transform as RectTransform;
			Bounds childBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(viewRect, child);
			Vector2 offset = viewRect.rect.center - (Vector2)childBounds.center;

			if (!scrollRect.horizontal)
			{
				offset.x = 0f;
			}

			if (!scrollRect.vertical)
			{
				offset.y = 0f;
			}

			return offset;
		}

		private List<RectTransform> GetActiveChildren()
		{
			List<RectTransform> children = new List<RectTransform>();
			Transform content = scrollRect != null ? scrollRect.content : null;

			for (int i = 0; content != null && i < content.childCount; i++)
			{
				RectTransform child = content.GetChild(i) as RectTransform;

				if (child != null && child.gameObject.activeSelf)
				{
					children.Add(child);
				}
			}

			return children;
		}
	}
}
