/*
 * Pointer handling for a draggable UI element. A drag starts only when the element accepts it
 * (dragging enabled); it then runs BeginDrag, Drag and EndDrag, and Drag and EndDrag are also
 * announced through DragEvent and EndDragEvent for whoever carries the dragged copy. A drag the
 * element does not take goes to BeginDragIgnored, and a press released without any drag is a
 * touch (TouchOccured) when touches are enabled.
 */
using System;
using UnityEngine.EventSystems;

namespace Core
{
	public class DALVERODrag : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public event Action<PointerEventData> DragEvent;
		public event Action<PointerEventData> EndDragEvent;

		protected bool dragEnabled = true;
		protected bool touchEnabled = true;

		/// <summary>
		/// True while a drag this element took is running.
		/// </summary>
		protected bool isDragging;

		private bool dragStarted;

		public bool DragEnabled
		{
			get
			{
				return dragEnabled;
			}
			set
			{
				dragEnabled = value;
			}
		}

		public bool TouchEnabled
		{
			get
			{
				return touchEnabled;
			}
			set
			{
				touchEnabled = value;
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			dragStarted = false;
			PointerDown(eventData);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			PointerUp(eventData);

			if (!dragStarted && touchEnabled && IsActive())
			{
				TouchOccured();
			}
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			dragStarted = true;

			if (AcceptsDrag(eventData))
			{
				isDragging = true;
				BeginDrag(eventData);
			}
			else
			{
				BeginDragIgnored(eventData);
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (isDragging)
			{
				Drag(eventData);
			}
			else
			{
				DragIgnored(eventData);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (isDragging)
			{
				isDragging = false;
				EndDrag(eventData);
			}
			else
			{
				EndDragIgnored(eventData);
			}
		}

		protected virtual bool AcceptsDrag(PointerEventData eventData)
		{
			return dragEnabled && IsActive();
		}

		protected virtual void PointerDown(PointerEventData eventData)
		{
		}

		protected virtual void PointerUp(PointerEventData eventData)
		{
		}

		protected virtual void TouchOccured()
		{
		}

		protected virtual void BeginDrag(PointerEventData eventData)
		{
		}

		protected virtual void Drag(PointerEventData eventData)
		{
			if (DragEvent != null)
			{
				DragEvent(eventData);
			}
		}

		protected virtual void EndDrag(PointerEventData eventData)
		{
			if (EndDragEvent != null)
			{
				EndDragEvent(eventData);
			}
		}

		protected virtual void BeginDragIgnored(PointerEventData eventData)
		{
		}

		protected virtual void DragIgnored(PointerEventData eventData)
		{
		}

		protected virtual void EndDragIgnored(PointerEventData eventData)
		{
		}
	}
}
