/*
 * Rotates a horizontal banner strip endlessly. When a child other than the middle one becomes
 * centered, the child at the opposite end is moved across and every position is shifted by its
 * width, so the strip never runs out of items and does not visibly jump. After the set delay with
 * no dragging, the next item is centered automatically. Centering is disabled until Initialize is
 * called, and Dispose detaches the handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Core;

namespace Poker.Client.GameStates.Landing
{
	/// <summary>
	/// Adds infinite scroll functionality to the DALVEROScrollRect
	/// </summary>

	public class AdBannerScrollRect : DALVEROScrollRect 
	{
		/// <summary>
		/// Idle seconds before an automatic shift; dragging restarts the count.
		/// </summary>
		public float AUTO_ROTATE_DELAY_SECONDS = 5f;

		RectTransform cachedRectTransform;
		DALVEROCenterOnChild centerOnChild;
		
		float lastStaticTime;
		bool initialized;
		
		protected override void Awake()
		{			
			base.Awake ();

			cachedRectTransform = transform as RectTransform;
			centerOnChild = GetComponent<DALVEROCenterOnChild>();
			centerOnChild.CenterItemChanged += OnCenterItemChanged;
			// Stays off until Initialize, so no centering or rotation happens before the banners
			// are ready.
			centerOnChild.enabled = false;
		}

		public void Initialize()
		{
			initialized = true;
			lastStaticTime = Time.time;
			centerOnChild.enabled = true;
		}
		
		protected override void LateUpdate()
		{
			if (Application.isEditor && !Application.isPlaying || !initialized)
			{
				return;
			}

			if (content == null)
			{
				enabled = false;
				return;
			}

			//can't be this fancy with < 3 items
			if (content.childCount < 3)
			{
				base.LateUpdate();
				return;
			}

			if (Time.time - lastStaticTime >= AUTO_ROTATE_DELAY_SECONDS)
			{
				if (centerOnChild != null)
				{
					// On the frame a rotation starts, the base LateUpdate is skipped.
					centerOnChild.ShiftLeft();
				}

				lastStaticTime = Time.time;

				return;
			}

			base.LateUpdate();
		}
		
		void OnCenterItemChanged(RectTransform centeredObject)
		{
			// For five children the middle index is 2; a centered index of 3 moves the first child
			// to the end, and an index of 1 moves the last child to the front.
			int centeredChildIndex = content.childCount / 2; 
			int newCenterChildIndex = centeredObject.GetSiblingIndex();
			
			bool reposition = false;
			
			Vector2 offset = Vector2.zero;
			
			if (newCenterChildIndex > centeredChildIndex)//we switched with the last child
			{
				RectTransform firstChild = GetFirstChild(); 
				firstChild.SetAsLastSibling();
				// The width of the moved child is measured relative to the parent; for a 300-unit
				// child the offset is (300, 0).
				offset = new Vector2(RectTransformUtility.CalculateRelativeRectTransformBounds(cachedRectTransform.parent, firstChild).size.x, 0f);
				
				reposition = true;
			}
			else if (newCenterChildIndex < centeredChildIndex)//we switched with the first child
			{
				RectTransform lastChild = GetLastChild();
				lastChild.SetAsFirstSibling();
				
				offset = new Vector2(-RectTransformUtility.CalculateRelativeRectTransformBounds(cachedRectTransform.parent, lastChild).size.x, 0f);
				
				reposition =  true;
			}
			
			if (reposition)
			{
				// Shifts the content, the drag reference positions and the centering target by the
				// same amount, so an ongoing drag or centering continues smoothly.
				ApplyOffsetToAll(offset); //adjust everything to keep scroll smooth
			}
		}

		public override void Drag(PointerEventData eventData)
		{
			base.Drag (eventData);

			lastStaticTime = Time.time;
		}

		public override void EndDrag(PointerEventData eventData)
		{
			base.EndDrag (eventData);

			lastStaticTime = Time.time;
		}
		
		public void Dispose()
		{
			GetComponent<UnityEngine.UI.Mask>().enabled = false;
			
			if (centerOnChild != null)
			{
				centerOnChild.CenterItemChanged -= OnCenterItemChanged;
				centerOnChild = null;
			}
		}

		//OTHER --------------------------------------------------------
		
		void ApplyOffsetToAll(Vector2 offset)
		{
			content.anchoredPosition += offset;
			// m_PrevPosition and m_ContentStartPosition come from the base scroll rect; shifting
			// them as well keeps the drag delta unchanged.
			m_PrevPosition += offset;
			m_ContentStartPosition += offset;

			if (centerOnChild != null)
			{
				centerOnChild.OffsetAndResetTarget(offset);
			}
		}
		
		RectTransform GetFirstChild()
		{
			// Skips inactive children, and returns null when none are active.
			for (int i = 0; i < content.childCount; i++)
			{
				RectTransform child = content.GetChild(i) as RectTransform;
				
				if (child.gameObject.activeSelf)
				{
					return child;
				}
			}
			
			return null;
		}
		
		RectTransform GetLastChild()
		{
			for (int i = content.childCount-1; i >= 0; i--)
			{
				RectTransform child = content.GetChild(i) as RectTransform;
				
				if (child.gameObject.activeSelf)
				{
					return child;
				}
			}
			
			return null;
		}

	}
}
