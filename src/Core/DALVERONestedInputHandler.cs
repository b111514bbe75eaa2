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

		/// <summary>
		/// The scroll view is looked up when the drag begins, not in Awake: an element is made
		/// first and put into its view's content after, so at Awake it has no view above it yet.
		/// </summary>
		protected override void BeginDragIgnored(PointerEventData eventData)
		{
			parentScrollRect = transform.parent == null ? null : transform.parent.GetComponentInParent<DALVEROScrollRect>();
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
