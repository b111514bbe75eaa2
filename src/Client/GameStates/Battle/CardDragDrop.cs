/*
 * Turns touch input from a sibling TouchTracker into picking up, dragging and dropping the card
 * shown by a sibling CardView. A hold or the first drag selects the card if no other card is
 * selected. Drags then move a destination point, and LateUpdate eases the card toward it, rescales
 * it by height and checks its overlap with the target bounds. On release the card either tweens
 * onto the target transform and shrinks to its scale, or tweens back to the position and scale
 * saved when dragging was enabled.
 */
using Poker.Client.Audio;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
	public class CardDragDrop : MonoBehaviour
	{
		#region Enabling

		/// <summary>
		/// Global switch that every enable getter combines with AND; turning it off blocks all
		/// cards without changing their own flags.
		/// </summary>
		public static bool Enabled = true;

		public bool TouchEnabled
		{
			get
			{
				return Enabled && touchEnabled;
			}
			set
			{
				touchEnabled = value;
			}
		}
		/// <summary>
		/// Enabling saves the current position and scale as the place the card returns to when
		/// dropped off target, so enable it only once the card rests where it should return.
		/// </summary>
		public bool DragEnabled
		{
			get
			{
				return Enabled && dragEnabled;
			}
			set
			{
				if (value)
				{
					initialPosition = cachedTransform.position;
					initialScale = cachedTransform.localScale;
				}

				dragEnabled = value;
			}
		}
		public bool AllEnabled
		{
			get
			{
				return DragEnabled && TouchEnabled;
			}
			set
			{
				DragEnabled = TouchEnabled = value;
			}
		}

		#endregion

		#region Public Interface

		public delegate void DragDropDelegate(CardView card);
		public event DragDropDelegate EnteredTargetEvent;
		public event DragDropDelegate ExitedTargetEvent;
		public event DragDropDelegate MovedEvent;
		public event DragDropDelegate SelectedEvent;
		public event DragDropDelegate ClickedEvent;
		public event DragDropDelegate PickedUpEvent;

		public delegate void DragDropReleasedDelegate(CardView card, bool selected);
		public event DragDropReleasedDelegate ReleasedEvent;

		public delegate void ReturnedToOriginalPositionCallback(CardView card);
		public event ReturnedToOriginalPositionCallback ReturnedToOriginalPosition;

		/// <summary>
		/// Clears the shared selection lock so a new card can be picked up.
		/// </summary>
		public static void ResetStatic()
		{
			selectedCard = null;
		}

		/// <summary>
		/// Only the collider's bounds are copied, at the moment of assignment, so set this once the
		/// target is in place.
		/// </summary>
		public BoxCollider2D Target
		{
			set
			{
				targetBounds = value.bounds;
			}
		}

		public Transform TargetTransform
		{
			get
			{
				return targetTransform;
			}

			set
			{
				targetTransform = value;
			}
		}

		public bool OverTarget
		{
			get
			{
				return overTarget;
			}
		}

		#endregion

		#region Private Variables

		/// <summary>
		/// Shared by all cards: the one card currently lifted, or null, so only one card can be
		/// dragged at a time.
		/// </summary>
		private static CardDragDrop selectedCard;		
		private CardView myCardView;
		private Vector3 initialPosition;
		private Vector3 initialScale;
		private Core.TouchTracker touchTracker;
		private Bounds targetBounds;
		private Transform targetTransform;
		private Vector3 lastWorldTouchPosition;
		/// <summary>
		/// World point the card eases toward; touch deltas move it rather than setting it to the
		/// touch point, so the card keeps its offset from the finger.
		/// </summary>
		private Vector3 destinationPosition = Vector3.zero;
		private bool overTarget;
		private bool touchEnabled;
		private bool dragEnabled;

		// Game Settings Data
		private Vector3 selectedUpscale;
		private float selectedUpscaleTime;
		private float dragToTargetScale;
		private float dropOnTargetTime;
		private float dropOnTargetDelay;
		private float returnToSelectionTime;
		private float dragCardSmoothTime;

		private Transform cachedTransform;

		#endregion

		#region MonoBehavior

		private void Awake()
		{
			cachedTransform = this.transform;

			myCardView = this.GetComponent<CardView>();
			touchTracker = this.GetComponent<Core.TouchTracker>();

			touchTracker.HeldEvent += OnHeld;
			touchTracker.DraggedEvent += OnDragged;
			touchTracker.ClickedEvent += OnClicked;
			touchTracker.ReleasedEvent += OnDragReleased;

			// Initialize game settings data
			float selectedUpscaleScale = GameSettings.GetFloat("Poker", "selected_card_upscale", 0.5f);
			selectedUpscale = new Vector3(selectedUpscaleScale, selectedUpscaleScale, selectedUpscaleScale);
			selectedUpscaleTime = GameSettings.GetFloat("Poker", "selected_card_upscale_time", 0.25f);
			dragToTargetScale = GameSettings.GetFloat("Poker", "selected_card_drag_to_target_scale", 1.2f);
			dropOnTargetTime = GameSettings.GetFloat("Poker", "drop_on_target_time", 0.2f);
			dropOnTargetDelay = GameSettings.GetFloat("Poker", "drop_on_target_delay", 0.1f);
			returnToSelectionTime = 0.2f;
			dragCardSmoothTime = GameSettings.GetFloat("Poker", "drag_card_smooth_time", 0.04f);
		}

		#endregion

		#region On Click Events

		private void OnHeld(Core.TouchTracker touchTracker, Vector2 screenTouchPosition)
		{
			if (!AllEnabled)
				return;

			this.Select(screenTouchPosition);
		}

		/// <summary>
		/// The selected card keeps following even if it was disabled mid-drag; other cards need
		/// AllEnabled to start.
		/// </summary>
		private void OnDragged(Core.TouchTracker touchTracker, Vector2 delta, Vector2 screenTouchPosition)
		{
			if (selectedCard != this && !AllEnabled)
				return;

			this.Select(screenTouchPosition);

			Vector3 worldPos = this.GetWorldPosition(screenTouchPosition);
			// Example: the touch moves from world (1, 1) to (3, 2), so the destination moves by
			// (2, 1).
			destinationPosition += worldPos - lastWorldTouchPosition;
			lastWorldTouchPosition = worldPos;
		}

		/// <summary>
		/// Lifts the card only once: upscales it, takes the lock, and records the current card and
		/// touch positions so later drag deltas are measured from here.
		/// </summary>
		private void Select(Vector2 screenTouchPosition)
		{
			if (!AllEnabled || selectedCard != null)
				return;

			myCardView.SetDepth(10000);
			myCardView.ScaleTo(selectedUpscale, iTween.EaseType.easeOutBack, null, selectedUpscaleTime);
			selectedCard = this;
			myCardView.UpdateRotationBasedOnVelocity = true;
			destinationPosition = myCardView.MyTransform.position;
			lastWorldTouchPosition = GetWorldPosition(screenTouchPosition);


			if(PickedUpEvent != null)PickedUpEvent(myCardView);
		}

		private void OnClicked(Core.TouchTracker touchTracker, Vector2 screenTouchPosition)
		{
			if (!TouchEnabled)
				return;

			if(ClickedEvent != null)ClickedEvent(myCardView);
		}

		private void OnDragReleased(Core.TouchTracker touchTracker, Vector2 screenTouchPosition)
		{
			if (selectedCard != this)
				return;

			// The lock is released before tweening, so another card can be picked up while this
			// one is still moving.
			selectedCard = null;

			if (overTarget)
			{
				myCardView.TweenTo(
					targetTransform.position, iTween.EaseType.easeOutSine, 
					targetTransform.localScale * dragToTargetScale, iTween.EaseType.linear, 
					cachedTransform.rotation.eulerAngles, iTween.EaseType.linear,
					OnReachedTargetTransform,
					20,
                    0,
                    true,
                    true
				);
			}
			else
			{
				myCardView.TweenTo(
					initialPosition, iTween.EaseType.linear, 
					initialScale, iTween.EaseType.easeInSine, 
					cachedTransform.rotation.eulerAngles, iTween.EaseType.linear,
					OnReturnedToPosition,
					returnToSelectionTime,
					0,
                    false,
                    true
				);
			}

			// Listeners get overTarget as the selected flag, before either tween finishes.
			if(ReleasedEvent != null)ReleasedEvent(myCardView, overTarget);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Detaches listeners and disables touch and drag for this card; the static lock and the
		/// saved return position stay as they are.
		/// </summary>
		public void Reset()
		{
			this.EnteredTargetEvent = null;
			this.ExitedTargetEvent = null;
			this.MovedEvent = null;
			this.ReleasedEvent = null;
			this.SelectedEvent = null;
			this.ClickedEvent = null;
			this.ReturnedToOriginalPosition = null;

			this.overTarget = false;
			this.touchEnabled = false;
			this.dragEnabled = false;
		}

		#endregion

		#region World Position

		/// <summary>
		/// Converts a screen point to the world plane z = 0, using the negated z of the camera that
		/// renders this layer as depth; with the camera at z = -10 the depth is 10.
		/// </summary>
		private Vector3 GetWorldPosition(Vector2 screenPosition)
		{
			Camera camera = NGUITools.FindCameraForLayer(gameObject.layer);
			Vector3 posWithDepth = new Vector3(
				screenPosition.x, screenPosition.y, 
				camera.transform.position.z * -1
			);

			Vector3 worldPos = camera.ScreenToWorldPoint(posWithDepth);
			worldPos.z = 0;
			return worldPos;
		}

		#endregion

		#region Movement

		private void LateUpdate()
		{
			if (selectedCard == this)
			{
				// Scale follows height: with target y 10, start y 0 and card y 5, t is 0.5 and the
				// scale is halfway between the enlarged target scale and selectedUpscale; at or
				// past the target height t is 0.
				float yOffset = targetTransform.position.y - cachedTransform.position.y;
				float fullOffset = targetTransform.position.y - initialPosition.y;
				float t = Mathf.Clamp01(yOffset / fullOffset);
				cachedTransform.localScale = Vector3.Lerp(
					targetTransform.localScale * dragToTargetScale, selectedUpscale, t
				);

				Vector3 velocity = Vector3.zero;
				myCardView.MyTransform.position = Vector3.SmoothDamp(
					myCardView.MyTransform.position, 
					destinationPosition,
					ref velocity, 
					dragCardSmoothTime
				);

				// Enter and exit events fire only when the overlap state changes, not every frame.
				bool intersect = myCardView.WorldBounds.Intersects(targetBounds);
				if (!overTarget && intersect)
					OnEnteredTarget();
				else if (overTarget && !intersect)
					OnExitedTarget();

				if(MovedEvent != null)MovedEvent(myCardView);
			}
		}

		private void OnEnteredTarget()
		{
			overTarget = true;
			if(EnteredTargetEvent != null)EnteredTargetEvent(myCardView);
		}

		private void OnExitedTarget()
		{
			overTarget = false;
			if(ExitedTargetEvent != null)ExitedTargetEvent(myCardView);
		}

		/// <summary>
		/// Second drop stage: after the delay the card shrinks from the enlarged scale to the
		/// target's own scale, then OnSelectedComplete plays the drop sound and raises
		/// SelectedEvent.
		/// </summary>
		private void OnReachedTargetTransform(CardView cardView)
		{
			myCardView.SetDepth(10000);
			myCardView.ScaleTo(
				targetTransform.localScale, iTween.EaseType.easeInQuint, 
				OnSelectedComplete,
				dropOnTargetTime,
				dropOnTargetDelay
			);

  			myCardView.ShowShadow();
  		}

		/// <summary>
		/// End of the off-target return: restores the card's normal depth before listeners are
		/// told.
		/// </summary>
		private void OnReturnedToPosition(CardView cardView)
		{
			myCardView.ReturnToDefaultDepth();

			if(ReturnedToOriginalPosition != null)ReturnedToOriginalPosition(myCardView);

			AudioManager.PlayAudio("ID_CARDDROP_08", 0f);
		}

		private void OnSelectedComplete(CardView cardView)
		{
			AudioManager.PlayAudio("ID_CARDDROP_08", 0f);

			if(SelectedEvent != null)SelectedEvent(myCardView);
		}

		#endregion
	}
}
