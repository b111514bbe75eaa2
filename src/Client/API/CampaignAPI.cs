/*
 * Abstract campaign service backed by the GameSparks implementation. It registers installs,
 * fetches or refreshes a campaign, and claims tier or A2U rewards, with each result arriving
 * through a single callback.
 */
using System;
using Poker.Client.API.Impl;
using Poker.Client.Campaigns;

namespace Poker.Client.API
{
	public abstract class CampaignAPI : BaseAPI
	{
		public static CampaignAPI Instance = new GameSparksCampaignAPI();

		public abstract void RegisterCampaignInstall(Action<bool> callback);
		public abstract void GetCampaign(string campaignId, Action<Campaign> callback);
		public abstract void RefreshCampaign(Action<bool> callback);

		public abstract void ClaimRewards(string campaignId, string rewardTierId, Action<bool> callback);
		public abstract void ClaimA2URewards(string campaignId, Action<bool> callback);
	}
}
