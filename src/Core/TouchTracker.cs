/*
 * Tracks a single touch (the left mouse button in the editor) on this object's collider and turns
 * it into touched, held, dragged, clicked and released events. Update alternates between two
 * states: while idle it waits for a Began phase that raycasts onto the collider, and while
 * touching it watches for Ended, Moved and the hold timer. The static helpers hide the difference
 * between editor mouse input and device touches, and raycast through the camera NGUITools finds
 * for the target's layer.
 */
using UnityEngine;

namespace Core
{
	public class TouchTracker : MonoBehaviour
	{
		private bool touching = false;
		
		// HOLD
		public float HoldTime = 0.100f;
		private float holdStartTime = 0.0f;
		private bool holdEventDispatched = false;
		
		// DRAG
		public float DragThreshold = 0;
		/// <summary>
		/// Stays true from the moment the threshold is crossed until the next Began, so a touch
		/// that drifts back near its start is still a drag and can neither click nor hold.
		/// </summary>
		private bool dragThresholdBroken = false;
		
		private Vector2 initialTouchPosition;
		private Vector2 lastFrameTouchPosition;
		private Vector2 totalTouchDelta;
		private Vector2 touchLocation;
		
		public delegate void TouchDelegate(TouchTracker touchTracker, Vector2 screenTouchPosition);
		public delegate void DraggedDelegate(TouchTracker touchTracker, Vector2 delta, Vector2 screenTouchPosition);
        
        public event TouchDelegate TouchedEvent;
        public event TouchDelegate ReleasedEvent;
        public event TouchDelegate ClickedEvent;
        public event TouchDelegate HeldEvent;
        public event DraggedDelegate DraggedEvent;
		
		public void Reset()
		{
			touching = false;
			holdEventDispatched = false;
			dragThresholdBroken = false;
		}
		
		private void Update()
		{
			if (!touching)
			{
				// BEGIN (NOT TOUCHING IS TRUE, BUT SCREENPOSITION HAS SOMETHING)
				if (HasTouchPhaseOccurred(TouchPhase.Began, out touchLocation) && TouchHitObject(collider, touchLocation))
				{
					initialTouchPosition = touchLocation;
					lastFrameTouchPosition = touchLocation;
					totalTouchDelta = Vector2.zero;
					dragThresholdBroken = false;
					holdEventDispatched = false;
					holdStartTime = Time.fixedTime;
					touching = true;
					
					if (TouchedEvent != null)
						TouchedEvent(this, touchLocation);
				}
			}
			else
			{
				// END (TOUCHING IS TRUE, BUT SCREENPOSITION UNTOUCHED)
				if (HasTouchPhaseOccurred(TouchPhase.Ended, out touchLocation))
				{
					touching = false;
					initialTouchPosition = touchLocation;
					totalTouchDelta = Vector2.zero;
					// A click needs no drag and a release point that still hits the collider, so
					// sliding off before lifting cancels the click while ReleasedEvent still
					// fires.
					if (!dragThresholdBroken && TouchHitObject(collider, touchLocation) && ClickedEvent != null)
						ClickedEvent(this, touchLocation);
					
					if (ReleasedEvent != null)
						ReleasedEvent(this, touchLocation);
				}
				else
				{
					if (HasTouchPhaseOccurred(TouchPhase.Moved, out touchLocation))
					{
						// The total delta is measured from the Began point, and squared lengths
						// avoid a square root. For example, with DragThreshold 10, a delta of
						// (6,8) has sqrMagnitude 100, which is not above 100, while (6,9) gives
						// 117 and breaks the threshold.
						totalTouchDelta = touchLocation - initialTouchPosition;
						// Check for drag.
						if (!dragThresholdBroken && totalTouchDelta.sqrMagnitude > (DragThreshold * DragThreshold))
							dragThresholdBroken = true;
					
						// If dragging is currently happening, send messages of movement.
						if (dragThresholdBroken && DraggedEvent != null)
							DraggedEvent(this, touchLocation - lastFrameTouchPosition, touchLocation);
						
						// Updated after the event, so DraggedEvent reports the movement since the
						// previous Moved frame; summing those deltas gives the whole drag.
						lastFrameTouchPosition = touchLocation;
					}
					
					// If touch was not a drag, and we havent dispatch our event yet, see if our timer is complete.
					if (touching && !dragThresholdBroken && !holdEventDispatched)
					{
						// HeldEvent fires at most once per touch. It takes its position from
						// GetTouchLocation because the out parameters above reset touchLocation to
						// zero on frames without a matching phase.
						if (Time.fixedTime - holdStartTime > HoldTime)
						{
							holdEventDispatched = true;
							if (HeldEvent != null)
								HeldEvent(this, GetTouchLocation());
						}
					}
				}
			}
		}
		
