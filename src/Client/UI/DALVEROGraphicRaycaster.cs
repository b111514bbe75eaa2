/*
 * A GraphicRaycaster whose sort order priority comes from a public integer, which orders this
 * canvas's raycasts against other raycasters.
 */
namespace Poker.Client.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Canvas))]
    public class DALVEROGraphicRaycaster : GraphicRaycaster
    {
        public int RaycastPriority;

        public override int sortOrderPriority
        {
            get
            {
                return this.RaycastPriority;

            }
        }
    }
}
