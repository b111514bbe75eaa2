/*
 * Part of the game-server stand-in: the event scripts for what the backend runs around play: the
 * runtime feature switches, the invite campaign, targeted notifications and the daily check-in
 * rewards (claimed rewards arrive as inbox messages). The switches, the campaign's reward tiers
 * and the reward calendar are the server's own settings, kept here. A tier is earned once for each
 * time its count of friends has installed through the player's invite link (an install whose
 * tracker is that link), up to its uses; a claimed tier pays its gems by inbox message. See
 * shared/server-protocol.md 1.3 and 1.4.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class LiveOpsEvents
	{
		public const int RUNTIME_REV = 1;

		private static readonly string[] features = { "starterPacks", "chipKingSale", "friendInvites", "oneTimeSales", "chipMastery", "gachaBoxEventButton", "swrveTracking" };

		private static readonly JArray rewardSets = JArray.Parse(
			"[{'id':'checkin_1','checkInCount':1,'items':[{'type':'Soft','value':'500'}]}," +
			"{'id':'checkin_3','checkInCount':3,'items':[{'type':'Social','value':'50'}]}," +
			"{'id':'checkin_7','checkInCount':7,'items':[{'type':'Premium','value':'20'}]}]");

		private static readonly JArray rewardTiers = JArray.Parse(
			"[{'id':'invite_1','targetStringId':'friend_invite_target_installs','requirement':{'value':1},'primaryReward':{'itemQuantity':10},'maxUses':5}," +
			"{'id':'invite_5','targetStringId':'friend_invite_target_installs','requirement':{'value':5},'primaryReward':{'itemQuantity':50},'maxUses':1}]");

		public static void Register(Dictionary<string, Func<PlayerSave, JObject, JObject>> events)
		{
			events["getRuntime"] = GetRuntime;
			events["registerCampaignInstall"] = (player, request) => { player.Root["installTracker"] = request["tracker"]; return null; };
			events["refreshCampaigns"] = (player, request) => null;
			events["getCampaign"] = GetCampaign;
			events["campaignClaim"] = ClaimCampaign;
			events["a2uCampaignClaim"] = ClaimA2U;
			events["refreshTargetedNotifications"] = (player, request) => null;
			events["getDailyRewards"] = GetDailyRewards;
			events["dailyRewardCheckIn"] = CheckIn;
			events["dailyRewardClaim"] = Claim;
		}

		private static JObject GetRuntime(PlayerSave player, JObject request)
		{
			JObject switches = new JObject();
			foreach (string feature in features)
			{
				switches[feature] = new JObject { ["enabled"] = true, ["value"] = string.Empty };
			}
			return new JObject { ["rev"] = RUNTIME_REV, ["data"] = new JObject { ["features"] = switches } };
		}

		private static JObject GetCampaign(PlayerSave player, JObject request)
		{
			JArray completed = player.Root["a2uCompleted"] as JArray ?? new JArray();
			return new JObject
			{
				["campaignId"] = request["campaignId"],
				["subjectStringId"] = "friend_invite_subject",
				["messageStringId"] = "friend_invite_message",
				["inviteLink"] = InviteLink(player),
				["rewardTiers"] = new JArray(rewardTiers.Select(tier => Progress(player, (JObject)tier))),
				["a2u"] = new JObject { ["campaigns"] = new JArray(completed.Select(id => new JObject { ["campaignId"] = id, ["completed"] = true })) }
			};
		}

		private static string InviteLink(PlayerSave player)
		{
			return "https://www.studio.example/invite/" + player.Id;
		}

		/// <summary>
		/// The tier with the player's progress: completedCount the uses claimed, rewardsToClaim
		/// those earned by the friends' installs and not claimed yet.
		/// </summary>
		private static JObject Progress(PlayerSave player, JObject tier)
		{
			string link = InviteLink(player);
			int installs = AccountEvents.OtherPlayers(player).Count(other => (string)other.Root["installTracker"] == link);
			int earned = Math.Min((int)tier["maxUses"], installs / (int)tier["requirement"]["value"]);
			int claimed = (int?)player.Root["campaignClaims"]?[(string)tier["id"]] ?? 0;
			JObject progress = (JObject)tier.DeepClone();
			progress["completedCount"] = claimed;
			progress["rewardsToClaim"] = earned - claimed;
			return progress;
		}

		private static JObject ClaimCampaign(PlayerSave player, JObject request)
		{
			JToken tier = rewardTiers.FirstOrDefault(t => (string)t["id"] == (string)request["rewardTierId"]);
			JObject progress = tier == null ? null : Progress(player, (JObject)tier);
			if (progress == null || (int)progress["rewardsToClaim"] <= 0)
			{
				return new JObject { ["claimed"] = false };
			}
			JObject claims = player.Root["campaignClaims"] as JObject;
			if (claims == null)
			{
				player.Root["campaignClaims"] = claims = new JObject();
			}
			claims[(string)tier["id"]] = (int)progress["completedCount"] + (int)progress["rewardsToClaim"];
			SocialEvents.Deliver(player, "genericRewardMessage", "-1", string.Empty, new JObject
			{
				["headerStringId"] = "friend_invite_reward_header",
				["bodyStringId"] = "friend_invite_reward_body",
				["strRepl"] = new JArray(),
				["rewardType"] = "Premium",
				["rewardValue"] = ((int)progress["rewardsToClaim"] * (int)tier["primaryReward"]["itemQuantity"]).ToString()
			});
			return new JObject { ["claimed"] = true };
		}

		private static JObject ClaimA2U(PlayerSave player, JObject request)
		{
			JArray completed = player.Root["a2uCompleted"] as JArray;
			if (completed == null)
			{
				player.Root["a2uCompleted"] = completed = new JArray();
			}
			completed.Add(request["campaignId"]);
			return null;
		}

		private static JObject Rewards(PlayerSave player)
		{
			JObject rewards = player.Root["dailyRewards"] as JObject;
			if (rewards == null)
			{
				player.Root["dailyRewards"] = rewards = new JObject { ["month"] = string.Empty, ["checkIns"] = new JArray(), ["rewardIds"] = new JArray() };
			}
			return rewards;
		}

		/// <summary>
		/// Check-ins count within a calendar month; a new month starts the calendar over.
		/// </summary>
		private static JObject ThisMonth(PlayerSave player, long clientTs)
		{
			JObject rewards = Rewards(player);
			string month = DateTimeOffset.FromUnixTimeSeconds(clientTs).ToString("yyyy-MM");
			if ((string)rewards["month"] != month)
			{
				rewards["month"] = month;
				rewards["checkIns"] = new JArray();
				rewards["rewardIds"] = new JArray();
			}
			return rewards;
		}

		private static JObject GetDailyRewards(PlayerSave player, JObject request)
		{
			JObject rewards = ThisMonth(player, long.Parse(request["clientTs"].ToString()));
			return new JObject { ["rewardSets"] = rewardSets, ["checkIns"] = rewards["checkIns"], ["rewardHistory"] = new JObject { ["rewardIds"] = rewards["rewardIds"] } };
		}

		private static JObject CheckIn(PlayerSave player, JObject request)
		{
			long clientTs = long.Parse(request["clientTs"].ToString());
			JObject rewards = ThisMonth(player, clientTs);
			DateTime day = DateTimeOffset.FromUnixTimeSeconds(clientTs).UtcDateTime.Date;
			if (!rewards["checkIns"].Any(ts => DateTimeOffset.FromUnixTimeSeconds((long)ts).UtcDateTime.Date == day))
			{
				((JArray)rewards["checkIns"]).Add(clientTs);
			}
			return null;
		}

		/// <summary>
		/// A reward set is paid once its check-in count is reached, by inbox messages.
		/// </summary>
		private static JObject Claim(PlayerSave player, JObject request)
		{
			string rewardId = (string)request["rewardId"];
			JObject rewards = Rewards(player);
			JToken rewardSet = rewardSets.FirstOrDefault(set => (string)set["id"] == rewardId);
			bool claimable = rewardSet != null
				&& rewards["checkIns"].Count() >= (int)rewardSet["checkInCount"]
				&& !rewards["rewardIds"].Any(id => (string)id == rewardId);
			if (claimable)
			{
				((JArray)rewards["rewardIds"]).Add(rewardId);
				foreach (JToken item in rewardSet["items"])
				{
					SocialEvents.Deliver(player, "genericRewardMessage", "-1", string.Empty, new JObject
					{
						["headerStringId"] = "daily_reward_header",
						["bodyStringId"] = "daily_reward_body",
						["strRepl"] = new JArray(),
						["rewardType"] = item["type"],
						["rewardValue"] = item["value"]
					});
				}
			}
			return new JObject { ["claimed"] = claimable };
		}
	}
}
