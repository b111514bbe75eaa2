/*
 * Loads and saves player data through GameSparks events. Most methods go through the inherited
 * LogEvent helper. LoadUserData fetches "getUserData" and spreads its script data across
 * PlayerModel, PlayerProfileManager, the activity log, the autoplay tracker, currency, FTUE data,
 * the stored push token and the PvP fortress, then returns only the "userData" part. SaveUserData
 * refuses to send an invalid model and otherwise sends the serialized model and currency. FTUE
 * saving, data deletion and the last-played timestamp use their own events, and the timestamp
 * update runs its own Verify and Send.
 */
namespace Poker.Client.API.Impl 
{
    using System;
    using Core;
    using Poker.Client.GameSparks;
    using Poker.Client.FTUE;
    using global::GameSparks.Api.Requests;
    using global::GameSparks.Api.Responses;
    using Poker.Shared.DataModel;
    using Poker.Shared.Managers;
    using Poker.Shared;

    /// <summary>
    /// A concrete GameSparks implementation for client/server player data communication.
    /// </summary>
    public class GameSparksStorageAPI : StorageAPI
    {
        public const string LOG_CATEGORY = "GameSparks Storage";

        /// <summary>
        /// Initializes a new instance of the <see cref="Poker.Client.API.Impl.GameSparksStorageAPI"/> class.
        /// </summary>
        public GameSparksStorageAPI()
        {}

        /// <summary>
        /// Loads user data.
        /// </summary>
        /// <param name="successCallback">Success callback.</param>
        public override void LoadUserData(Action<JSONObject> successCallback)
        {
            Logger.Log(LOG_CATEGORY, "Loading player data");

            var eventRequest = new LogEventRequest();
            eventRequest.SetEventKey("getUserData");

            // A null failure handler is passed, so load failures never reach successCallback and
            // go to whatever handling LogEvent itself performs.
            LogEvent(eventRequest, (scriptDataJson) =>
                { 
                    Logger.Log("Loaded User Data: " + scriptDataJson.ToString());

                    PlayerModel.Deserialize(scriptDataJson["userData"]);
                    
                    // The user status falls back to "none" when the response has no "userStatus".
                    PlayerModel.Instance.SetUserStatus(JSONUtils.String(scriptDataJson, "userStatus", "none"));

                    PlayerProfileManager.UpdateProfile(scriptDataJson["userProfile"], true);

                    PlayerActivityLog.Init(scriptDataJson["activityLog"]);

                    PlayerAutoplayTracker.Init(scriptDataJson["autobattleData"]);

                    // deserialize currency, passing in the currency field to update it in instance
                    Core.JSON.JSONSerializer.Deserialize(scriptDataJson["playerCurrency"], PlayerModel.Instance.Currency);

                    // save in .Load so it is ready ASAP
                    FTUEManager.LoadFTUEEvents(scriptDataJson["ftueData"]);

                    JSONObject pushRegArray = Core.JSONUtils.Json(scriptDataJson, "pushRegistrations");

                    // Only the first entry in "pushRegistrations" is used. A missing array, an
                    // empty array or an empty pushId leaves the locally stored token unchanged.
                    if (pushRegArray != null && pushRegArray.Count > 0)
                    {
                        string pushToken = Core.JSONUtils.String(pushRegArray[0], "pushId", string.Empty);

                        if (!string.IsNullOrEmpty(pushToken))
                        {
                            GameSparksNotificationSettingsAPI.SetNotificationToken(pushToken);
                        }
                    }

                    // The fortress is deserialized only when the field exists and is non-null.
                    // Otherwise the model's current fortress is kept.
                    if (scriptDataJson.HasField("pvpFortress") && scriptDataJson["pvpFortress"] != null)
                    {
                        PlayerModel.Instance.DeserializeFortress(scriptDataJson["pvpFortress"]);
                    }

                    if (successCallback != null)
                    {
                        // The callback receives only the "userData" subtree, not the full script
                        // data.
                        successCallback(scriptDataJson["userData"]);
                    }
                }, null, true);
        }

        public override void SaveUserData(Action<JSONObject> successCallback, bool critical)
        {
            // A null or invalid model is reported through HandleCriticalFailure and nothing is
            // sent. successCallback is not called in that case.
            if (PlayerModel.Instance == null || !PlayerModel.Instance.IsValid)
            {
                HandleCriticalFailure(null, "Player model is not valid");
                return;
            }

            var eventRequest = new LogEventRequest();
            eventRequest.SetEventKey("setUserData");

            // serialize user data to flat text blob
            string serializedData = PlayerModel.Serialize();
            eventRequest.SetEventAttribute("userData", serializedData);

            // serialize currency
            string currencyData = Core.JSON.JSONSerializer.Serialize(PlayerModel.Instance.Currency);
            eventRequest.SetEventAttribute("playerCurrency", currencyData);
       
            Logger.Log(LOG_CATEGORY, "Saving player data");
            Logger.Log(LOG_CATEGORY, serializedData);

            // The critical flag is passed through to LogEvent, and no failure handler is given.
            this.LogEvent(eventRequest, successCallback, null, critical);
        }

        /// <inheritdoc />
        public override void SaveFTUEData(
            JSONObject ftueData, 
            Action<JSONObject> successCallback, 
            Action<string> failureCallback)
        {
            // Null FTUE data is rejected locally with "Data is null", before any request is built.
            if (ftueData == null)
            {
                if (failureCallback != null)
                {
                    failureCallback("Data is null");
                }
                return;
            }

            var eventRequest = new LogEventRequest();
            eventRequest.SetEventKey("setFTUEData");
            eventRequest.SetEventAttribute("ftueData", ftueData.ToString());

            Logger.Log(LOG_CATEGORY, "Saving ftue data");
            Logger.Log(LOG_CATEGORY, ftueData.ToString());

            this.LogEvent(eventRequest, successCallback, failureCallback);
        }

        /// <summary>
        /// Deletes the saved user data.
        /// </summary>
        /// <param name="successCallback">Success callback.</param>
        /// <param name="failureCallback">Failure callback.</param>
        public override void DeleteUserData(Action<JSONObject> successCallback, Action<string> failureCallback)
        {
            var eventRequest = new LogEventRequest();
            eventRequest.SetEventKey("deleteUserData");

            this.LogEvent(eventRequest, successCallback, failureCallback);
        }

        /// <summary>
        /// Update the last played timestamp to the current server timestamp.
        /// </summary>
        public override void UpdateLastPlayedTimestamp()
        {
            // The timestamp is captured before Verify runs, so the value sent reflects the moment
            // of this call, not the moment verification finishes.
            string timestamp = ServerTimestampManager.ServerTimestamp.ToString();

            GameSparksManager.Verify((bool ret) =>
                {
                    if (!ret)
                    {
                        Logger.LogError("Failed to update last played timestamp");
                        return;
                    }

                    // Outcomes are only logged. No callback reports success or failure to the
                    // caller.
                    new LogEventRequest()
                        .SetEventKey("updateLastPlayedTimestamp")
                        .SetEventAttribute("lastPlayedTimestamp", timestamp)
                        .Send((LogEventResponse responseSuccess) =>
                        {
                            // nothing to do
                        },
                        (LogEventResponse responseFailure) =>
                        {
                            Logger.LogError("Failed to update last played timestamp");
                        });
                });
        }
    }
}
