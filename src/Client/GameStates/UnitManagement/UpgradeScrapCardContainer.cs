/*
 * Implements one sacrifice slot on the upgrade screen. It never stores a unit itself; it reads one
 * from the company edit data at its index, and drives an Animator whose states are played by the
 * names in AnimationStates. Initialize must follow Awake and supplies the edit data, drag manager
 * and index. Cards arrive through HandleDrop, leave through BeginDrag, and the drag manager's
 * OnOver and OnOut calls pick the hover animation. RetireCard and FlyStarToUnit animate the card
 * being consumed and its XP icon flying to the unit, each running its callback once when done, and
 * ResetToEmpty restores the slot for reuse.
 */
using System.Collections;
using Core;
using Poker.Client.Audio;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Poker.Client.GameStates.UnitManagement {
	public class UpgradeScrapCardContainer : DALVERONestedInputHandler, IUICardDropHandler {
		/// <summary>
		/// Member names must match the Animator state names exactly, since PlayAnimation hashes
		/// each value's ToString().
		/// </summary>
		public enum AnimationStates {
			IdleEmpty = 0,
			AddCard,
			RetireCard,
			RetireCardIdle,
			DragOver,
			DragOut,
			DragOverIdle,
			DragOverFull,
			DragOverFullIdle,
			IdleFull
		}

		private UICard card;
		private UICardDragManager dragManager;

		public const string DRAG_SOURCE_IDENTIFIER = "UpgradeScrapCardContainer";

		private PlayerCompanyEditVO playerCompanyEditVO;
		private Animator stateAnimator;
		private RectTransform xpIcon;
		private Vector2 initialXPAnchoredPosition;

		/// <summary>
		/// Position of this slot in the edit data's upgrade units; PlayerUnitVO reads through it.
		/// </summary>
		private int index;

		public System.Action<QuickViewPopup.UnitLocations, PlayerUnitVO> ShowQuickViewEvent;

		private Transform cachedTransform;
		private System.Action starFlownCallback;
		private System.Action cardRetiredCallback;

		/// <summary>
		/// Static, so the hover sound throttle in OnOver applies across every slot at once.
		/// </summary>
		private static float lastOverSoundTime = float.MinValue;

		/// <summary>
		/// Hides the highlight, the retired mark and the XP container, and disables the card,
		/// before any unit is shown.
		/// </summary>
		protected override void Awake () {
			base.Awake();

			this.cachedTransform = this.transform;

			card = GameObjectUtils.FindChildComponent<UICard>( cachedTransform, "Container/CardContainer/UICard" );
			cachedTransform.FindChild( "Container/Highlight" ).gameObject.SetActive( false );
			cachedTransform.FindChild( "Container/Retired" ).gameObject.SetActive( false );
			cachedTransform.FindChild( "Container/XPContainer" ).gameObject.SetActive( false );
			card.EnableAll( false );
		}

		public void Initialize ( PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager dragManager, int index ) {
			this.playerCompanyEditVO = playerCompanyEditVO;
			this.dragManager = dragManager;
			this.index = index;

			stateAnimator = GetComponent<Animator>();

			xpIcon = GameObjectUtils.FindChildComponent<RectTransform>( cachedTransform, "Container/XPContainer/XPTweenContainer" );
			// The XP icon's starting anchored position is saved so ResetXPIcon can put it back
			// after FlyStarToUnit moves it.
			initialXPAnchoredPosition = ( xpIcon.transform as RectTransform ).anchoredPosition;

			// Start in "empty" state
			ResetToEmpty();

			// Needs dragManager set above, since it registers or unregisters this slot as a drop
			// target.
			UpdateEditingState();
		}

		public void ResetToEmpty () {
			ResetXPIcon();
			PlayAnimation( AnimationStates.IdleEmpty );
		}

		/// <summary>
		/// Undoes FlyStarToUnit's move, rotation and hiding.
		/// </summary>
		private void ResetXPIcon () {
			( xpIcon.transform as RectTransform ).anchoredPosition = initialXPAnchoredPosition;
			xpIcon.transform.rotation = Quaternion.identity;
			xpIcon.gameObject.SetActive( true );
		}

		private void OnDrawGizmos () {
			( transform as RectTransform ).DrawCorners( Color.white );
		}

		private void PlayAnimation ( AnimationStates animationState ) {
			// Only IdleEmpty starts at a random point of its loop; every other state starts from
			// the beginning.
			float normalizedTime = ( animationState == AnimationStates.IdleEmpty ) ? UnityEngine.Random.Range( 0.0f, 1.0f ) : 0.0f;
			stateAnimator.Play( Animator.StringToHash( animationState.ToString() ), 0, normalizedTime );
		}

		public void OnAddCardComplete () {
			PlayAnimation( AnimationStates.IdleFull );
		}

		public void RetireCard ( System.Action callback, float delay ) {
			this.cardRetiredCallback = callback;

			// The callback waits for OnRetireComplete; the animation and sound start after delay
			// seconds.
			DelayedCallController.DelayCall( delay, () => {
				PlayAnimation( AnimationStates.RetireCard );
				AudioManager.PlayAudio( "ID_CARDDROP_03" );
			} );
		}

		/// <summary>
		/// The callback is cleared before it runs, so it fires once per RetireCard, and a
		/// RetireCard started from inside it keeps its own callback.
		/// </summary>
		public void OnRetireComplete () {
			PlayAnimation( AnimationStates.RetireCardIdle );

			if ( cardRetiredCallback != null ) {
				System.Action cbCopy = cardRetiredCallback;
				cardRetiredCallback = null;
				cbCopy();
			}
		}

		/// <summary>
		/// Both tweens wait delay seconds; RotateBy with z of -1 turns the icon one full revolution
		/// while MoveTo carries it to the world position in 0.25 seconds.
		/// </summary>
		public void FlyStarToUnit ( Vector3 position, System.Action callback, float delay ) {
			this.starFlownCallback = callback;

			Hashtable hashSmallTween = new Hashtable();
			hashSmallTween.Add( "z", -1 );
			hashSmallTween.Add( "time", 0.25f );
			hashSmallTween.Add( "easeType", iTween.EaseType.easeInSine );
			hashSmallTween.Add( "delay", delay );
			iTween.RotateBy( this.xpIcon.gameObject, hashSmallTween );

			hashSmallTween = new Hashtable();
			hashSmallTween.Add( "position", position );
			hashSmallTween.Add( "time", 0.25f );
			hashSmallTween.Add( "easeType", iTween.EaseType.easeInSine );
			hashSmallTween.Add( "delay", delay );
			hashSmallTween.Add( "oncomplete", "OnStarFlown" );
			// The tweens run on the icon, so this makes iTween send OnStarFlown to the slot's own
			// GameObject instead.
			hashSmallTween.Add( "oncompletetarget", base.gameObject );
			iTween.MoveTo( this.xpIcon.gameObject, hashSmallTween );

			DelayedCallController.DelayCall( delay, () => {
				AudioManager.PlayAudio( "ID_CARD_CONSUME" );
			} );
		}

		/// <summary>
		/// Hides the icon until ResetXPIcon shows it again, then fires the stored callback once,
		/// cleared first as in OnRetireComplete.
		/// </summary>
		private void OnStarFlown () {
			this.xpIcon.gameObject.SetActive( false );

			if ( starFlownCallback != null ) {
				System.Action cbCopy = starFlownCallback;
				starFlownCallback = null;
				cbCopy();
			}
		}

		public void OnOutComplete () {
			PlayAnimation( AnimationStates.IdleEmpty );
		}

		public void UpdateEditingState () {
			// Dragging out is allowed only when the screen allows card dragging and the slot holds
			// a unit; accepting drops depends on the screen flag alone.
			this.dragEnabled = ( UpgradeView.UpgradeCardDraggingEnabled && PlayerUnitVO != null );

			if ( UpgradeView.UpgradeCardDraggingEnabled ) {
				dragManager.RegisterDropHandler( this );
			}
			else {
				dragManager.UnregisterDropHandler( this );
			}
		}

		protected override void BeginDrag ( PointerEventData eventData ) {
			if ( dragManager == null ) {
				return;
			}

			if ( PlayerUnitVO == null ) {
				return;
			}

			dragManager.BeginDrag( eventData, new UICardDragManager.DragParameters( this, PlayerUnitVO, DRAG_SOURCE_IDENTIFIER, OnCardReturnedHome, ( card.transform as RectTransform ) ) );
			// The slot looks empty as soon as the drag starts; OnCardReturnedHome plays AddCard
			// again if the card comes back here.
			PlayAnimation( AnimationStates.IdleEmpty );
		}

		private void OnCardReturnedHome ( UICardDragManager.DropParameters dropParameters ) {
			PlayAnimation( AnimationStates.AddCard );
		}

		/// <summary>
		/// The delegate is declared before it is assigned so it can remove itself from
		/// ReachedDestinationEvent and run once. It reads the unit from the edit data when the card
		/// arrives, so that data must already hold the dropped unit by then.
		/// </summary>
		public void HandleDrop ( UICardDragManager.DropParameters dropParameters, System.Action completeCallback ) {
			UICardDragContainer.EventDelegate dragCardReachedDropSlot = null;

			dragCardReachedDropSlot = delegate( UICardDragContainer cardDragContainer ) {
				dropParameters.CardDragContainer.ReachedDestinationEvent -= dragCardReachedDropSlot;

				card.Init( PlayerUnitVO.PlayerUnitDef );
				PlayAnimation( AnimationStates.AddCard );

				if ( completeCallback != null ) {
					completeCallback();
				}

				this.dragEnabled = true;
			};

			dropParameters.CardDragContainer.ReachedDestinationEvent += dragCardReachedDropSlot;
			dropParameters.CardDragContainer.SnapToTransform( card.transform as RectTransform );
		}

		public void Dispose () {
			if ( card != null ) {
				card.Dispose();
				card = null;
			}

			if ( dragManager != null ) {
				dragManager.UnregisterDropHandler( this );
			}
		}

		#region IUICardDropHandler implementation

		public void OnDrop ( UICardDragManager.DropParameters dropParameters ) {}

		public void OnOver ( UICardDragManager.OverOutParameters overOutParameters ) {
			// A card dragged from another slot over a slot holding a different unit changes
			// nothing; from other sources such a full slot plays DragOverFull, and an empty slot
			// or one holding the dragged unit plays DragOver with a sound.
			if ( PlayerUnitVO != null && PlayerUnitVO != overOutParameters.PlayerUnitVO && overOutParameters.SourceDragger is UpgradeScrapCardContainer ) {
				return;
			}

			if ( PlayerUnitVO != null && PlayerUnitVO != overOutParameters.PlayerUnitVO ) {
				PlayAnimation( AnimationStates.DragOverFull );
			}
			else {
				PlayAnimation( AnimationStates.DragOver );

				// Some limited sound spam prevention.
				if ( ( Time.fixedTime - UpgradeScrapCardContainer.lastOverSoundTime ) > 0.05f ) {
					AudioManager.PlayAudio( "ID_PREGAME_BACK_CLICK" );
					UpgradeScrapCardContainer.lastOverSoundTime = Time.fixedTime;
				}
			}
		}

		public void OnOut ( UICardDragManager.OverOutParameters overOutParameters ) {
			// For a card from another slot, only an empty slot or the one holding that unit plays
			// DragOut, mirroring OnOver ignoring other full slots; other sources go through
			// ForceHandleCardOut.
			if ( overOutParameters.SourceDragger is UpgradeScrapCardContainer ) {
				if ( PlayerUnitVO == null || PlayerUnitVO == overOutParameters.PlayerUnitVO ) {
					PlayAnimation( AnimationStates.DragOut );
				}
			}
			else {
				ForceHandleCardOut();
			}
		}

		/// <summary>
		/// Returns the slot to its resting look: DragOut when empty, IdleFull when holding a unit.
		/// </summary>
		public void ForceHandleCardOut () {
			if ( PlayerUnitVO == null ) {
				PlayAnimation( AnimationStates.DragOut );
			}
			else {
				PlayAnimation( AnimationStates.IdleFull );
			}
		}

		#endregion

		public override void OnPointerDown ( PointerEventData eventData ) {
			base.OnPointerDown( eventData );
		}

		public override void OnPointerUp ( PointerEventData eventData ) {
			base.OnPointerUp( eventData );
		}

		protected override void TouchOccured () {
			if ( ShowQuickViewEvent != null ) {
				// Passes the slot's current unit, the same value the null checks elsewhere in this
				// class test.
				this.ShowQuickViewEvent( QuickViewPopup.UnitLocations.UPGRADE_RETIRE_LIST, this.PlayerUnitVO );
			}
		}

		public PlayerUnitVO PlayerUnitVO {
			// Read fresh from the edit data on each access, so every check in this class sees the
			// current contents of this slot.
			get { return playerCompanyEditVO.GetUpgradeUnit( index ); }
		}

		public UICard Card {
			get { return card; }
		}

		public int Index {
			get { return index; }
		}
	}
}
