/*
 * Sets up and runs the scrolling list of spare cards on the deck-editing screen. Init finds the
 * scroller, the drop target and the labels, then asks the base view to refresh. The scroller calls
 * InitializeCard for each visible card, filling it from currentUnits, which UpdateUnits loads from
 * the edit data. The Enable methods switch touch, dragging, dropping and scrolling on the cached
 * card containers. UpdateEditingState ties scrolling and sort tracking to whether deck editing is
 * allowed.
 */
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement 
{
	public class EditDeckInventoryView : BaseInventoryView
	{
		public const string DRAG_SOURCE_IDENTIFIER = "SourceIdentifier_EditDeckInventoryView";

		private Transform cachedTransform;

		private EditDeckInventoryDragTarget dragTarget;

		public override void Init(PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager dragManager)
		{
			// Base setup runs first; the code below reads the base fields playerCompanyEditVO and
			// dragManager.
			base.Init(playerCompanyEditVO, dragManager);
			
			cachedTransform = transform;
			scroller = cachedTransform.FindChildComponent<DALVEROOptimizedScrollRect>("InventoryContent/Scroller");
			// Initialize is called before anything else in Init uses the scroller.
			scroller.Initialize();

			scroller.transform.FindChildComponent<TextMeshProUGUI>("Content/EmptyCard/Text").text = Localization.Get("drag_to_edit");
			
			// Drag Target
			dragTarget = cachedTransform.FindChildComponent<EditDeckInventoryDragTarget>("InventoryContent");
			dragTarget.Init(dragManager);

			// FIND ACCESORIAS AND SET DEFAULT STATES
			cachedTransform.FindChildComponent<TextMeshProUGUI>("InventoryContent/SortButton/SortLabels/SortBy").text = Localization.Get("sort_by", new StringList { string.Empty });
			// The sort_by text gets one empty argument, so it shows only the prompt; the Value
			// label found next holds the current choice.
			cachedTransform.FindChildComponent<TextMeshProUGUI>("InventoryContent/GreenButton/Text").text = Localization.Get("done");
			sortLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("InventoryContent/SortButton/SortLabels/Value");
			sortFilterIconGO = cachedTransform.FindChild("InventoryContent/SortButton/FilterIcon").gameObject;
			
			// Kick off a UpdateView
			UpdateView(true);
		}

		public override void Dispose()
		{
			base.Dispose();

			// The null check lets Dispose run before Init or a second time; clearing the field
			// makes a repeat call skip the drag target.
			if (dragTarget != null)
			{
				dragTarget.Dispose();
				dragTarget = null;
			}
		}

		public void UpdateEditingState()
		{
			// Visual updates that unit cnnt be dragged
			foreach (IFRGOptimizedScrollRectItem items in scroller.CachedItems)
			{
				// Cached items that are not card containers are skipped, here and in the loops
				// below.
				if (!(items is EditDeckViewInventoryCardContainer))
					continue;
				(items as EditDeckViewInventoryCardContainer).UpdateEditingState();
			}

			// Scrolling follows the editing flag, and the sort handler is attached only while
			// editing is allowed, so sort changes are ignored otherwise.
			scroller.enabled = playerCompanyEditVO.DeckEditingEnabled;
			if (playerCompanyEditVO.DeckEditingEnabled)
				playerCompanyEditVO.SortData.SortChangedEvent += OnSortOrderChanged;
			else
				playerCompanyEditVO.SortData.SortChangedEvent -= OnSortOrderChanged;
		}

		public void InitializeCard(IFRGOptimizedScrollRectItem inventoryCardContainerItem, int index, bool reset)
		{
			if (!(inventoryCardContainerItem is EditDeckViewInventoryCardContainer))
				return;

			EditDeckViewInventoryCardContainer inventoryCardContainer = inventoryCardContainerItem as EditDeckViewInventoryCardContainer;
			
			// The index picks from currentUnits, which UpdateUnits fills from GetSwapUnits, so it
			// must be within that list's range.
			inventoryCardContainer.Initialize(playerCompanyEditVO, currentUnits[index], dragManager, delayCardSpriteLoading);
			inventoryCardContainer.ShowCard(true);
		}

		public void EnableCardTouch(bool enabled)
		{
			foreach (IFRGOptimizedScrollRectItem items in scroller.CachedItems)
			{
				if (!(items is EditDeckViewInventoryCardContainer))
					continue;
				EditDeckViewInventoryCardContainer container = items as EditDeckViewInventoryCardContainer;
				container.TouchEnabled = enabled;
			}
		}

		public void EnableCardDrag(bool enabled)
		{
			foreach (IFRGOptimizedScrollRectItem items in scroller.CachedItems)
			{
				if (!(items is EditDeckViewInventoryCardContainer))
					continue;
				EditDeckViewInventoryCardContainer container = items as EditDeckViewInventoryCardContainer;
				container.DragEnabled = enabled;
			}
		}

		public void EnableSingleCardDrag(int index)
		{
			for (int i = 0; i < scroller.CachedItems.Count; i++)
			{
				IFRGOptimizedScrollRectItem items = scroller.CachedItems[i];
				if (!(items is EditDeckViewInventoryCardContainer))
					continue;
				EditDeckViewInventoryCardContainer container = items as EditDeckViewInventoryCardContainer;
				// The index i counts every cached item, containers or not. For example, index 2
				// leaves only the third cached item draggable and turns dragging off on every
				// other container.
				container.DragEnabled = i == index;
			}
		}

		public void EnableDrop(bool enabled)
		{
			dragTarget.EnableDrop(enabled);
		}

		public void EnableScroller(bool enabled)
		{
			scroller.enabled = enabled;
		}

		/// <summary>
		/// Returns the transform of the first cached card container, or null when the cache holds
		/// none.
		/// </summary>
		public Transform GetInventoryCardTransform(int index) {
			for (int i = 0; i < scroller.CachedItems.Count; i++)
			{
				IFRGOptimizedScrollRectItem items = scroller.CachedItems[i];
				if (!(items is EditDeckViewInventoryCardContainer))
					continue;
				EditDeckViewInventoryCardContainer container = items as EditDeckViewInventoryCardContainer;
				return container.transform;
			}
			return null;
		}

		/// <summary>
		/// Replaces the list with the swap units from the edit data, and InitializeCard then picks
		/// entries from it by index.
		/// </summary>
		public override void UpdateUnits()
		{
			// Set Current Units
			currentUnits = playerCompanyEditVO.GetSwapUnits();
		}
	}
}
