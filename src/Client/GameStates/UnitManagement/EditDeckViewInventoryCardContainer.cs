/*
 * Inventory card slot for the deck editing screen. It extends the shared inventory container,
 * hides the card's face value label, shows the active sort stat and the unit's cost, and allows
 * dragging only while deck editing is enabled. Starting a drag hands the unit to the drag manager
 * and hides this slot's card until the drag manager reports that the card has returned home.
 */
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Poker.Client.GameStates.UnitManagement
{      
    public class EditDeckViewInventoryCardContainer : BaseInventoryCardContainer
    {
        private TextMeshProUGUI faceValueLabel;
        
        public override void Initialize(PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO playerUnitVO, UICardDragManager dragManager, bool delayCardSpriteLoad)
        {
            base.Initialize(playerCompanyEditVO, playerUnitVO, dragManager, delayCardSpriteLoad);

            // The label is found and hidden only on the first Initialize, so a reused slot skips
            // the hierarchy search on later calls.
            if (faceValueLabel == null)
            {
                faceValueLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Content/Value");
                faceValueLabel.enabled = false;
            }

            UpdateEditingState();
        }
        
        public override void UpdateStats()
        {
            // The sorted stat is the active sort prefix in light blue followed by the unit's value
            // in white. The pinned stat always pairs the cost prefix with the unit's cost string,
            // whatever the sort.
            sortedStat.text = ((string)("<#a0edff>" + PlayerCompanyEditVO.GetSortTypePrefix(playerCompanyEditVO.SortData.SortType)) + "<#FFFFFF>" + PlayerCompanyEditVO.GetPlayerUnitValueString(playerUnitVO, playerCompanyEditVO.SortData));

            pinnedStat.text = ((string)("<#ffee9b>" + PlayerCompanyEditVO.GetSortTypePrefix(UnitSortData.SortTypes.Cost)) + "<#FFFFFF>" + playerUnitVO.CostString);
        }

        public void UpdateEditingState()
        {
            // With no edit data, dragging is turned off.
            dragEnabled = playerCompanyEditVO != null && playerCompanyEditVO.DeckEditingEnabled;
        }
        
        protected override void BeginDragIgnored(PointerEventData eventData)
        {
            base.BeginDragIgnored(eventData);
            ShowHighlight(false);
        }
        
        protected override void BeginDrag(PointerEventData eventData)
        {
            if(dragManager == null)
            {
                return;
            }
            
            UICardDragManager.DragParameters dragInfo = new UICardDragManager.DragParameters(this, PlayerUnitVO, "SourceIdentifier_EditDeckInventoryView", OnCardReturnedHome, null);
            dragManager.BeginDrag(eventData, dragInfo);

            ShowHighlight(false);
            // The card stays hidden during the drag; OnCardReturnedHome shows it again.
            ShowCard(false);
        }

        void OnCardReturnedHome(UICardDragManager.DropParameters dropParameters)
        {
            ShowCard(true);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
