/*
 * The game's scroll view. Dragging moves the content with the pointer along the enabled axes;
 * after a drag the content keeps the velocity it had and slows down by the deceleration rate.
 * Every move of the content raises onValueChanged with the content position. IsScrollable turns
 * dragging off, UpdateVelocity turns the measuring and gliding off, ClearVelocity stops a glide,
 * and Align puts one edge of the content against the same edge of the view.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Core
{
	public class DALVEROScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		public RectTransform content;
		public bool horizontal = true;
		public bool vertical = true;

		/// <summary>
		/// The share of its velocity the content keeps after one second of gliding.
		/// </summary>
		public float decelerationRate = 0.135f;

		public ScrollRectEvent onValueChanged = new ScrollRectEvent();

		protected Vector2 velocity;
		protected Vector2 m_PointerStartCursor;
		protected Vector2 m_ContentStartPosition;
		protected Vector2 m_PrevPosition;
		protected bool updateVelocity = true;
		protected bool isDragging;

		private bool isScrollable = true;

		public bool IsScrollable
		{
			get
			{
				return isScrollable;
			}
			set
			{
				isScrollable = value;

				if (!value)
				{
					isDragging = false;
					velocity = Vector2.zero;
				}
			}
		}

		public bool UpdateVelocity
		{
			get
			{
				return updateVelocity;
			}
			set
			{
				updateVelocity = value;
			}
		}

		/// <summary>
		/// True while the content follows a pointer.
		/// </summary>
		public bool IsDragging
		{
			get
			{
				return isDragging;
			}
		}

		public void ClearVelocity()
		{
			velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (!IsActive() || !isScrollable || content == null)
			{
				return;
			}

			isDragging = true;
			velocity = Vector2.zero;
			m_PointerStartCursor = eventData.position;
			m_ContentStartPosition = content.anchoredPosition;
			m_PrevPosition = content.anchoredPosition;
		}

		public void OnDrag(PointerEventData eventData)
		{
			Drag(eventData);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			EndDrag(eventData);
		}

		public virtual void Drag(PointerEventData eventData)
		{
			if (!isDragging || !IsActive())
			{
				return;
			}

			SetContentAnchoredPosition(m_ContentStartPosition + (eventData.position - m_PointerStartCursor));
		}

		public virtual void EndDrag(PointerEventData eventData)
		{
			isDragging = false;
		}

		protected virtual void LateUpdate()
		{
			if (content == null)
			{
				return;
			}

			float deltaTime = Time.unscaledDeltaTime;

			if (!isDragging && updateVelocity && velocity != Vector2.zero)
			{
				velocity *= Mathf.Pow(decelerationRate, deltaTime);

				if (velocity.sqrMagnitude < 1f)
				{
					velocity = Vector2.zero;
				}

				SetContentAnchoredPosition(content.anchoredPosition + velocity * deltaTime);
			}

			if (isDragging && updateVelocity && deltaTime > 0f)
			{
				velocity = (content.anchoredPosition - m_PrevPosition) / deltaTime;
			}

			m_PrevPosition = content.anchoredPosition;
		}

		protected virtual void SetContentAnchoredPosition(Vector2 position)
		{
			if (!horizontal)
			{
				position.x = content.anchoredPosition.x;
			}

			if (!vertical)
			{
				position.y = content.anchoredPosition.y;
			}

			if (position != content.anchoredPosition)
			{
				content.anchoredPosition = position;
				onValueChanged.Invoke(position);
			}
		}

		/// <summary>
		/// Moves the content so that its edge on the given side lines up with the view's edge on
		/// that side.
		/// </summary>
		public void Align(DALVEROScrollRectNew.Alignment alignment)
		{
			if (content == null)
			{
				return;
			}

			RectTransform viewRect = transform as RectTransform;
			Bounds contentBounds = RectTransformUtility.CalculateRelativeRectTransformBounds(viewRect, content);
			Rect view = viewRect.rect;
			Vector2 offset = Vector2.zero;

			switch (alignment)
			{
				case DALVEROScrollRectNew.Alignment.Top:
					offset.y = view.yMax - contentBounds.max.y;
					break;
				case DALVEROScrollRectNew.Alignment.Bottom:
					offset.y = view.yMin - contentBounds.min.y;
					break;
				case DALVEROScrollRectNew.Alignment.Left:
					offset.x = view.xMin - contentBounds.min.x;
					break;
				case DALVEROScrollRectNew.Alignment.Right:
					offset.x = view.xMax - contentBounds.max.x;
					break;
			}

			velocity = Vector2.zero;
			SetContentAnchoredPosition(content.anchoredPosition + offset);
			m_PrevPosition = content.anchoredPosition;
		}
	}
}
