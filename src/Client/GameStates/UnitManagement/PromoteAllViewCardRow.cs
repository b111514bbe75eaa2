/*
 * One row in the promote list's virtualized scroller. The first time a row is initialized it
 * builds a fixed set of card containers, as many as the view's per-row count, and reuses them for
 * every later window position. Each Initialize fills the containers from a slice of the unit list,
 * and clicks from any container are forwarded through CardClickedEvent.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using UnityEngine;

namespace Poker.Client.GameStates.UnitManagement
{
    public class PromoteAllViewCardRow : MonoBehaviour, IFRGOptimizedScrollRectItem
    {
        public event PromoteAllViewCardContainer.ClickedDelegate CardClickedEvent;

        private PlayerCompanyEditVO playerCompanyEditVO;

        private List<PromoteAllViewCardContainer> cardContainers;

        public void Initialize(PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO.List units, int startIndex, int endIndex, bool isPromotable, bool reset)
        {
            if(cardContainers == null)
            {
                // Children already in the instantiated row are removed before the containers are
                // created, so the row holds only what this method adds.
                GameObjectUtils.DestroyAllChildren(gameObject);
                cardContainers = new List<PromoteAllViewCardContainer>();
                for (int i = 0; i < PromoteAllUnitsView.CARDS_PER_ROW; i++)
                {
                    PromoteAllViewCardContainer cardContainer = ObjectManager.Instantiate("UI/UnitManagement/PromoteAllView/PromoteAllViewCardContainer").GetComponent<PromoteAllViewCardContainer>();
                    // The row subscribes to each container once, at creation; Dispose unsubscribes
                    // the same handlers.
                    cardContainer.ClickedEvent += OnCardContainerClicked;

                    cardContainers.Add(cardContainer);

                    cardContainer.transform.SetParent(transform);
                }
            }

            this.playerCompanyEditVO = playerCompanyEditVO;
            
            for (int i = 0; i < PromoteAllUnitsView.CARDS_PER_ROW; i++)
            {
                int unitIndex = startIndex + i;

                // Slots past the end of the list get null and show empty. For example, with
                // startIndex 10 and 12 units, slots 0 and 1 get units and slots 2 to 4 get null.
                cardContainers[i].Initialize(this.playerCompanyEditVO, unitIndex < units.Count ? units[unitIndex] : null, isPromotable, reset);
            }
        }

        public PromoteAllViewCardContainer GetCardContainer(PlayerUnitVO playerUnitVO)
        {
            foreach (PromoteAllViewCardContainer cardContainer in cardContainers)
            {
                // Matches by reference and returns the first container holding that unit, or null
                // if none does.
                if(cardContainer.PlayerUnitVO == playerUnitVO)
                {
                    return cardContainer;
                }
            }

            return null;
        }

        public void UpdateNewUnitState()
        {
            if (cardContainers == null)
            {
                return;
            }

            foreach (PromoteAllViewCardContainer cardContainer in cardContainers)
            {
                cardContainer.UpdateNewUnitState();
            }
        }

        private void OnCardContainerClicked(PromoteAllViewCardContainer cardContainer)
        {
            if(CardClickedEvent != null)
            {
                CardClickedEvent(cardContainer);
            }
        }

        public void Dispose()
        {
            if (cardContainers != null)
            {
                foreach (PromoteAllViewCardContainer cardContainer in cardContainers)
                {
                    cardContainer.ClickedEvent -= OnCardContainerClicked;
                    cardContainer.Dispose();
                    // Containers are destroyed along with the row's data, so a disposed row is
                    // rebuilt on its next Initialize.
                    UnityEngine.Object.Destroy(cardContainer.gameObject);
                }
                cardContainers = null;
            }

            CardClickedEvent = null;
        }

        #region helper methods
        
        public List<PromoteAllViewCardContainer> CardContainers
        {
            get { return cardContainers; }
        }

        #endregion
    }
}
