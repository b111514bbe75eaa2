/*
 * The friend-invite campaign the server returned for getCampaign: its id, the invite text and the
 * reward tiers with the player's progress. Building one makes it the current campaign
 * (Campaign.Instance), which the landing screen and the invite screen read. The invite message
 * and subject are localized strings that get the player's invite link as their argument.
 */
using System.Collections.Generic;
using Core;

namespace Poker.Client.Campaigns
{
	public class Campaign
	{
		//--- Fields ---
		public readonly string Id;
		public readonly List<RewardTier> RewardTiers = new List<RewardTier>();

		private readonly string subjectStringId;
		private readonly string messageStringId;
		private readonly string inviteLink;

		//--- Constructors ---
		public Campaign(JSONObject campaignJson)
		{
			Id = JSONUtils.String(campaignJson, "campaignId", string.Empty);
			subjectStringId = JSONUtils.String(campaignJson, "subjectStringId", string.Empty);
			messageStringId = JSONUtils.String(campaignJson, "messageStringId", string.Empty);
			inviteLink = JSONUtils.String(campaignJson, "inviteLink", string.Empty);

			JSONObject tiersJson = JSONUtils.Json(campaignJson, "rewardTiers");
			if (tiersJson != null && tiersJson.IsArray)
			{
				foreach (JSONObject tierJson in tiersJson.list)
				{
					RewardTiers.Add(new RewardTier(tierJson));
				}
			}

			Instance = this;
		}

		//--- Methods ---
		public string GetSubjectString()
		{
			return Localization.Get(subjectStringId, new StringList { inviteLink });
		}

		public string GetMessageString()
		{
			return Localization.Get(messageStringId, new StringList { inviteLink });
		}

		//--- Properties ---
		public static Campaign Instance { get; private set; }

		/// <summary>
		/// Rewards earned in every tier and not claimed yet.
		/// </summary>
		public int TotalRewardsToClaim
		{
			get
			{
				int total = 0;
				foreach (RewardTier rewardTier in RewardTiers)
				{
					total += rewardTier.RewardsToClaim;
				}
				return total;
			}
		}
	}
}
