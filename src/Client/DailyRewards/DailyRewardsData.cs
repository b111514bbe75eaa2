/*
 * The player's daily rewards as getDailyRewards returns them: the reward sets in ascending
 * check-in order, this month's check-ins (client wall-clock timestamps in seconds) and the ids of
 * the sets already claimed. A check-in made on this screen is added with AddCheckIn once the
 * server accepts it.
 */
using System;
using System.Collections.Generic;
using Core;

namespace Poker.Client.DailyRewards
{
	public class DailyRewardsData
	{
		//--- Classes ---
		public class History
		{
			public readonly List<string> RewardIds = new List<string>();

			public History(JSONObject historyJson)
			{
				JSONObject idsJson = JSONUtils.Json(historyJson, "rewardIds");
				if (idsJson != null && idsJson.IsArray)
				{
					foreach (JSONObject idJson in idsJson.list)
					{
						RewardIds.Add(idJson.str);
					}
				}
			}
		}

		//--- Fields ---
		public readonly List<RewardSet> RewardSets = new List<RewardSet>();
		public readonly List<CheckIn> CheckIns = new List<CheckIn>();
		public readonly History RewardHistory;

		//--- Constructors ---
		public DailyRewardsData(JSONObject rewardsJson)
		{
			JSONObject setsJson = JSONUtils.Json(rewardsJson, "rewardSets");
			if (setsJson != null && setsJson.IsArray)
			{
				foreach (JSONObject setJson in setsJson.list)
				{
					RewardSets.Add(new RewardSet(setJson));
				}
			}

			JSONObject checkInsJson = JSONUtils.Json(rewardsJson, "checkIns");
			if (checkInsJson != null && checkInsJson.IsArray)
			{
				foreach (JSONObject checkInJson in checkInsJson.list)
				{
					AddCheckIn(DateUtils.FromTimestamp((long)checkInJson.n));
				}
			}

			RewardHistory = new History(JSONUtils.Json(rewardsJson, "rewardHistory"));
		}

		//--- Methods ---
		public void AddCheckIn(DateTime dateTime)
		{
			CheckIns.Add(new CheckIn(dateTime));
		}

		public bool HasCheckedIn(DateTime date)
		{
			return CheckIns.Exists(checkIn => checkIn.Match(date));
		}

		//--- Properties ---
		/// <summary>
		/// True once every set has been claimed.
		/// </summary>
		public bool AllRewardsClaimed
		{
			get { return RewardSets.TrueForAll(rewardSet => RewardHistory.RewardIds.Contains(rewardSet.Id)); }
		}
	}
}
