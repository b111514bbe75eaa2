/*
 * Scrolls buff items horizontally like a ticker. While the total item width exceeds the view,
 * LateUpdate moves Content right at Speed per second. When the last child has fully left the
 * view's right edge, it becomes the first child and Content moves back one child width, which
 * loops the row forever. AddChild and RemoveChild keep the child count and content width current
 * and shift Content by half a child width. Init must run first; without Content the component
 * disables itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Poker.Client.GameStates
{
    public class BuffScrollRect : UIBehaviour
    {
        /// <summary>
        /// Units per second along x; a positive value moves the items to the right.
        /// </summary>
        public float Speed = 10;

		public RectTransform Content;

		RectTransform cachedRectTransform;

		/// <summary>
		/// Mirrors Content.childCount; LateUpdate resyncs it whenever the two differ.
		/// </summary>
		protected int childCount = 0;
		protected Vector2 velocity = Vector2.zero;
		protected readonly Vector3[] corners = new Vector3[4];
		protected Bounds myBounds = new Bounds();
		protected float farRightX = 0f;

		protected Vector2 initialAnchorPosition;
		
		protected float currentContentWidth;

		/// <summary>
		/// Both widths are taken from the first item added, so every item is assumed to have that
		/// item's minimum width and the layout's spacing.
		/// </summary>
		protected float childWidth;
		protected float perChildAdditionalWidth;
		protected bool childWidthCalculated;

		protected float contentWidth;

		public void Init()
		{
			if (Content == null)
			{
				enabled = false;
				return;
			}

			cachedRectTransform = this.transform as RectTransform;
			initialAnchorPosition = Content.anchoredPosition;

			Vector3 farRightLocal = new Vector3(cachedRectTransform.rect.xMax, cachedRectTransform.rect.yMax, 0f);
			Vector3 farRightWorld = cachedRectTransform.localToWorldMatrix.MultiplyPoint3x4(farRightLocal);
			farRightX = farRightWorld.x;
			velocity = new Vector2(Speed, 0);

			//first init, remove previous child
			Core.GameObjectUtils.DestroyAllChildren(Content.gameObject);
			// The view's bounds are measured once in its parent's space, so later moves or resizes
			// of the view are not reflected.
			myBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(cachedRectTransform.parent, cachedRectTransform);
		}

		public void AddChild(BuffBarItem buffBarItem)
		{
			buffBarItem.transform.SetParent(Content);
			// The newest item becomes the first sibling, at the start of the row.
			buffBarItem.transform.SetAsFirstSibling();

			Core.GameObjectUtils.ResetTransform(buffBarItem.gameObject);

			++childCount;

			UpdateContentBounds();

			if (!childWidthCalculated)
			{
				LayoutElement layoutElement = buffBarItem.GetComponent<LayoutElement>();
				childWidth = layoutElement.minWidth;

				HorizontalLayoutGroup horizontalLayoutGroup = Content.GetComponent<HorizontalLayoutGroup>();
				perChildAdditionalWidth = horizontalLayoutGroup.spacing;

				childWidthCalculated = true;
			}

			UpdateContentWidth();

			// Overflowing content shifts left by half a child width. Example: five items of width
			// 80 with spacing 10 give 450; in a 400-wide view Content moves 40 left.
			if (contentWidth > cachedRectTransform.rect.width)
			{
				Vector2 anchoredPos = Content.anchoredPosition;
				anchoredPos.x -= childWidth * 0.5f;
				Content.anchoredPosition = anchoredPos;
			}
		}

		public void RemoveChild(BuffBarItem buffBarItem)
		{
			// Items not under Content are ignored, so a second removal does nothing.
			if (buffBarItem.transform.parent != Content)
			{
				return;
			}

			buffBarItem.transform.SetParent(null);

			--childCount;

			UpdateContentWidth();

			// Once the items fit again, Content snaps back to its initial position and the shifts
			// built up so far are dropped.
			if (contentWidth <= cachedRectTransform.rect.width)
			{
				Content.anchoredPosition = initialAnchorPosition;
			}
			else
			{
				Vector2 anchoredPos = Content.anchoredPosition;
				anchoredPos.x += childWidth * 0.5f;
				Content.anchoredPosition = anchoredPos;
			}
		}

		private void UpdateContentWidth()
		{
			// Spacing is counted once per child, the last included: three items of 80 with spacing
			// 10 give 270.
			contentWidth = childCount * (childWidth + perChildAdditionalWidth);
		}

		public void Dispose()
		{

		}

		private void LateUpdate()
		{
			if (Content == null)
			{
				enabled = false;
				return;
			}

			if (Content.childCount != childCount)
			{
				UpdateContentBounds();
				childCount = Content.childCount;
			}

			if (cachedRectTransform != null)
			{
				if (contentWidth > cachedRectTransform.rect.width)
				{
					Content.anchoredPosition += new Vector2(Speed, 0) * Time.deltaTime;

					RectTransform lastChildRectTransform = Content.GetChild(Content.childCount - 1) as RectTransform;
					Bounds lastChildBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(cachedRectTransform.parent, lastChildRectTransform);

					// The last child's left edge lies past the view's right edge, so it is fully
					// hidden. It moves to the front and Content steps back one child width, so the
					// visible items stay where they are.
					if (lastChildBounds.min.x > myBounds.max.x)
					{
						Vector2 anchoredPos = Content.anchoredPosition;
						anchoredPos.x -= childWidth;
						Content.anchoredPosition = anchoredPos;

						lastChildRectTransform.SetAsFirstSibling();
					}
				}
			}
		}

		void UpdateContentBounds()
		{

		}

		private Bounds GetBounds()
		{
			if (Content == null)
			{
				return new Bounds();
			}

			var vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

			Matrix4x4 toLocal = cachedRectTransform.worldToLocalMatrix;
			Content.GetWorldCorners(corners);
			for (int j = 0; j < 4; j++)
			{
				Vector3 v = toLocal.MultiplyPoint3x4(corners[j]);
				vMin = Vector3.Min(v, vMin);
				vMax = Vector3.Max(v, vMax);
			}

			var bounds = new Bounds(vMin, Vector3.zero);
			bounds.Encapsulate(vMax);
			return bounds;
		}
    }
}
