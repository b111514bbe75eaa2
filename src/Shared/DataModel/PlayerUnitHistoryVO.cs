/*
 * Tracks, per unit id, how many times a unit was collected and whether its info was viewed, in a
 * dictionary marked for JSON serialization. Queries for an unknown id return 0 or false without
 * adding an entry; only AddUnitToHistory and MarkUnitInfoViewed create entries.
 */
using System.Collections.Generic;
using Core.JSON;
using Poker.Shared.DataModel;

namespace Poker.Shared.DataModel
{
	public sealed class PlayerUnitHistoryVO
	{
		[SerializeJSON]
		public Dictionary<string, PlayerIndividualUnitHistoryVO> UnitHistory = new Dictionary<string, PlayerIndividualUnitHistoryVO>();
		
        public PlayerUnitHistoryVO()
		{
		}

        public void Clear()
        {
            UnitHistory.Clear();
        }

		/// <summary>
		/// A first call creates an entry whose starting count comes from the
		/// PlayerIndividualUnitHistoryVO constructor; every later call increments CollectedCount by
		/// one.
		/// </summary>
		public void AddUnitToHistory(string unitId)
		{
			PlayerIndividualUnitHistoryVO individualUnitHistory;
			bool exists = UnitHistory.TryGetValue(unitId, out individualUnitHistory);
			if(exists)
			{
				individualUnitHistory.CollectedCount++;
			}
			else
			{
				UnitHistory.Add(unitId, new PlayerIndividualUnitHistoryVO(unitId));
			}								
		}

		public void MarkUnitInfoViewed(string unitId)
		{
			PlayerIndividualUnitHistoryVO individualUnitHistory;
			bool exists = UnitHistory.TryGetValue(unitId, out individualUnitHistory);
			if(exists)
			{
				individualUnitHistory.ViewedUnitInfo = true;
			}
			else
			{
				// Viewing an unknown unit first creates its entry exactly as a collection would,
				// then sets the viewed flag on that new entry.
				AddUnitToHistory (unitId);
				exists = UnitHistory.TryGetValue(unitId, out individualUnitHistory);
				if(exists)
				{
					individualUnitHistory.ViewedUnitInfo = true;
				}	
			}	
		}

		public bool UnitInfoHasBeenViewed(string unitId)
		{
			PlayerIndividualUnitHistoryVO individualUnitHistory;
			bool exists = UnitHistory.TryGetValue(unitId, out individualUnitHistory);
			if(exists)
			{
				return individualUnitHistory.ViewedUnitInfo;
			}
			return false;
		}

		public bool UnitHasBeenCollected(string unitId)
		{
			// True only when the stored count is positive, so an unknown id or an entry with a
			// count of 0 reads as uncollected.
			return UnitCollectedAmt(unitId) > 0;
		}

		public int UnitCollectedAmt(string unitId)
		{
			PlayerIndividualUnitHistoryVO individualUnitHistory;
			bool exists = UnitHistory.TryGetValue(unitId, out individualUnitHistory);
			if(exists)
			{
				return individualUnitHistory.CollectedCount;
			}
			return 0;
		}



		public override string ToString()
		{
			return string.Format("[PlayerUnitHistoryVO]");
		}
	}
}
