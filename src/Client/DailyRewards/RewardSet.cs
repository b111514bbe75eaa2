/*
 * One tier of the daily rewards: the rewards it gives once the player has checked in
 * CheckInCount times this month.
 */
using System.Collections.Generic;
using Core;

namespace Poker.Client.DailyRewards
{
	public class RewardSet
	{
		//--- Fields ---
		public readonly string Id;
		public readonly int CheckInCount;
		public readonly List<RewardItem> Items = new List<RewardItem>();

		//--- Constructors ---
		public RewardSet(JSONObject setJson)
		{
			Id = JSONUtils.String(setJson, "id", string.Empty);
			CheckInCount = JSONUtils.Integer(setJson, "checkInCount", 0);

			JSONObject itemsJson = JSONUtils.Json(setJson, "items");
			if (itemsJson != null && itemsJson.IsArray)
			{
				foreach (JSONObject itemJson in itemsJson.list)
				{
					Items.Add(new RewardItem(itemJson));
				}
			}
		}
	}
}
