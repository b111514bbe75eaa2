/*
 * Lets the player drag the quick-view Content sideways and fling it off screen. While dragging,
 * Content follows the pointer horizontally, and LateUpdate records how far it moved in each frame
 * as velocity. On release, a slow drag tweens back to the resting spot. A fast drag or a very
 * short flick starts auto-swiping instead, and LateUpdate moves Content by velocity every frame
 * until it passes one view width. SwipedOffScreen then moves Content to the opposite side, tweens
 * it back to centre with iTween, and reports the direction. Init must run before any input or
 * LateUpdate, because it sets content and viewRect.
 */
using UnityEngine;
using System.Collections;
using Core;
using UnityEngine.EventSystems;

namespace Poker.Client.UI {
    public class QuickViewPopupSwipeHandler : DALVERONestedInputHandler {

        public enum SWIPE_DIRECTION {
            LEFT = 0,
            RIGHT
        };

		/// <summary>
		/// Drag places Content at contentStartPosition plus the pointer's offset from this start
		/// point, rather than adding up per-event deltas.
		/// </summary>
		Vector2 pointerStartLocalCursor = Vector2.zero;
		Vector2 contentStartPosition = Vector2.zero;

		protected RectTransform content;
		RectTransform viewRect;
		Vector2 origPosition;

		Vector2 prevPosition = Vector2.zero;
		/// <summary>
		/// Movement since the last LateUpdate in local units; during auto-swipe it is added to
		/// Content once per frame.
		/// </summary>
		Vector2 velocity = Vector2.zero;

		[SerializeField]
		float swipeVelocityThreshold = 10f;

		[SerializeField]
		float failedSwipedRecenterDuration = 0.1f;

		[SerializeField]
		float tweenFromOffScreenDuration = 0.2f;

		/// <summary>
		/// The lowest auto-swipe speed per frame. Example: a release velocity.x of -40 is raised to
		/// -200.
		/// </summary>
		[SerializeField]
        float minimumAutoSwipeVelocity = 200f;

		bool canSwipe = true;

		/// <summary>
		/// One parameter table is reused: "time" and "from" are rewritten before each ValueTo, "to"
		/// stays origPosition, and the callbacks are named methods on this GameObject.
		/// </summary>
		Hashtable offscreenToCenterTweenParams;
		bool autoSwiping = false;

		/// <summary>
		/// Counts Drag calls since BeginDrag; fewer than lowDragEventCountThreshold (3) is treated
		/// as a flick.
		/// </summary>
		int numDragEventsReceieved = 0;
		int lowDragEventCountThreshold = 3;

        System.Action<SWIPE_DIRECTION> swipedOffScreenCallback;

		public void Init(System.Action<SWIPE_DIRECTION> swipedOffScreenCallback) {
            this.swipedOffScreenCallback = swipedOffScreenCallback;

			content = (RectTransform)base.transform.FindChild("Content");
			viewRect = (RectTransform)base.transform;
			origPosition = content.anchoredPosition;

			offscreenToCenterTweenParams = new Hashtable();
			offscreenToCenterTweenParams.Add("time", 0f);
			offscreenToCenterTweenParams.Add("from", content.anchoredPosition);
			offscreenToCenterTweenParams.Add("to", origPosition);
			offscreenToCenterTweenParams.Add("onupdate", "OnTweenToCenter");
			offscreenToCenterTweenParams.Add("oncomplete", "OnTweenedBackToCenter");
			offscreenToCenterTweenParams.Add("easetype", iTween.EaseType.easeOutSine);
		}

		public void Dispose() {
		}

		protected override void BeginDrag(PointerEventData eventData) {   
			// All three drag handlers share this guard, so no new drag starts while auto-swiping
			// or while CanSwipe is false.
			if(!IsActive() || !canSwipe || autoSwiping || eventData.button != PointerEventData.InputButton.Left) {
				return;
			}

			numDragEventsReceieved = 0;

			StopMovement();
		    pointerStartLocalCursor = Vector2.zero;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				viewRect, eventData.position, 
				eventData.pressEventCamera, out pointerStartLocalCursor
			);

			contentStartPosition = content.anchoredPosition;
			prevPosition = contentStartPosition;
		}

