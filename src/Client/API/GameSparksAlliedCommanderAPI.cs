/*
 * Implements the allied-commander calls directly against GameSparks, outside BaseAPI, so there are
 * no retries or error prompt. Each method verifies the connection, sends one LogEventRequest and
 * reports failure once. GetAlliedCommanders first stores every returned profile, then builds
 * commanders from the allies, then applies availability timestamps. This order matters because
 * each commander is resolved through the profile store that the first loop fills.
 */
using System;
using Core;
using GameSparks.Api.Requests;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.GameSparks;

namespace Poker.Client.API
{
	public class GameSparksAlliedCommanderAPI: AlliedCommanderAPI
	{
		public const string LOG_CATEGORY = "GameSparks allied commander API";

	   public override void GetAlliedCommanders(Action<AlliedCommanderList> successCallback, Action<string> failureCallback)
	   {
			GameSparksManager.Verify(ret => {
				if (!ret)
				{
					if (failureCallback != null)
					{
						failureCallback("GameSparks refresh failed");
					}
					return;
				}

				// Send request
				var request = new LogEventRequest();
				request.SetEventKey("GetAllies");
				request.SetEventAttribute("includeRandom", "true");
				request.SetEventAttribute("includeNPC", "true");
				request.Send(success =>
				{
					// The response must carry ScriptData with a "data" object that holds
					// "profiles" and "allies" lists.
					var data = new JSONObject(success.ScriptData.JSON)["data"];

					// Add new player profiles to the local profile database.
					foreach (var json in data["profiles"].list)
					{
						PlayerProfileManager.UpdateProfile(json, false);
					}

					// Generate a list of commanders.
					var commanders = new AlliedCommanderList();
					foreach (var json in data["allies"].list)
					{
						// Check and log errors
						var profileId = JSONUtils.String(json, "pid");
						// Allies with no pid or no stored profile are logged and skipped, so the
						// result can be shorter than the "allies" array.
						if (string.IsNullOrEmpty(profileId))
						{
							Core.Logger.LogError(LOG_CATEGORY, "Unable to locate player profile id");
							continue;
						}
						var profile = PlayerProfileManager.FindPlayerProfile(profileId);
						if (profile == null)
						{
							Core.Logger.LogError(LOG_CATEGORY, "Unable to locate player profile for allied commander " + profileId);
							continue;
						}

						var lastTimestamp = JSONUtils.Long(json, "ts_last");
						var commander = new AlliedCommander(lastTimestamp, profile);
						// Only the exact string "1" marks a friend.
						commander.IsFriend = JSONUtils.String(json, "friend") == "1";
						commanders.Add(commander);
					}

					// Update timestamps if any apply.
					var battleHistory = data["battleHistory"];
					// The battle history is optional. Each timestamp updates the first commander
					// whose profile id matches, and ids with no matching commander are ignored.
					if (battleHistory != null)
					{
						foreach (var json in battleHistory["timestamps"].list)
						{
							var profileId = JSONUtils.String(json, "pid");
							var available = JSONUtils.Timestamp(json, "ts_available");

							foreach (var commander in commanders)
							{
								if (commander.PlayerProfile.Id == profileId)
								{
									commander.Availability = available;
									break;
								}
							}
						}
					}

					if (successCallback != null)
					{
						successCallback(commanders);
					}
				}, failure =>
				{
					if (failureCallback != null)
					{
						// The failure text is the serialized error object, not a single error
						// code.
						failureCallback(Storage.SerializeToString(failure.Errors));
					}
				});
			});
		}

		public override void RemoveAlly(string allyProfileId, Action<JSONObject> successCallback, Action<string> failureCallback)
		{
			GameSparksManager.Verify(ret =>
			{
				if (!ret)
				{
					if (failureCallback != null)
					{
						failureCallback("GameSparks Verify failed");
					}
					return;
				}

				// Build request.
				var request = new LogEventRequest();
				request.SetEventKey("RemoveAlly");
				request.SetEventAttribute("allyProfileId", allyProfileId);

				request.Send(success =>
				{
                    if (successCallback != null)
                    {
                        // The success callback gets an empty JSON object, not the server response.
                        successCallback(new JSONObject());
                    }
				}, failure =>
				{
					if (failureCallback != null)
					{
						failureCallback(Storage.SerializeToString(failure.Errors));
					}
				});
			});
		}
	}
}
