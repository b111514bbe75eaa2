/*
 * One reward tier of a campaign: what the player must reach (Requirement, e.g. one friend
 * installing), the reward each completion earns (PrimaryReward), how often the tier can be
 * completed, how often it has been, and how many of those rewards wait to be claimed. The claim
 * screen sets RewardsToClaim to zero once the server accepts the claim.
 */
using Core;

namespace Poker.Client.Campaigns
{
	public class RewardTier
	{
		//--- Classes ---
		public class TierRequirement
		{
			public readonly int Value;

			public TierRequirement(JSONObject requirementJson)
			{
				Value = JSONUtils.Integer(requirementJson, "value", 0);
			}
		}

		public class TierReward
		{
			public readonly int ItemQuantity;

			public TierReward(JSONObject rewardJson)
			{
				ItemQuantity = JSONUtils.Integer(rewardJson, "itemQuantity", 0);
			}
		}

		//--- Fields ---
		public readonly string Id;
		public readonly string TargetStringId;
		public readonly TierRequirement Requirement;
		public readonly TierReward PrimaryReward;
		public readonly int MaxUses;
		public readonly int CompletedCount;
		public int RewardsToClaim;

		//--- Constructors ---
		public RewardTier(JSONObject tierJson)
		{
			Id = JSONUtils.String(tierJson, "id", string.Empty);
			TargetStringId = JSONUtils.String(tierJson, "targetStringId", string.Empty);
			Requirement = new TierRequirement(JSONUtils.Json(tierJson, "requirement"));
			PrimaryReward = new TierReward(JSONUtils.Json(tierJson, "primaryReward"));
			MaxUses = JSONUtils.Integer(tierJson, "maxUses", 0);
			CompletedCount = JSONUtils.Integer(tierJson, "completedCount", 0);
			RewardsToClaim = JSONUtils.Integer(tierJson, "rewardsToClaim", 0);
		}
	}
}
