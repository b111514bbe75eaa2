/*
 * Holds four PromotionCardContainer cells that make up one row of a scrolling grid. Initialize
 * binds units startIndex to startIndex+3 and forwards any cell click through CardClickedEvent. The
 * cells are built once and reused on later Initialize calls until Dispose discards them.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
    public class PromotionCardRow : MonoBehaviour, IFRGOptimizedScrollRectItem
    {
        const string CARD_CONTAINER_PATH = "UI/UnitInfo/PromotionCardContainer";

        List<PromotionCardContainer> cardContainers;

        public event PromotionCardContainer.ClickedDelegate CardClickedEvent;

        public void Initialize(PlayerUnitVO.List units, int startIndex, int endIndex, bool reset)
        {
            // Only on first use, or after Dispose: clears existing children, loads four cells from
            // the resource path and subscribes to each one's click.
            if (cardContainers == null)
            {
                GameObjectUtils.DestroyAllChildren(gameObject);

                cardContainers = new List<PromotionCardContainer>();

                for (int i = 0; i < 4; i++)
                {
                    PromotionCardContainer card = ObjectManager.Instantiate(CARD_CONTAINER_PATH).GetComponent<PromotionCardContainer>();
                    card.ClickedEvent += OnCardContainerClicked;
                    cardContainers.Add(card);
                    card.transform.SetParent(transform);
                }
            }

            // Slots beyond units.Count get null and show as empty cells. For example, with 10
            // units and startIndex 8, slots 0 and 1 show units 8 and 9, and slots 2 and 3 are
            // empty.
            for (int i = 0; i < 4; ++i)
            {
                int unitIndex = startIndex + i;
                cardContainers[i].Initialize(unitIndex < units.Count ? units[unitIndex] : null, reset);
            }
        }

        void OnCardContainerClicked(PromotionCardContainer cardContainer)
        {
            if (CardClickedEvent != null)
            {
                CardClickedEvent(cardContainer);
            }
        }

        /// <summary>
        /// Unsubscribes before disposing each cell, then destroys its object. Nulling the list
        /// makes the next Initialize rebuild the cells.
        /// </summary>
        public void Dispose()
        {
            if (cardContainers != null)
            {
                foreach (PromotionCardContainer card in cardContainers)
                {
                    card.ClickedEvent -= OnCardContainerClicked;
                    card.Dispose();
                    GameObject.Destroy(card.gameObject);
                }
                cardContainers = null;
            }

            CardClickedEvent = null;
        }

        public List<PromotionCardContainer> CardContainers
        {
            get { return cardContainers; }
        }
    }
}
