/*
 * Inventory strip for the upgrade screen. It lists the units that can be fed into the target unit
 * held in PlayerUnitVO, shows the upgrade cost, and enables the upgrade button only while some
 * units are selected. Init finds the labels, button, scroller and empty-state object by fixed
 * child paths and subscribes to sort changes, so it must run before any update. The target unit
 * must be set before UpdateUnits, since the list is built from it. InitializeCard binds a reused
 * slot to a list index, and the per-index helpers let callers limit dragging or touching to one
 * visible slot.
 */
using System;
using System.Collections;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement
{
	public class UpgradeInventoryView : BaseInventoryView, IUICardDropHandler
	{
		/// <summary>
		/// Passed with every drag that starts from one of this strip's slots, to mark where the
		/// card came from.
		/// </summary>
		public const string DRAG_SOURCE_IDENTIFIER = "SourceIdentifier_UpgradeInventoryView";

		private PlayerUnitVO playerUnitVO;
		private TextMeshProUGUI levelupCostLabel;
		private Button levelUpButton;
		private GameObject noCards;

		public PlayerUnitVO PlayerUnitVO
		{
			get
			{
				return playerUnitVO;
			}
			set
			{
				playerUnitVO = value;
			}
		}

		private Transform cachedTransform;

		public override void Init( PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager dragManager )
		{
			base.Init( playerCompanyEditVO, dragManager );

			cachedTransform = transform;

			GameObjectUtils.FindChildComponent< TextMeshProUGUI >( cachedTransform, "BottomButtons/LevelUpButton/Text" ).text = Localization.Get( "upgrade" );
			GameObjectUtils.FindChildComponent< TextMeshProUGUI >( cachedTransform, "BottomButtons/CancelButton/Text" ).text = Localization.Get( "cancel" );
			GameObjectUtils.FindChildComponent< TextMeshProUGUI >( cachedTransform, "BottomButtons/SortButton/SortLabels/SortBy" ).text = Localization.Get( "sort_by", new StringList() { "" } );

			levelupCostLabel = GameObjectUtils.FindChildComponent< TextMeshProUGUI >( cachedTransform, "BottomButtons/LevelUpButton/Value" );

			sortLabel = GameObjectUtils.FindChildComponent< TextMeshProUGUI >( cachedTransform, "BottomButtons/SortButton/SortLabels/Value" );
			sortFilterIconGO = cachedTransform.FindChild( "BottomButtons/SortButton/FilterIcon" ).gameObject;

			levelUpButton = GameObjectUtils.FindChildComponent< Button >( cachedTransform, "BottomButtons/LevelUpButton" );
			// Disabled until UpdateLevelUpButton finds selected upgrade units.
			levelUpButton.interactable = false;

			scroller = GameObjectUtils.FindChildComponent< DALVEROOptimizedScrollRect >( cachedTransform, "Scroller" );
			// Starts empty; the real item count comes later from UpdateWindow with
			// currentUnits.Count.
			scroller.Initialize( 0, 0 );

			noCards = cachedTransform.FindChild( "NoCards" ).gameObject;
			noCards.SetActive( false );

			// Removed again in BaseInventoryView.Dispose.
			playerCompanyEditVO.SortData.SortChangedEvent += OnSortOrderChanged;
		}

		/// <summary>
		/// The button and the empty-state object are refreshed after the base rebuild, so they
		/// reflect the new list.
		/// </summary>
		public override void UpdateView( bool resetScroller )
		{
			base.UpdateView( resetScroller );

			UpdateLevelUpButton();

			noCards.SetActive( currentUnits.Count == 0 );
		}

		public override void UpdateUnits()
		{
			currentUnits = playerCompanyEditVO.GetUpgradeUnits( playerUnitVO );
		}

		public void OnDrop( UICardDragManager.DropParameters dropParameters )
		{
			
		}

		public void OnOver( UICardDragManager.OverOutParameters overOutParameters )
		{
			
		}

		public void OnOut( UICardDragManager.OverOutParameters overOutParameters )
		{
			
		}

		/// <summary>
		/// Index counts cached visible slots, not the unit list, and -1 means every slot. For
		/// example, index 2 with enabled true allows dragging only on the third visible slot, while
		/// enabled false turns dragging off on all slots.
		/// </summary>
		public void EnableCardDrag( int index, bool enabled )
		{
			for ( int i = 0; i < scroller.CachedItems.Count; ++i )
			{
				if ( !( scroller.CachedItems[ i ] is UpgradeInventoryCardContainer ) )
				{
					continue;
				}

				UpgradeInventoryCardContainer card = scroller.CachedItems[ i ] as UpgradeInventoryCardContainer;

				card.DragEnabled = ( enabled && ( i == index || index == -1 ) );
			}
		}

		public void EnableCardTouch( int index, bool enabled )
		{
			for ( int i = 0; i < scroller.CachedItems.Count; ++i )
			{
				if ( !( scroller.CachedItems[ i ] is UpgradeInventoryCardContainer ) )
				{
					continue;
				}

				UpgradeInventoryCardContainer card = scroller.CachedItems[ i ] as UpgradeInventoryCardContainer;

				card.TouchEnabled = ( enabled && ( i == index || index == -1 ) );
			}
		}

		public void EnableScroller( bool enabled )
		{
			scroller.enabled = enabled;
		}

		public Transform GetCardTransform( int index )
		{
			for ( int i = 0; i < scroller.CachedItems.Count; ++i )
			{
				if ( i != index || !( scroller.CachedItems[ i ] is UpgradeInventoryCardContainer ) )
				{
					continue;
				}

				return ( scroller.CachedItems[ i ] as UpgradeInventoryCardContainer ).transform;
			}

			return null;
		}

		public Transform GetUpgradeButtonTransform()
		{
			return levelUpButton.transform;
		}

		/// <summary>
		/// Refreshes each visible slot from the static flag. Registering as a drop handler while
		/// editing is on lets the drag manager deliver drops to this view.
		/// </summary>
		public void UpdateEditingState()
		{
			bool enabled = UpgradeView.UpgradeCardDraggingEnabled;

			foreach ( IFRGOptimizedScrollRectItem item in scroller.CachedItems )
			{
				UpgradeInventoryCardContainer card = item as UpgradeInventoryCardContainer;
				if ( card == null )
				{
					continue;
				}

				card.UpdateEditingState();
			}

			if ( enabled )
			{
				dragManager.RegisterDropHandler( this );
			}
			else
			{
				dragManager.UnregisterDropHandler( this );
			}
		}

		/// <summary>
		/// Unregisters after the base cleanup, whether or not editing ever registered the view.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			if ( dragManager != null )
			{
				dragManager.UnregisterDropHandler( this );
			}
		}

		/// <summary>
		/// The button depends only on whether any upgrade units are selected, while the label
		/// always shows the current upgrade cost.
		/// </summary>
		public void UpdateLevelUpButton()
		{
			levelUpButton.interactable = playerCompanyEditVO.HasSelectedUpgradeUnits;

			levelupCostLabel.text = playerCompanyEditVO.UpgradeStats.Cost.ToString();
		}

		/// <summary>
		/// The popup gets the shared SortData. Closing it dispatches the changed event, which
		/// reaches OnSortOrderChanged and triggers the animated re-sort.
		/// </summary>
		public void OnClickedSort()
		{
			PopupStateMachine psm = OverlayUI.Instance.PopupStateMachine;
			OverlayUI overlayUI = OverlayUI.Instance;
			Hashtable args = new Hashtable();
			args.Add( "unitSortData", playerCompanyEditVO.SortData );
			args.Add( "closedCallback", (Action)OnSortClosed );
			psm.PushState( new UnitSortSelectorPopupState( overlayUI, args ) );
		}

		private void OnSortClosed()
		{
			playerCompanyEditVO.SortData.DispatchChangedEvent();
		}

		/// <summary>
		/// Items that are not upgrade slots are ignored. Index addresses currentUnits, so
		/// UpdateUnits must have run for at least index+1 units, and the delayed-sprite flag set
		/// during animated rebuilds is passed through.
		/// </summary>
		public void InitializeCard( IFRGOptimizedScrollRectItem inventoryCardContainerItem, int index, bool reset )
		{
			UpgradeInventoryCardContainer inventoryCardContainer = inventoryCardContainerItem as UpgradeInventoryCardContainer;
			if ( inventoryCardContainer == null )
			{
				return;
			}

			inventoryCardContainer.Initialize( playerCompanyEditVO, currentUnits[ index ], dragManager, delayCardSpriteLoading );
			inventoryCardContainer.ShowCard( true );
		}
	}
}
