/*
 * Part of the game-server stand-in: the event scripts for allies and the inbox. Allies are other
 * players kept in the same save folder; an ally invite is a message in the other player's inbox;
 * reward messages pay out when claimed. See shared/server-protocol.md 1.11 and 1.12.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// Handlers registered here run from Server's event table: each gets the signed-in player's
	/// save and the request, and returns script data or null, which Server turns into an empty
	/// object. Other players are found by Id through AccountEvents.OtherPlayers, and a handler that
	/// changes one calls Save on that save itself, since Server writes back only the caller's save
	/// after the script returns. ProcessMessage either marks a handled message read in messageData
	/// or removes it, so asking again for the same id answers "0".
	/// </summary>
	public static class SocialEvents
	{
		public const int RANDOM_ALLY_COUNT = 5;

		public static void Register(Dictionary<string, Func<PlayerSave, JObject, JObject>> events)
		{
			events["GetAllies"] = GetAllies;
			events["RemoveAlly"] = RemoveAlly;
			events["GetMessages"] = GetMessages;
			events["SENDMESSAGE"] = SendMessage;
			events["ProcessMessage"] = ProcessMessage;
			events["deleteMessage"] = (player, request) => { RemoveMessage(player, (string)request["msgId"]); return null; };
			events["deleteAllMessages"] = (player, request) => { player.List("messages").Clear(); return null; };
		}

		/// <summary>
		/// Puts a message in a player's inbox.
		/// </summary>
		public static void Deliver(PlayerSave to, string type, string fromId, string fromName, JObject data)
		{
			to.List("messages").Add(new JObject
			{
				["id"] = Guid.NewGuid().ToString("N"),
				["type"] = type,
				["fromId"] = fromId,
				["fromName"] = fromName,
				["data"] = data,
				["ts"] = Server.Now()
			});
		}

		private static PlayerSave Other(PlayerSave player, string profileId)
		{
			return AccountEvents.OtherPlayers(player).FirstOrDefault(other => other.Id == profileId);
		}

		/// <summary>
		/// The player's allies (friends) and, when asked, a few other players to borrow.
		/// </summary>
		private static JObject GetAllies(PlayerSave player, JObject request)
		{
			JObject usage = player.Root["allyUsage"] as JObject ?? new JObject();
			long cooldown = GameData.Setting("AlliedCommanderSettings", "utilization_cooldown_minutes", 3) * 60;
			JArray profiles = new JArray();
			JArray allies = new JArray();
			JArray timestamps = new JArray();
			List<string> friendIds = player.List("allies").Select(ally => (string)ally["pid"]).ToList();
			IEnumerable<PlayerSave> others = AccountEvents.OtherPlayers(player).ToList();
			IEnumerable<PlayerSave> randoms = (string)request["includeRandom"] == "true" ? others.Where(other => !friendIds.Contains(other.Id)).Take(RANDOM_ALLY_COUNT) : Enumerable.Empty<PlayerSave>();
			foreach (PlayerSave other in others.Where(other => friendIds.Contains(other.Id)).Concat(randoms))
			{
				long lastUsed = usage[other.Id] == null ? 0 : (long)usage[other.Id];
				profiles.Add(other.Profile());
				allies.Add(new JObject { ["pid"] = other.Id, ["ts_last"] = lastUsed, ["friend"] = friendIds.Contains(other.Id) ? "1" : "0" });
				timestamps.Add(new JObject { ["pid"] = other.Id, ["ts_available"] = lastUsed == 0 ? 0 : lastUsed + cooldown });
			}
			return new JObject { ["data"] = new JObject { ["profiles"] = profiles, ["allies"] = allies, ["battleHistory"] = new JObject { ["timestamps"] = timestamps } } };
		}

		private static JObject RemoveAlly(PlayerSave player, JObject request)
		{
			string allyId = (string)request["allyProfileId"];
			player.List("allies").Where(ally => (string)ally["pid"] == allyId).ToList().ForEach(ally => ally.Remove());
			PlayerSave other = Other(player, allyId);
			if (other != null)
			{
				other.List("allies").Where(ally => (string)ally["pid"] == player.Id).ToList().ForEach(ally => ally.Remove());
				other.Save();
			}
			return null;
		}

		private static JObject GetMessages(PlayerSave player, JObject request)
		{
			return new JObject { ["messages"] = player.List("messages"), ["messageData"] = player.Root["messageData"] ?? new JObject() };
		}

		private static JObject SendMessage(PlayerSave player, JObject request)
		{
			PlayerSave to = Other(player, (string)request["toUserProfileId"]);
			if (to != null)
			{
				Deliver(to, (string)request["msgType"], player.Id, player.Name, new JObject());
				to.Save();
			}
			return null;
		}

		private static JObject FindMessage(PlayerSave player, string msgId)
		{
			return player.List("messages").OfType<JObject>().FirstOrDefault(m => (string)m["id"] == msgId);
		}

		private static void RemoveMessage(PlayerSave player, string msgId)
		{
			JObject message = FindMessage(player, msgId);
			if (message != null)
			{
				message.Remove();
			}
		}

		/// <summary>
		/// Accepts an ally invite or claims a reward message. retcode "1" is done; a message
		/// already claimed or gone answers "0"; an invite answers the MessageAPI codes 100-103.
		/// </summary>
		private static JObject ProcessMessage(PlayerSave player, JObject request)
		{
			string msgId = (string)request["msgId"];
			JObject message = FindMessage(player, msgId);
			JObject messageData = player.Root["messageData"] as JObject;
			if (messageData == null)
			{
				player.Root["messageData"] = messageData = new JObject();
			}
			if (message == null || messageData[msgId] != null)
			{
				return new JObject { ["retcode"] = "0" };
			}
			JObject reply = (string)message["type"] == "allyInvite" ? AcceptInvite(player, message) : Claim(player, message);
			if ((string)reply["retcode"] == "1" || (string)message["type"] == "allyInvite")
			{
				if ((string)request["removeMessage"] == "false")
				{
					messageData[msgId] = new JObject { ["read"] = true };
				}
				else
				{
					message.Remove();
				}
			}
			return reply;
		}

		private static JObject AcceptInvite(PlayerSave player, JObject message)
		{
			string fromId = (string)message["fromId"];
			PlayerSave other = Other(player, fromId);
			string retcode = "1";
			if (fromId == player.Id)
			{
				retcode = "103";
			}
			else if (player.List("allies").Any(ally => (string)ally["pid"] == fromId))
			{
				retcode = "102";
			}
			else if (player.List("allies").Count >= (int)player.Blob["allyLimit"])
			{
				retcode = "100";
			}
			else if (other == null || other.List("allies").Count >= (int)other.Blob["allyLimit"])
			{
				retcode = "101";
			}
			else
			{
				player.List("allies").Add(new JObject { ["pid"] = fromId });
				other.List("allies").Add(new JObject { ["pid"] = player.Id });
				other.Save();
			}
			return new JObject { ["retcode"] = retcode };
		}

		/// <summary>
		/// Pays a reward message: PvP currency for PvP event and defense rewards; a currency or a
		/// unit ("unitId[:level]") for a generic reward.
		/// </summary>
		private static JObject Claim(PlayerSave player, JObject message)
		{
			JObject data = message["data"] as JObject ?? new JObject();
			JObject reply = new JObject { ["retcode"] = "1" };
			switch ((string)message["type"])
			{
				case "pvpEventReward":
					JArray items = data.SelectToken("reward.items") as JArray ?? new JArray();
					player.Add("pvp", items.Where(item => (string)item["type"] == "PVPC").Sum(item => (int)item["count"]));
					reply["items"] = items;
					break;
				case "pvpDefenseReward":
					int amount = (int)(data.SelectToken("reward.amount") ?? 0);
					player.Add("pvp", amount);
					reply["reward"] = amount;
					break;
				case "genericRewardMessage":
					string rewardType = (string)data["rewardType"];
					string rewardValue = (string)data["rewardValue"];
					reply["rewardType"] = rewardType;
					reply["rewardValue"] = rewardValue;
					if (rewardType == "Unit")
					{
						string[] unit = rewardValue.Split(':');
						reply["uniqueId"] = player.AddUnit(unit[0], unit.Length > 1 ? int.Parse(unit[1]) : 1);
						reply["inventory"] = player.Blob["inventory"];
					}
					else if (!string.IsNullOrEmpty(rewardType))
					{
						player.Add(rewardType.ToLowerInvariant(), int.Parse(rewardValue));
					}
					break;
			}
			return reply;
		}
	}
}
