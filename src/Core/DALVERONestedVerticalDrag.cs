/*
 * A draggable element in a sideways scrolling row: it takes a drag that starts mostly upward or
 * downward, while a sideways drag is handed to the row's DALVEROScrollRect.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Core
{
	public class DALVERONestedVerticalDrag : DALVERONestedInputHandler
	{
		protected override bool AcceptsDrag(PointerEventData eventData)
		{
			Vector2 delta = eventData.delta;
			return base.AcceptsDrag(eventData) && Mathf.Abs(delta.y) > Mathf.Abs(delta.x);
		}
	}
}
