/*
 * A draggable element inside a scroll view. A drag the element does not take (dragging disabled)
 * is handed to the nearest DALVEROScrollRect above it, so the view still scrolls when the drag
 * starts on the element.
 */
using UnityEngine.EventSystems;

namespace Core
{
	public class DALVERONestedInputHandler : DALVERODrag
	{
		protected DALVEROScrollRect parentScrollRect;

		protected override void Awake()
		{
			base.Awake();

			if (transform.parent != null)
			{
				parentScrollRect = transform.parent.GetComponentInParent<DALVEROScrollRect>();
			}
		}

		protected override void BeginDragIgnored(PointerEventData eventData)
		{
			if (parentScrollRect != null)
			{
				parentScrollRect.OnBeginDrag(eventData);
			}
		}

		protected override void DragIgnored(PointerEventData eventData)
		{
			if (parentScrollRect != null)
			{
				parentScrollRect.OnDrag(eventData);
			}
		}

		protected override void EndDragIgnored(PointerEventData eventData)
		{
			if (parentScrollRect != null)
			{
				parentScrollRect.OnEndDrag(eventData);
			}
		}
	}
}
