/*
 * Reads and updates player profiles on GameSparks. Each method first runs GameSparksManager.Verify
 * and, when that yields false, reports failure to the caller without sending anything. Renaming
 * uses a ChangeUserDetailsRequest. Profile lookups send LogEventRequest events whose script data
 * is reparsed into a JSONObject. Single lookups return the raw profile JSON, while batch lookups
 * turn each entry into a PlayerProfile through PlayerProfileManager.UpdateProfile.
 */
namespace Poker.Client.API
{
    using System;
    using System.Collections.Generic;

    using Core;
    using Poker.Client;
    using Poker.Client.GameSparks;
    using Poker.Shared;
    using Poker.Shared.DataModel;
    using Poker.Shared.Managers;

    using global::GameSparks.Api.Requests;
    using global::GameSparks.Api.Responses;

    public class GameSparksPlayerProfileAPI : PlayerProfileAPI
    {
        public const string LOG_CATEGORY = "GameSparks Player Profile API";

        public GameSparksPlayerProfileAPI()
        {
        }

        #region PlayerProfileAPI
        public override void SetPlayerName(string playerName, Action<bool> callback)
        {
            Logger.Log(LOG_CATEGORY, "Setting player name");

            GameSparksManager.Verify((bool result) =>
            {
                if (!result)
                {
                    Logger.Log(LOG_CATEGORY, "Unable to verify GameSparks");
                    callback(false);
                    return;
                }

                new ChangeUserDetailsRequest()
                    .SetDisplayName(playerName)
                    .Send((ChangeUserDetailsResponse response) =>
                        {
                            // Send is given a single handler, so both outcomes arrive here: the
                            // callback gets true only when the response has no errors.
                            callback(!response.HasErrors);
                        });

                Logger.Log(LOG_CATEGORY, "Player name set successful");
            });
        }

        public override void GetUserProfile(string profileId, Action<JSONObject> successCallback, Action<string> failureCallback)
        {
            GameSparksManager.Verify((bool ret) =>
            {
                if (!ret)
                {
                    failureCallback("Call failed");
                    return;
                }

                Logger.Log(LOG_CATEGORY, "Retrieving user profile with profile id " + profileId);

                // Event "getuserprofile" carries the id in attribute "profileid". The server
                // answers in script data under the "profile" key.
                new LogEventRequest()
                .SetEventKey("getuserprofile")
                    .SetEventAttribute("profileid", profileId)
                    .Send((LogEventResponse success) =>
                    {
                        JSONObject updateData = new JSONObject(success.ScriptData.JSON, -2, false, false);
                        JSONObject profileData = updateData["profile"];

                        // A response without "profile" still counts as success and passes null, so
                        // callers must treat null as "not found" rather than as an error.
                        if (profileData == null)
                        {
                            Logger.Log(LOG_CATEGORY, "No player profile located");    
                            successCallback(null);
                        }
                        else
                        {
                            Logger.Log(LOG_CATEGORY, "Successfully retrieved profile " + profileData.ToString());
                            successCallback(profileData);
                        }

                    },
                    (LogEventResponse failure) =>
                    {
                        Logger.Log(LOG_CATEGORY, "Failed to retrieve profile");
                        // The failure callback receives the response's Errors as a string, not the
                        // fixed "Call failed" text used when Verify fails.
                        failureCallback(failure.Errors.ToString());
                    });
            });
        }

        public override void GetUserProfiles(StringList profileIds, Action<List<PlayerProfile>> successCallback, Action<string> failureCallback)
        {
            GameSparksManager.Verify((bool ret) =>
            {
                if (!ret)
                {
                    failureCallback("Call failed");
                    return;
                }

                var jsonObject = new JSONObject();
                foreach (string id in profileIds)
                {
                    // Every id is added under the same field name "profileIds". The whole object
                    // is then sent as one string attribute.
                    jsonObject.AddField("profileIds", id);
                }

                Logger.Log(LOG_CATEGORY, "Retrieving user profiles " + jsonObject.ToString());

                new LogEventRequest()
                    .SetEventKey("getProfiles")
                    .SetEventAttribute("profileIds", jsonObject.ToString())
                    .Send((LogEventResponse success) =>
                        {
                            JSONObject updateData = new JSONObject(success.ScriptData.JSON, -2, false, false);
                            JSONObject profileData = updateData["profiles"];

                            if (profileData == null)
                            {
                                Logger.Log(LOG_CATEGORY, "No player profiles located");    
                                successCallback(null);
                            }
                            else
                            {
                                List<PlayerProfile> playerProfiles = new List<PlayerProfile>();

                                // Each entry is passed to UpdateProfile with false, and the
                                // returned profiles are collected in the order the server listed
                                // them. An empty array yields an empty list rather than null.
                                foreach (JSONObject playerJson in profileData.list)
                                {
                                    PlayerProfile profile = PlayerProfileManager.UpdateProfile(playerJson, false);
                                    playerProfiles.Add(profile);
                                }

                                Logger.Log(LOG_CATEGORY, "Successfully retrieved profile " + profileData.ToString());
                                successCallback(playerProfiles);
                            }

                        },
                        (LogEventResponse failure) =>
                        {
                            Logger.Log(LOG_CATEGORY, "Failed to retrieve profile");
                            failureCallback(failure.Errors.ToString());
                        });
            });
        }
        #endregion
    }
}
