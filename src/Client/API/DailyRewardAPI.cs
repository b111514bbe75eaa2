/*
 * Abstract daily-reward service using the GameSparks implementation. Fetching, checking in and
 * claiming each report only through a success callback.
 */
using System;
using Poker.Client.API.Impl;
using Poker.Client.DailyRewards;

namespace Poker.Client.API
{
	public abstract class DailyRewardAPI : BaseAPI
	{
		public static DailyRewardAPI Instance = new GameSparksDailyRewardAPI();
		
		public abstract void GetDailyRewards(Action<DailyRewardsData> successCallback);
		public abstract void CheckIn(Action<bool> successCallback);
		public abstract void Claim(string rewardId, Action<bool> successCallback);
	}
}
