/*
 * One unit of a gacha box: the unit id, how many copies the box holds and how many of them have
 * been drawn, and the level range a drawn copy comes at. NewlyClaimed marks the item drawn last,
 * until the box view has shown it.
 */
using Core;

namespace Poker.Shared.DataModel
{
	public class GachaBoxItem
	{
		public readonly string ItemId;
		public readonly int Quantity;
		public readonly int MinLevel;
		public readonly int MaxLevel;

		public int ClaimedCount;
		public bool NewlyClaimed;

		public GachaBoxItem(JSONObject json)
		{
			ItemId = JSONUtils.String(json, "itemId", string.Empty);
			Quantity = JSONUtils.Integer(json, "quantity", 1);
			MinLevel = JSONUtils.Integer(json, "minLevel", 1);
			MaxLevel = JSONUtils.Integer(json, "maxLevel", MinLevel);
			ClaimedCount = JSONUtils.Integer(json, "claimedCount", 0);
		}

		/// <summary>
		/// Counts one more copy drawn.
		/// </summary>
		public void ClaimItem()
		{
			ClaimedCount++;
			NewlyClaimed = true;
		}

		public bool AllItemsClaimed
		{
			get { return ClaimedCount >= Quantity; }
		}
	}
}