		protected override void Drag(PointerEventData eventData) {
			if(!IsActive() || !canSwipe || autoSwiping || eventData.button != PointerEventData.InputButton.Left) {
				return;
			}

			numDragEventsReceieved++;

			Vector2 localCursor;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
					viewRect, eventData.position, 
					eventData.pressEventCamera, out localCursor
			)) {  
					return;
			}

			Vector2 pointerDelta = localCursor - pointerStartLocalCursor;
		    Vector2 position = contentStartPosition + pointerDelta;
			SetContentAnchoredPosition(position);

			// Because LateUpdate resets prevPosition every frame, this is only the distance moved
			// during the current frame.
			velocity = (content.anchoredPosition - prevPosition);
		}

		protected override void EndDrag(PointerEventData eventData) {
			if(!IsActive() || !canSwipe || autoSwiping || eventData.button != PointerEventData.InputButton.Left) {
				return;
			}

			// A short flick with movement on the last event auto-swipes at the minimum speed in
			// the pointer's direction. Example: 2 drag events with delta.x 5 gives velocity.x 200.
			if(numDragEventsReceieved < lowDragEventCountThreshold && eventData.delta.sqrMagnitude != 0) {
				autoSwiping = true;
				velocity.x = minimumAutoSwipeVelocity * System.Math.Sign(eventData.delta.x);
				return;
			}

			if(content.anchoredPosition == origPosition) {
				return;
			}

			float absX = System.Math.Abs(velocity.x);
			// Example: velocity.x 6 is below 10 and recentres over 0.1 s, while -25 auto-swipes
			// and is raised to -200.
			if(absX < swipeVelocityThreshold) {
				offscreenToCenterTweenParams["time"] = failedSwipedRecenterDuration;
				offscreenToCenterTweenParams["from"] = content.anchoredPosition;
				iTween.ValueTo(gameObject, offscreenToCenterTweenParams);
			} else {
				autoSwiping = true;
				if(absX < minimumAutoSwipeVelocity) {
					velocity.x = minimumAutoSwipeVelocity * System.Math.Sign(velocity.x);
				}
			}
		}

		void LateUpdate() {
			if(autoSwiping) {
				SetContentAnchoredPosition(content.anchoredPosition + velocity);

				// Example: with width 600 and velocity 200 from x 0, x reaches 800 on the fourth
				// frame, which is past 600, so the swipe reports RIGHT.
				if(content.anchoredPosition.x < -viewRect.rect.width) {
					SwipedOffScreen(SWIPE_DIRECTION.LEFT);
				} else if(content.anchoredPosition.x > viewRect.rect.width) {
					SwipedOffScreen(SWIPE_DIRECTION.RIGHT);
				}
			} else {
				velocity = content.anchoredPosition - prevPosition;
			}

			prevPosition = content.anchoredPosition;
		}

		void SwipedOffScreen(SWIPE_DIRECTION swipeDirection) {
			Vector2 offscreenPosition = new Vector2();
			// Content leaving on the left comes back in from the right, and the reverse; the
			// callback fires right after the return tween starts.
			if(swipeDirection == SWIPE_DIRECTION.LEFT) {
				offscreenPosition.x = viewRect.rect.width;
			} else {
				offscreenPosition.x = -viewRect.rect.width;
			}

			SetContentAnchoredPosition(offscreenPosition);
			velocity = Vector2.zero;

			offscreenToCenterTweenParams["time"] = tweenFromOffScreenDuration;
			offscreenToCenterTweenParams["from"] = content.anchoredPosition;
			iTween.ValueTo(gameObject, offscreenToCenterTweenParams);

            if (swipedOffScreenCallback != null) {
                swipedOffScreenCallback(swipeDirection);
            }
		}
		void OnTweenToCenter(Vector2 position) {
			SetContentAnchoredPosition(position);
		}

		/// <summary>
		/// autoSwiping is cleared only here, so drags stay blocked until the tween back to centre
		/// finishes.
		/// </summary>
		void OnTweenedBackToCenter() {
			StopMovement();
			autoSwiping = false;
		}

		void SetContentAnchoredPosition(Vector2 position) {
			// Keeps the current y, so every movement in this class is horizontal only.
			position.y = content.anchoredPosition.y;
			content.anchoredPosition = position;
		}

		public void StopMovement() {
			velocity = Vector2.zero;
			prevPosition = content.anchoredPosition;
		}

		/// <summary>
		/// Setting this to false blocks new drag handling but does not stop an auto-swipe already
		/// running.
		/// </summary>
		public bool CanSwipe {
			get { return canSwipe; }
			set { canSwipe = value; }
		}
    }
}
