/*
 * Scroll view for news cards. It marks cards as seen once they have scrolled into the view. It
 * caches the lower edge of its own world rectangle in Start. During LateUpdate, while the vertical
 * velocity is faster than the threshold in either direction, it checks the cards. Init can turn
 * this counting off.
 */
using Core;
using UnityEngine;

namespace Poker.Client.GameStates.MOTD
{
    public class MOTDScrollRect : DALVEROScrollRect
    {
		#region Constants

		private const float VELOCITY_THRESHOLD = 0.5f; //50%

		#endregion

		#region Variables

		private Rect worldRect;
		private float worldRectBottom;

		private bool shouldCountViews = true;

		#endregion

		#region Public Functions

		public void Init(bool shouldCountViews = true)
		{
			this.shouldCountViews = shouldCountViews;
		}

		protected override void Start()
        {
            base.Start();

            worldRect = RectTransformUtils.GetWorldRect(transform as RectTransform);

			// The lower edge is computed once here: the centre minus half the height, which is the
			// same as yMin.
			worldRectBottom = worldRect.center.y - (worldRect.height * 0.5f);
        }

        protected override void LateUpdate()
        {
            if (updateVelocity)
            {
                // A vertical velocity of -0.3 or 0.4 triggers nothing, while -0.6 or 0.6 checks
                // the cards.
                if (velocity.y < -VELOCITY_THRESHOLD || velocity.y > VELOCITY_THRESHOLD)
                {
                    MarkVisibleMOTDItemsAsSeen();
                }
            }

            base.LateUpdate();
        }

		/// <summary>
		/// Only the lower edge is tested: a card counts as seen when its lower edge is at or above
		/// the view's lower edge. For example, with the view's bottom at 100, a card spanning 80 to
		/// 180 is skipped, and one spanning 120 to 220 is marked.
		/// </summary>
		public void MarkVisibleMOTDItemsAsSeen()
		{
			if (!shouldCountViews)
			{
				return;
			}

			BaseMOTDScrollItem[] scrollItems = transform.GetAllComponentsInChildren<BaseMOTDScrollItem>();
			foreach (BaseMOTDScrollItem scrollItem in scrollItems)
			{
				if (scrollItem.HasBeenSeen)
				{
					continue;
				}

				Rect itemWorldRect = RectTransformUtils.GetWorldRect(scrollItem.transform as RectTransform);
				float itemTop = itemWorldRect.center.y - (itemWorldRect.height * 0.5f);

				if (itemTop < worldRectBottom)
                {
                    continue;
                }

                scrollItem.MarkAsSeen();
			}
		}

        void OnDrawGizmos()
        {
            // Displaying the cached RectTransform.rect rectangle.
            RectTransformUtils.DrawCorners(transform as RectTransform, Color.blue, 5f);
        }

		#endregion
	}
}
