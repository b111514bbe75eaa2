/*
 * Holds one scroller row of CARDS_PER_ROW card containers, built once from a prefab, and gives
 * each slot its unit from a slice of the unit list. Clicks from any container are relayed through
 * CardClickedEvent. Dispose destroys the containers, and a later Initialize builds a fresh set.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement
{
	public class UpgradeAllViewCardRow : MonoBehaviour, IFRGOptimizedScrollRectItem
	{
		public event UpgradeAllViewCardContainer.ClickedDelegate CardClickedEvent;

		private PlayerCompanyEditVO playerCompanyEditVO;

		private List<UpgradeAllViewCardContainer> cardContainers;

		public void Initialize(PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO.List units, int startIndex, int endIndex, bool reset)
		{
			// Containers are built only on first use; later calls reuse them for whatever slice
			// the row now shows.
			if(cardContainers == null)
			{
				// destroy any cached card containers
				GameObjectUtils.DestroyAllChildren(this.gameObject);

				// create a new set
				cardContainers = new List<UpgradeAllViewCardContainer>();
				for(int i = 0; i < UpgradeAllUnitsView.CARDS_PER_ROW; i++)
				{
					UpgradeAllViewCardContainer cardContainer = ObjectManager.Instantiate("UI/UnitManagement/UpgradeAllView/UpgradeAllViewCardContainer").GetComponent<UpgradeAllViewCardContainer>();
					// Each container is hooked once at creation, and Dispose unhooks it.
					cardContainer.ClickedEvent += OnCardContainerClicked;
					cardContainers.Add(cardContainer);
					cardContainer.transform.SetParent(this.transform);
				}
			}
			
			this.playerCompanyEditVO = playerCompanyEditVO;

			for(int i = 0; i < UpgradeAllUnitsView.CARDS_PER_ROW; i++)
			{
				int unitIndex = startIndex + i;
				// Slot i shows unit startIndex + i or nothing: with 12 units and startIndex 10,
				// slots 0 and 1 show units 10 and 11, and slots 2 to 4 are emptied.
				cardContainers[i].Initialize(this.playerCompanyEditVO, (unitIndex < units.Count) ? units[unitIndex] : null, reset);
			}
		}

		public UpgradeAllViewCardContainer GetCardContainer(PlayerUnitVO playerUnitVO)
		{
			foreach(UpgradeAllViewCardContainer cardContainer in cardContainers)
			{
				// Matches by reference and returns the first hit, or null when the unit is not in
				// this row.
				if(cardContainer.PlayerUnitVO == playerUnitVO) return cardContainer;
			}

			return null;
		}

		public void UpdateNewUnitState()
		{
			// Does nothing before the first Initialize or after Dispose.
			if(cardContainers == null) return;

			foreach(UpgradeAllViewCardContainer cardContainer in cardContainers)
			{
				cardContainer.UpdateNewUnitState();
			}
		}

		private void OnCardContainerClicked(UpgradeAllViewCardContainer cardContainer)
		{
			if(CardClickedEvent != null) CardClickedEvent(cardContainer);
		}

		public void Dispose()
		{
			if(cardContainers != null)
			{
				foreach(UpgradeAllViewCardContainer cardContainer in cardContainers)
				{
					cardContainer.ClickedEvent -= OnCardContainerClicked;
					cardContainer.Dispose();
					Destroy(cardContainer.gameObject);
				}
				// Nulling the list makes the next Initialize rebuild the containers.
				cardContainers = null;
			}

			CardClickedEvent = null;
		}

		public List<UpgradeAllViewCardContainer> CardContainers					{ get { return cardContainers; } }
	}
}
