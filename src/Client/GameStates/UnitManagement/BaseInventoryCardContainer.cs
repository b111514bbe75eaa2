/*
 * Base behaviour for one reusable card slot in a scrolling inventory strip. Initialize binds a
 * unit and the shared drag manager, finds the child parts by fixed paths the first time, and
 * refreshes the labels through the subclass's UpdateStats. ShowGrow and ShowShrink play Animator
 * states and hand control back through one-shot callbacks that fire on animation events.
 * SlideCardTo moves the slot with iTween and also fires a one-shot callback. A slot that has been
 * slid is put back at its pre-slide world position the next time it is initialised, so the layout
 * can place it again. Pointer and drag-over events toggle a highlight, and a held touch reports
 * the unit to the drag manager.
 */
using Core;
using UnityEngine;
using UnityEngine.EventSystems;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Shared.UnitInfo;
using System;
using TMPro;
using System.Collections;

namespace Poker.Client.GameStates.UnitManagement
{
	public abstract class BaseInventoryCardContainer : DALVERONestedVerticalDrag, IUICardDropHandler, IFRGOptimizedScrollRectItem
	{
		/// <summary>
		/// Unit shown in this slot. It is replaced on every Initialize, because the same slot can
		/// be initialised again for another unit.
		/// </summary>
		protected PlayerUnitVO playerUnitVO;
		protected PlayerCompanyEditVO playerCompanyEditVO;
		protected UICard card;
		protected UICardDragManager dragManager;

		protected GameObject highlightGO;
		protected Animator contentAnimator;
		/// <summary>
		/// The grow and shrink callbacks each hold one pending action. A second ShowGrow or
		/// ShowShrink before the animation event replaces the earlier action, and that earlier
		/// action never runs.
		/// </summary>
		protected Action growCompleteCallback;
		protected Action shrinkCompleteCallback;
		private Action slideCompleteCallback;
		/// <summary>
		/// World position captured just before the last slide. Initialize writes it back so a slid
		/// slot returns to its old place.
		/// </summary>
		private Vector3 prevWorldPosition;
		/// <summary>
		/// Starts true, so the first Initialize sets the position to prevWorldPosition, which is
		/// still the default zero vector at that point.
		/// </summary>
		private bool previouslySlid = true;

		private GameObject shadowGO;

		private PromotionHighlightHandler highlightHandler;

		protected TextMeshProUGUI sortedStat;
		protected TextMeshProUGUI pinnedStat;

		/// <summary>
		/// Set in Initialize. Dispose also reads it, so Dispose expects Initialize to have run
		/// first.
		/// </summary>
		private Transform cachedTransform;

		public PlayerUnitVO PlayerUnitVO
		{
			get
			{
				return playerUnitVO;
			}
		}

		public UICard Card
		{
			get
			{
				return card;
			}
		}

		/// <summary>
		/// Can run many times on one slot. Child lookups and the animation-event subscription
		/// happen only while card is null, that is on first use or after Dispose has cleared it.
		/// </summary>
		public virtual void Initialize( PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO playerUnitVO, UICardDragManager dragManager, bool delayCardSpriteLoad )
		{
			this.playerCompanyEditVO = playerCompanyEditVO;
			this.playerUnitVO = playerUnitVO;
			this.dragManager = dragManager;

			cachedTransform = transform;

			sortedStat = GameObjectUtils.FindChildComponent< TextMeshProUGUI >( cachedTransform, "Content/Stats/SortedStat/Value" );
			pinnedStat = GameObjectUtils.FindChildComponent< TextMeshProUGUI >( cachedTransform, "Content/Stats/PinnedStat/Value" );

			if ( card == null )
			{
				card = GameObjectUtils.FindChildComponent< UICard >( cachedTransform, "Content/UICard" );
				highlightGO = cachedTransform.FindChild( "Content/Highlight" ).gameObject;
				highlightGO.SetActive( false );
				shadowGO = cachedTransform.FindChild( "Content/Shadow" ).gameObject;
				highlightHandler = GameObjectUtils.FindChildComponent< PromotionHighlightHandler >( cachedTransform, "Content/PromotionHighlights" );

				contentAnimator = GameObjectUtils.FindChildComponent< Animator >( cachedTransform, "Content" );
				// Dispose removes this subscription. Because Dispose also nulls card, the next
				// Initialize subscribes again, which keeps the handler count at one.
				GameObjectUtils.FindChildComponent< AnimatorEventDispatcher >( cachedTransform, "Content" ).AnimatorEvent += OnAnimationEvent;
			}

			// The flag is set before Init so the card is initialised with it. The view later loads
			// the sprite with InitUnitSprite(false) once the grow animation has ended.
			card.DelaySpriteLoad = delayCardSpriteLoad;
			card.Init( playerUnitVO.PlayerUnitDef );

			// Undoes the offset left by SlideCardTo. The flag is then cleared so that later
			// reinitialisations leave the position alone.
			if ( previouslySlid )
			{
				cachedTransform.position = prevWorldPosition;
			}
			previouslySlid = false;

			// Must come after the field assignments and label lookups above, because subclasses
			// read playerUnitVO, sortedStat and pinnedStat.
			UpdateStats();

			if ( highlightHandler != null )
			{
				highlightHandler.Init( playerUnitVO );
			}
		}

		public abstract void UpdateStats();