		/// <summary>
		/// In the editor, Began and Ended map to the left button going down and up, and Moved maps
		/// to any nonzero mouse axis; other phases always return false there. On a device, the
		/// first touch in Input.touches with that phase wins, whichever finger it is.
		/// </summary>
		public static bool HasTouchPhaseOccurred(TouchPhase phase, out Vector2 screenPosition)
		{
			if (Application.isEditor)
			{
				if (phase == TouchPhase.Began && Input.GetMouseButtonDown(0) ||
				    phase == TouchPhase.Ended && Input.GetMouseButtonUp(0))
				{
					screenPosition = Input.mousePosition;
					return true;
				}
				if (phase == TouchPhase.Moved)
				{
					if (Mathf.Abs(Input.GetAxis("Mouse X")) > 0 || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0)
					{
						screenPosition = Input.mousePosition;
						return true;
					}
				}
			}
			else
			{
				foreach (Touch touch in Input.touches)
				{
					if (touch.phase == phase)
					{
						screenPosition = touch.position;
						return true;
					}
				}
			}
			screenPosition = new Vector2();
			return false;
		}
		
		public static Vector2 GetTouchLocation()
		{
			if (Application.isEditor)
				return Input.mousePosition;
			else
			{
				if (Input.touches.Length > 0)
					return Input.touches[0].position;
				else
					return Vector2.zero;
			}
		}
		
		// Version of the above method that will just tell you if a touch has happened but
		// doesnt pass back a position.
		public static bool HasTouchOccurredThisFrame()
		{
			// On a device this is true on any frame with a finger down, in any phase, while in the
			// editor only the frame the button goes down counts.
			if (UnityEngine.Application.isEditor)
				return UnityEngine.Input.GetMouseButtonDown(0);
			else
				return Input.touches.Length > 0;
		}
		
		public static bool HasTouchPhaseOccurred(TouchPhase phase)
		{
			Vector2 screenPosition;
			return HasTouchPhaseOccurred(phase, out screenPosition);
		}
		
		public static bool HasTouchPhaseOccurredForLayer(TouchPhase phase, int layer)
		{
			Vector2 screenPosition;
			if (HasTouchPhaseOccurred(phase, out screenPosition))
			{
				Ray r = NGUITools.FindCameraForLayer(layer).ScreenPointToRay(screenPosition);
				RaycastHit hit;
				if (Physics.Raycast(r.origin, r.direction, out hit, Mathf.Infinity, 1 << layer))
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// True only if the nearest hit on the target's layer is the target itself; another
		/// collider on that layer in front of it makes this false.
		/// </summary>
		public static bool TouchHitObject(Collider target, Vector3 touchPos)
		{
			Ray r = NGUITools.FindCameraForLayer(target.gameObject.layer).ScreenPointToRay(touchPos);
			
			RaycastHit hit;
			if (Physics.Raycast(r.origin, r.direction, out hit, Mathf.Infinity, 1 << target.gameObject.layer) && hit.collider == target)
				return true;
			
			return false;
		}
		
		public static bool TouchHitObject(Collider target, Ray inputRay)
		{
			RaycastHit hit;
			if (Physics.Raycast(inputRay.origin, inputRay.direction, out hit, Mathf.Infinity, 1 << target.gameObject.layer) && hit.collider == target)
				return true;

			return false;
		}
    }
}
