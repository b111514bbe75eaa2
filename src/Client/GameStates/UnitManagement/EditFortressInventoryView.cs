/*
 * Lists the fortress swap units in a scrolling inventory. Init wires up the scroller, the
 * localised button labels and the sort label, and subscribes to sort changes; UpdateUnits supplies
 * the list of units that InitializeCard reads by index.
 */
using UnityEngine;
using Poker.Shared.DataModel;
using Poker.Client.UI;
using TMPro;
using Core;

namespace Poker.Client.GameStates.UnitManagement
{
    public class EditFortressInventoryView : BaseInventoryView
    {
        public const string DRAG_SOURCE_IDENTIFIER = "SourceIdentifier_EditFortressInventoryView";

        public override void Init(PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager dragManager)
        {
            base.Init(playerCompanyEditVO, dragManager);

            // The scroller starts with zero items and is sized later from currentUnits.
            scroller                                        = transform.FindChildComponent<DALVEROOptimizedScrollRect>("InventoryContent/Scroller");
            scroller.Initialize(0, 0);

            transform.FindChildComponent<TextMeshProUGUI>("InventoryContent/SortButton/SortLabels/SortBy").text = Localization.Get("sort_by", new StringList{ string.Empty });
            transform.FindChildComponent<TextMeshProUGUI>("InventoryContent/GreenButton/Text").text = Localization.Get("done");

            sortLabel                                       = transform.FindChildComponent<TextMeshProUGUI>("InventoryContent/SortButton/SortLabels/Value");
            sortFilterIconGO                                = transform.FindChild("InventoryContent/SortButton/FilterIcon").gameObject;
            UpdateSortLabel();
            // The subscription is added here on every Init and is not removed anywhere in this
            // class.
            playerCompanyEditVO.SortData.SortChangedEvent   += OnSortOrderChanged;
        }
		
		public override void UpdateUnits()
        {
            currentUnits                                    = playerCompanyEditVO.GetFortressSwapUnits(playerCompanyEditVO.PlayerFortressVO);
        }

        /// <summary>
        /// Items that are not fortress inventory containers are skipped. index must lie within
        /// currentUnits, so UpdateUnits has to run before the scroller asks for cards.
        /// </summary>
        public void InitializeCard(IFRGOptimizedScrollRectItem inventoryCardContainerItem, int index, bool reset)
        {
            EditFortressViewInventoryCardContainer inventoryCardContainer = inventoryCardContainerItem as EditFortressViewInventoryCardContainer;
            if (inventoryCardContainer == null)
                return;
            inventoryCardContainer.Initialize(playerCompanyEditVO, currentUnits[index], dragManager, delayCardSpriteLoading);
            inventoryCardContainer.ShowCard(true);
        }
    }
}
