/*
 * Base view for a scrolling inventory strip. Subclasses fill currentUnits in UpdateUnits and
 * supply the scroller, and this class keeps the scroller's window sized to that list. A sort
 * change rebuilds the list with a staggered shrink, then a rebuild, then a staggered grow over the
 * visible slots. All graphic raycasters stay disabled until the last grow finishes. When a card
 * leaves the strip, SlideDownWindow slides neighbouring slots into the gap before rebuilding, and
 * blocks input during the move in the same way. Subclasses subscribe to the sort event, and
 * Dispose here detaches it.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Poker.Shared;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.GameStates.UnitManagement
{
	public abstract class BaseInventoryView : MonoBehaviour
	{
		protected TextMeshProUGUI sortLabel;
		protected GameObject sortFilterIconGO;
		/// <summary>
		/// Stays null until UpdateUnits runs, and every window update reads its Count.
		/// </summary>
		protected PlayerUnitVO.List currentUnits;
		protected DALVEROOptimizedScrollRect scroller;
		protected PlayerCompanyEditVO playerCompanyEditVO;
		protected UICardDragManager dragManager;

		/// <summary>
		/// True only while UpdateWindowAnimated rebuilds the window, so slots initialised then put
		/// off loading their sprites until after the grow animation.
		/// </summary>
		protected bool delayCardSpriteLoading;

		public List<PlayerUnitVO> CurrentUnits
		{
			get
			{
				return currentUnits;
			}
		}

		public DALVEROOptimizedScrollRect Scroller
		{
			get
			{
				return scroller;
			}
		}

		public virtual void Init( PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager dragManager )
		{
			this.playerCompanyEditVO = playerCompanyEditVO;
			this.dragManager = dragManager;
		}

		public abstract void UpdateUnits();

		/// <summary>
		/// Passes true, so after a re-sort the scroller is reset and aligned to the right.
		/// </summary>
		protected virtual void OnSortOrderChanged()
		{
			UpdateSortLabel();
			UpdateWindowAnimated( true ); 
		}

		protected virtual void UpdateSortLabel()
		{
			if ( sortLabel != null )
			{
				sortLabel.text = PlayerCompanyEditVO.GetSortTypeString( playerCompanyEditVO.SortData.ActiveSortType );
			}
			if ( sortFilterIconGO != null )
			{
				if ( sortFilterIconGO.activeSelf != playerCompanyEditVO.SortData.IsFiltering )
				{
					sortFilterIconGO.SetActive( playerCompanyEditVO.SortData.IsFiltering );
				}
			}
		}

		public virtual void Dispose()
		{
			playerCompanyEditVO.SortData.SortChangedEvent -= OnSortOrderChanged;

			if ( scroller != null )
			{
				scroller.ShouldDestroyChildren = false;
				scroller.Dispose();
				scroller = null;
			}
		}

		/// <summary>
		/// UpdateUnits runs first, so the count handed to the scroller matches the new list.
		/// </summary>
		public virtual void UpdateView( bool resetScroller )
		{
			UpdateUnits();

			UpdateSortLabel();
			scroller.UpdateWindow( currentUnits.Count, resetScroller );

			if ( resetScroller )
			{
				scroller.Align( DALVEROScrollRectNew.Alignment.Right );
			}
		}

		/// <summary>
		/// Passing false re-lays the window against the existing list, for example after a slide
		/// has already refreshed it.
		/// </summary>
		public virtual void UpdateWindow( bool updateUnits )
		{
			if ( updateUnits )
			{
				UpdateUnits();
			}

			scroller.UpdateWindow( currentUnits.Count, false );
		}

		/// <summary>
		/// If no slots are cached there is nothing to animate from, so the window is forced to
		/// reset. The order is: raycasters off, shrink all slots, rebuild with delayed sprites,
		/// grow all slots, load the sprites, raycasters on.
		/// </summary>
		public void UpdateWindowAnimated( bool resetWindow )
		{
			if ( !resetWindow && scroller.CachedItems.Count == 0 )
			{
				resetWindow = true;
			}

			UpdateUnits();

			OverlayUI.EnableAllGraphicRaycasters( false );
			AnimateShrinkingContainers( () =>
			{
				delayCardSpriteLoading = true;
				UpdateView( resetWindow );
				delayCardSpriteLoading = false;

				AnimateGrowingContainers( () =>
				{
					// The sprites that were held back during the rebuild are loaded only now, once
					// the grow animation has ended.
					for ( int i = 0; i < scroller.CachedItems.Count; ++i )
					{
						BaseInventoryCardContainer card = scroller.CachedItems[ i ] as BaseInventoryCardContainer;
						if ( card != null )
						{
							card.Card.InitUnitSprite( false );
						}
					}
					OverlayUI.EnableAllGraphicRaycasters( true );
				} );
			} );
		}

		/// <summary>
		/// Stagger is 0.01 s per cached index, and only the last index carries the completion
		/// callback. For example, 5 slots get delays of 0, 0.01, 0.02, 0.03 and 0.04, and the
		/// callback runs on slot 4. With no cached slots the callback runs at once.
		/// </summary>
		private void AnimateShrinkingContainers( Action complete )
		{	
			if ( scroller.CachedItems.Count == 0 )
			{
				if ( complete != null )
				{
					complete();
				}
			}
			else
			{
				float delayTime = 0.01f;
				for ( int i = 0; i < scroller.CachedItems.Count; ++i )
				{
					BaseInventoryCardContainer card = scroller.CachedItems[ i ] as BaseInventoryCardContainer;
					if ( card == null )
					{
						continue;
					}

					Action callback = ( i == ( scroller.CachedItems.Count - 1 ) ) ? complete : null;
					card.ShowShrink( callback, i * delayTime );
				}
			}
		}

		/// <summary>
		/// Mirrors the shrink: the same 0.01 s stagger, with the completion callback on the last
		/// cached index only.
		/// </summary>
		private void AnimateGrowingContainers( Action complete )
		{	
			if ( scroller.CachedItems.Count == 0 )
			{
				if ( complete != null )
				{
					complete();
				}
			}
			else
			{
				float delayTime = 0.01f;
				for ( int i = 0; i < scroller.CachedItems.Count; ++i )
				{
					BaseInventoryCardContainer card = scroller.CachedItems[ i ] as BaseInventoryCardContainer;
					if ( card == null )
					{
						continue;
					}

					Action callback = ( i == ( scroller.CachedItems.Count - 1 ) ) ? complete : null;
					card.ShowGrow( callback, i * delayTime );
				}
			}
		}

		/// <summary>
		/// The returned unit's list index is compared before and after UpdateUnits, and the slots
		/// are moved through window indices (list index minus scroller.CurrentIndex). For example,
		/// with the gap at window index 2, CurrentIndex 10 and the returned unit moving to list
		/// index 15, SlideDownLeft(3, 5) runs. It returns early when the removed slot is not
		/// cached, or when it is the last cached slot and no unit came back.
		/// </summary>
		public void SlideDownWindow( BaseInventoryCardContainer removedCardContainer, PlayerUnitVO unitReturnedToInventory, PlayerUnitVO unitRemovedFromInventory )
		{	
			int removedWindowIndex = scroller.CachedItems.IndexOf( removedCardContainer );

			if ( removedWindowIndex < 0 || removedWindowIndex >= ( scroller.CachedItems.Count - 1 ) && ( unitReturnedToInventory == null || unitReturnedToInventory.IsEmpty ) )
			{
				//		if the removed card was not in the window, or not in the window edge after removal, don't do this
				UpdateWindow( true );
				return;
			}

			int prevActiveUnitIndex = currentUnits.IndexOf( unitRemovedFromInventory );

			// Input stays blocked until OnLastCardSlidDown runs, the unchanged-index branch
			// finishes, or the animated rebuild reached through SlideDownLeft ends.
			OverlayUI.EnableAllGraphicRaycasters( false );
			UpdateUnits();			

			int activeUnitIndex = currentUnits.IndexOf( unitReturnedToInventory );

			if ( unitReturnedToInventory == null || unitReturnedToInventory.IsEmpty || activeUnitIndex == -1 )
			{
				SlideDownLeft( removedWindowIndex + 1, scroller.CachedItems.Count );
			}
			else if ( activeUnitIndex == prevActiveUnitIndex )
			{
				UpdateWindow( false );
				OverlayUI.EnableAllGraphicRaycasters( true );
			}
			else if ( activeUnitIndex > prevActiveUnitIndex )
			{
				//get new unit index and slide based on that index and window index
				SlideDownLeft( removedWindowIndex + 1, activeUnitIndex - scroller.CurrentIndex );
			}
			else
			{
				//get new unit index and slide based on that index and window index
				SlideDownRight( removedWindowIndex, activeUnitIndex - scroller.CurrentIndex + 1);
			}

		}

		/// <summary>
		/// Each slot from firstIndex to lastIndex moves onto the position of the slot before it in
		/// 0.1 s, closing the gap. lastIndex is clamped to the last cached slot. When there is no
		/// range to slide, it falls back to the animated rebuild.
		/// </summary>
		private void SlideDownLeft( int firstIndex, int lastIndex )
		{
			if ( firstIndex == lastIndex || firstIndex > Mathf.Min( lastIndex, scroller.CachedItems.Count - 1 ) )
			{
				UpdateWindowAnimated( false );
				return;
			}

			lastIndex = Mathf.Min( lastIndex, scroller.CachedItems.Count - 1 );

			for ( int i = firstIndex; i <= lastIndex; ++i )
			{
				BaseInventoryCardContainer prev = scroller.CachedItems[ i - 1 ] as BaseInventoryCardContainer;
				if ( prev == null )
				{
					continue;
				}

				BaseInventoryCardContainer card = scroller.CachedItems[ i ] as BaseInventoryCardContainer;
				if ( card == null )
				{
					continue;
				}

				Action callback = ( i == lastIndex ) ? OnLastCardSlidDown : null;
				card.SlideCardTo( prev.transform.position, 0.1f, 0f, callback );
			}
		}

		/// <summary>
		/// Walks downward so that each slot i-1 moves onto slot i's position. The lower bound is
		/// kept at 1 because slot i-1 is read; for example, lastIndex 0 becomes 1. When there is no
		/// range left to slide, it falls back to the animated rebuild.
		/// </summary>
		private void SlideDownRight( int firstIndex, int lastIndex )
		{
			lastIndex = Mathf.Max( lastIndex, 1 );
			if ( firstIndex < lastIndex )
			{
				UpdateWindowAnimated( false );
				return;
			}

			for ( int i = firstIndex; i >= lastIndex; --i )
			{
				BaseInventoryCardContainer card = scroller.CachedItems[ i ] as BaseInventoryCardContainer;
				if ( card == null )
				{
					continue;
				}

				BaseInventoryCardContainer next = scroller.CachedItems[ i - 1 ] as BaseInventoryCardContainer;
				if ( next == null )
				{
					continue;
				}
				
				Action callback = ( i == lastIndex ) ? OnLastCardSlidDown : null;
				next.SlideCardTo( card.transform.position, 0.1f, 0f, callback );
			}
		}

		/// <summary>
		/// Re-lays the window from the list UpdateUnits already refreshed. Each slot that was slid
		/// snaps back to its captured position when it is reinitialised.
		/// </summary>
		private void OnLastCardSlidDown()
		{
			UpdateWindow( false );
			OverlayUI.EnableAllGraphicRaycasters( true );	
		}

		/// <summary>
		/// The scroller's window is refreshed right after the index wraps, so the visible slots
		/// show the new position.
		/// </summary>
		public void IncrementScrollerIndexWithWrapping()
		{
			scroller.IncrementIndexWithWrapping();
			scroller.UpdateWindow();
		}

		public void DecrementScrollerIndexWithWrapping()
		{
			scroller.DecrementIndexWithWrapping();
			scroller.UpdateWindow();
		}

		/// <summary>
		/// Searches only the cached visible slots, comparing by reference. It returns null when the
		/// unit is scrolled out of the window or when playerUnitVO is null.
		/// </summary>
		public BaseInventoryCardContainer GetCardContainerForPlayerUnitVO( PlayerUnitVO playerUnitVO )
		{
			if ( playerUnitVO == null )
			{
				return null;
			}

			for ( int i = 0; i < scroller.CachedItems.Count; ++i )
			{
				BaseInventoryCardContainer container = scroller.CachedItems[ i ] as BaseInventoryCardContainer;
				if ( container == null )
				{
					continue;
				}
				if ( container.PlayerUnitVO == playerUnitVO )
				{
					return container;
				}
			}

			return null;
		}
	}
}