		/// <summary>
		/// Each callback is copied and cleared before it is invoked. That way the callback can
		/// start a new grow or shrink and store a fresh callback without having it wiped
		/// afterwards.
		/// </summary>
		private void OnAnimationEvent( string eventName )
		{
			switch ( eventName )
			{
				case "grow_complete":
					if ( growCompleteCallback != null )
					{
						Action storedCallback = growCompleteCallback;
						growCompleteCallback = null;
						storedCallback();
					}
					break;
				case "shrink_complete":
					if ( shrinkCompleteCallback != null )
					{
						Action storedCallback = shrinkCompleteCallback;
						shrinkCompleteCallback = null;
						storedCallback();
					}
					break;
			}
		}

		/// <summary>
		/// Hides the card and its shadow together, for example while the card is being dragged.
		/// Passing null to the highlight handler clears the promotion highlights shown for the
		/// hidden unit.
		/// </summary>
		public void ShowCard( bool show )
		{
			if ( card.gameObject.activeSelf != show )
			{
				card.gameObject.SetActive( show );
				shadowGO.SetActive( show );
			}

			if ( highlightHandler != null )
			{
				if ( show )
				{
					if ( highlightHandler != null )
					{
						highlightHandler.Init( playerUnitVO );
					}
				}
				else
				{
					if ( highlightHandler != null )
					{
						highlightHandler.Init( null );
					}
				}
			}
		}

		public void ShowIdle()
		{
			contentAnimator.Play( "Idle", 0, 0.0f );
		}

		/// <summary>
		/// Any delay above float.Epsilon defers the state change. For example, the view passes i *
		/// 0.01, so the slot at index 3 starts growing after 0.03 s.
		/// </summary>
		public void ShowGrow( Action onComplete, float delay = 0.0f )
		{
			growCompleteCallback = onComplete;

			if ( delay > float.Epsilon )
			{
				DelayedCallController.DelayCall( delay, () => contentAnimator.Play( "Grow", 0, 0.0f ) );
			}
			else
			{
				contentAnimator.Play( "Grow", 0, 0.0f );
			}
		}

		public void ShowShrink( Action onComplete, float delay = 0.0f )
		{
			shrinkCompleteCallback = onComplete;

			if ( delay > float.Epsilon )
			{
				DelayedCallController.DelayCall( delay, () => contentAnimator.Play( "Shrink", 0, 0.0f ) );
			}
			else
			{
				contentAnimator.Play( "Shrink", 0, 0.0f );
			}
		}

		/// <summary>
		/// iTween calls OnTweenComplete by name on this GameObject when the move ends, so renaming
		/// that method stops the callback. The move uses world space, matching the positions the
		/// view reads from neighbouring slots.
		/// </summary>
		public void SlideCardTo( Vector3 globalPosition, float time, float delay, Action completeCallback )
		{
			this.slideCompleteCallback = completeCallback;
			prevWorldPosition = cachedTransform.position;
			previouslySlid = true;

			Hashtable hash = new Hashtable();
			hash.Add( "time", time );
			hash.Add( "delay", delay );
			hash.Add( "position", globalPosition );
			hash.Add( "oncomplete", "OnTweenComplete" );
			hash.Add( "oncompletetarget", this.gameObject );
			hash.Add( "easetype", iTween.EaseType.easeInSine );

			iTween.MoveTo( this.gameObject, hash );
		}

		private void OnTweenComplete()
		{
			if ( slideCompleteCallback != null )
			{
				Action storedCallback = slideCompleteCallback;
				slideCompleteCallback = null;
				storedCallback();
			}
		}

		/// <summary>
		/// Looks the dispatcher up again instead of caching it, and skips the unsubscribe if it is
		/// gone.
		/// </summary>
		public virtual void Dispose()
		{
			AnimatorEventDispatcher animEventDispatcher = GameObjectUtils.FindChildComponent<AnimatorEventDispatcher>( cachedTransform, "Content" );
			if ( animEventDispatcher != null )
			{
				animEventDispatcher.AnimatorEvent -= OnAnimationEvent;
			}
			if ( card != null )
			{
				card.Dispose();
				card = null;
			}
		}

		public void OnDrop( UICardDragManager.DropParameters dropParameters )
		{

		}

		/// <summary>
		/// Drop-target hover from the drag manager only toggles the highlight. OnDrop does nothing
		/// on a slot.
		/// </summary>
		public void OnOver( UICardDragManager.OverOutParameters overOutParameters )
		{
			ShowHighlight( true );	
		}

		public void OnOut( UICardDragManager.OverOutParameters overOutParameters )
		{
			ShowHighlight( false );
		}

		public virtual void ShowHighlight( bool show )
		{
			if ( highlightGO != null && highlightGO.activeSelf != show )
			{
				highlightGO.SetActive( show );
			}
		}

		/// <summary>
		/// Runs on a held touch. It reports the unit as coming from the inventory so the drag
		/// manager can raise its card-held event.
		/// </summary>
		protected override void TouchOccured()
		{
			base.TouchOccured();

			if ( dragManager != null )
			{
				dragManager.DispatchCardHeldEvent( QuickViewPopup.UnitLocations.INVENTORY, playerUnitVO );
			}
		}

		/// <summary>
		/// Highlights while the pointer is down. OnPointerUp or BeginDragIgnored clears it again.
		/// </summary>
		public override void OnPointerDown( PointerEventData eventData )
		{
			base.OnPointerDown( eventData );

			ShowHighlight( true );
		}

		public override void OnPointerUp( PointerEventData eventData )
		{
			base.OnPointerUp( eventData );

			ShowHighlight( false );
		}
	}
}
