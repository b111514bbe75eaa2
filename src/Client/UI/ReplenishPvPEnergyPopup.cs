/*
 * Same refill prompt, set apart only by the id GetUniqueID returns.
 */
using Core;

namespace Poker.Client.UI
{
	public class ReplenishPvPEnergyPopup : ReplenishEnergyPopup
	{
		public static string UniqueID = "UI/Popup/StorePopups/ReplenishPvPPopup";
		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
