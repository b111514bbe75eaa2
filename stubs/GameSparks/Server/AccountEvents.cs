/*
 * Part of the game-server stand-in: the event scripts for the player's own account: the save
 * (getUserData, setUserData, deleteUserData), FTUE progress, settings and trackers the client
 * stores, and profiles (getuserprofile, getProfiles). See shared/server-protocol.md 1.1, 1.2, 1.13.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class AccountEvents
	{
		public static void Register(Dictionary<string, Func<PlayerSave, JObject, JObject>> events)
		{
			events["getUserData"] = GetUserData;
			events["setUserData"] = SetUserData;
			events["deleteUserData"] = (player, request) => { player.Reset(); return null; };
			events["setFTUEData"] = (player, request) => Store(player, "ftueData", request["ftueData"]);
			events["updateLastPlayedTimestamp"] = UpdateLastPlayedTimestamp;
			events["updateAudioSettings"] = UpdateAudioSettings;
			events["updateCurrencyTracker"] = (player, request) => { player.Blob["currencyTracker"] = JToken.Parse((string)request["trackerData"]); return null; };
			events["getuserprofile"] = GetUserProfile;
			events["getProfiles"] = GetProfiles;
		}

		private static JObject GetUserData(PlayerSave player, JObject request)
		{
			JObject reply = new JObject
			{
				["userData"] = player.Blob,
				["userStatus"] = player.Root["userStatus"],
				["userProfile"] = player.Profile(),
				["activityLog"] = player.Root["activityLog"],
				["autobattleData"] = player.Root["autobattleData"],
				["playerCurrency"] = player.Root["playerCurrency"],
				["ftueData"] = player.Root["ftueData"],
				["pushRegistrations"] = player.Root["pushRegistrations"]
			};
			if (player.Root["pvpFortress"].Type == JTokenType.Object)
			{
				reply["pvpFortress"] = player.Root["pvpFortress"];
			}
			return reply;
		}

		private static JObject SetUserData(PlayerSave player, JObject request)
		{
			player.Blob = JObject.Parse((string)request["userData"]);
			player.Root["playerCurrency"] = JObject.Parse((string)request["playerCurrency"]);
			return null;
		}

		/// <summary>
		/// Keeps a JSON text attribute as it came.
		/// </summary>
		private static JObject Store(PlayerSave player, string field, JToken text)
		{
			player.Root[field] = JToken.Parse((string)text);
			return null;
		}

		private static JObject UpdateLastPlayedTimestamp(PlayerSave player, JObject request)
		{
			player.Root["lastPlayedTimestamp"] = request["lastPlayedTimestamp"];
			player.Blob["lastPlayedTimestamp"] = request["lastPlayedTimestamp"];
			return null;
		}

		private static JObject UpdateAudioSettings(PlayerSave player, JObject request)
		{
			player.Blob["musicOn"] = bool.Parse((string)request["musicOn"]);
			player.Blob["soundOn"] = bool.Parse((string)request["soundOn"]);
			return null;
		}

		private static JObject GetUserProfile(PlayerSave player, JObject request)
		{
			JObject profile = FindProfile(player, (string)request["profileid"]);
			if (profile == null)
			{
				throw new ScriptError("unable_to_locate_ally");
			}
			return new JObject { ["profile"] = profile };
		}

		/// <summary>
		/// The ids come as a JSON text that repeats the key "profileIds" once per id.
		/// </summary>
		private static JObject GetProfiles(PlayerSave player, JObject request)
		{
			JArray profiles = new JArray();
			using (JsonTextReader reader = new JsonTextReader(new StringReader((string)request["profileIds"])))
			{
				while (reader.Read())
				{
					if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "profileIds" && reader.Read())
					{
						JObject profile = FindProfile(player, Convert.ToString(reader.Value));
						if (profile != null)
						{
							profiles.Add(profile);
						}
					}
				}
			}
			return new JObject { ["profiles"] = profiles };
		}

		/// <summary>
		/// A player's cloud profile: this player's own or another player's kept in the same
		/// save folder, or null.
		/// </summary>
		public static JObject FindProfile(PlayerSave player, string profileId)
		{
			if (profileId == player.Id)
			{
				return player.Profile();
			}
			PlayerSave other = OtherPlayers(player).FirstOrDefault(p => p.Id == profileId);
			return other == null ? null : other.Profile();
		}

		public static IEnumerable<PlayerSave> OtherPlayers(PlayerSave player)
		{
			return PlayerSave.All(player.Folder).Where(p => p.Id != player.Id);
		}
	}
}
