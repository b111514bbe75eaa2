/*
 * Refill prompt variant that differs only in the id returned by GetUniqueID.
 */
using Core;

namespace Poker.Client.UI
{
	public class ReplenishPvEEnergyPopup : ReplenishEnergyPopup
	{
		public static string UniqueID = "UI/Popup/StorePopups/ReplenishEnergyPopup";
		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
