/*
 * One row of an optimized scroll list holding five card containers, built from a prefab on first
 * use and rebound to a slice of the unit list as the row is recycled. Each container's click is
 * forwarded through CardClickedEvent, and sell and new-tag refreshes fan out to all five. Dispose
 * unsubscribes, disposes and destroys the containers, after which Initialize builds them again.
 */
using Core;
using System;
using System.Collections.Generic;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
	public class AllViewCardRow : UnityEngine.MonoBehaviour, IFRGOptimizedScrollRectItem
	{
		public event AllViewCardContainer.ClickedDelegate CardClickedEvent;
		
		private PlayerCompanyEditVO playerCompanyEditVO;
		private List<AllViewCardContainer> cardContainers;
		
		/// <summary>
		/// Slot i shows units[startIndex + i], and indices at or past units.Count get null and
		/// render blank: startIndex 10 with 12 units binds units 10 and 11 and blanks slots 2 to 4.
		/// endIndex is not read, and showEmptyCard is always false, so blank slots never show the
		/// placeholder.
		/// </summary>
		public void Initialize(PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO.List units, int startIndex, int endIndex, bool reset, bool inventoryOverCapacity)
		{
			if (this.cardContainers == null)
			{
				// The first build removes any children already under the row before adding the
				// five containers.
				GameObjectUtils.DestroyAllChildren(this.gameObject);
				
				this.cardContainers = new List<AllViewCardContainer>();
				
				for (int i = 0; i < 5; i++)
				{
					AllViewCardContainer cardContainer = ObjectManager.Instantiate("UI/UnitManagement/InventoryView/InventoryViewCardContainer").GetComponent<AllViewCardContainer>();
					cardContainer.ClickedEvent += OnCardContainerClicked;
					this.cardContainers.Add(cardContainer);
					cardContainer.transform.SetParent(this.transform);
				}
			}
				
			this.playerCompanyEditVO = playerCompanyEditVO;
			
			for (int i = 0; i < 5; i++)
			{
				int currentUnitIndex = startIndex + i;
				this.cardContainers[i].Initialize(playerCompanyEditVO, currentUnitIndex < units.Count ? units[currentUnitIndex] : null, reset, inventoryOverCapacity, false);
			}
		}

		/// <summary>
		/// Matches by reference on the bound unit; passing null returns the first blank slot, if
		/// there is one.
		/// </summary>
		public AllViewCardContainer GetCardContainer(PlayerUnitVO playerUnitVO)
		{
			foreach (AllViewCardContainer cardContainer in this.cardContainers)
			{
				if (cardContainer.PlayerUnitVO == playerUnitVO) return cardContainer;
			}
			return null;
		}
		
		public void UpdateSellingState()
		{
			if (this.cardContainers == null) return;
			
			foreach (AllViewCardContainer currentCardContainer in this.cardContainers)
			{
				currentCardContainer.UpdateSellingState();
			}
		}
		
		public void UpdateNewUnitState()
		{
			if (this.cardContainers == null) return;
			
			foreach (AllViewCardContainer currentCardContainer in this.cardContainers)
			{
				currentCardContainer.UpdateNewUnitState();
			}
		}
		
		private void OnCardContainerClicked(AllViewCardContainer cardContainer)
		{
			if (CardClickedEvent != null)
			{
				CardClickedEvent.Invoke(cardContainer);
			}
		}

		public void Dispose()
		{
			if (cardContainers != null)
			{
				foreach (AllViewCardContainer cardContainer in this.cardContainers)
				{
					cardContainer.ClickedEvent -= OnCardContainerClicked;
					cardContainer.Dispose();
					UnityEngine.Object.Destroy(cardContainer.gameObject);
				}
				
				// Nulling the list makes the next Initialize rebuild the containers.
				cardContainers = null;
			}
			
			CardClickedEvent = null;
		}
		
		public List<AllViewCardContainer> CardContainers
		{
			get { return cardContainers; }
		}
	}
}
