/*
 * Sends PvP battle and event requests to GameSparks through the inherited LogEvent helper. Each
 * method builds a LogEventRequest with an event key and passes a success handler that receives the
 * response JSON and a failure handler that receives a string. StartPvPBattle refreshes the server
 * time and the stored PvP energy, then hands the cached match profile to the caller before
 * clearing it. EndPvPBattle packs the battle results into one attribute. GetPvPEvent builds a
 * PvPEvent from "data", and CompletePvPEvent reduces the outcome to a bool.
 */
namespace Poker.Client.API
{
    using System;

    using Core;
    using Poker.Shared;
    using Poker.Shared.DataModel;
    using Poker.Shared.Managers;

    using global::GameSparks.Api.Requests;

    public class GameSparksPvPAPI : PvPAPI
    {
        public GameSparksPvPAPI() : base()
        {}

        public override void StartPvPBattle(SuccessCallback successCallback, FailureCallback failureCallback)
        {
            var request = new LogEventRequest();
            request.SetEventKey("StartPvPBattle");

            // When "pvpEnergy" is missing from the response, the current LastServerPvPEnergyValue
            // is passed as the fallback, so the stored energy is left as it was.
            LogEvent(request, (responseJson) => {
                // update server timestamp
                ServerTimestampManager.Update(responseJson);

                // update energy value
                PlayerModel.Instance.LastServerPvPEnergyValue = Core.JSONUtils.Float(
                    responseJson,
                    "pvpEnergy",
                    PlayerModel.Instance.LastServerPvPEnergyValue);
                // ServerTimestampManager.Update has already run for this response, so the energy
                // timestamp matches the server time just received.
                PlayerModel.Instance.LastServerPvPEnergyTimestamp = ServerTimestampManager.NowTimestamp.ToString();

                if (successCallback != null)
                {
                    // The match profile is read here, before ClearCachedMatchProfile runs below.
                    // Reversing the two steps would hand the callback the cleared profile.
                    successCallback.Invoke(responseJson, MatchmakingManager.CurrentMatchProfile);
                }

                // clear the cached match profile
                MatchmakingManager.ClearCachedMatchProfile();
            }, (responseString) => {
                if (failureCallback != null)
                {
                    failureCallback.Invoke(responseString);
                }
            }, true);
        }

        public override void EndPvPBattle(BattleResultVO battleResultVO, SuccessCallback successCallback, FailureCallback failureCallback)
        {
            var request = new LogEventRequest();
            request.SetEventKey("EndPvPBattle");

            var battleResults = new JSONObject();
            // Values are sent as strings. For example, a won battle becomes "True" and 150 xp
            // becomes "150" under C# ToString.
            battleResults.AddField("wonBattle", battleResultVO.WonBattle.ToString());
            battleResults.AddField("xpEarned", battleResultVO.XpEarned.ToString());
            battleResults.AddField("softCurrencyEarned", battleResultVO.CoinsEarned.ToString());
            battleResults.AddField("wavesDefeated", battleResultVO.WavesDefeated.ToString());
            battleResults.AddField("enemiesDefeated", battleResultVO.EnemiesDefeated.ToString());
            // All five results travel as one serialized JSON string in the "battleResults"
            // attribute.
            request.SetEventAttribute("battleResults", battleResults.ToString());

            LogEvent(request, (responseJson) => {
                if (successCallback != null)
                {
                    // An ended battle has no match profile to report, so null is passed in its
                    // place.
                    successCallback.Invoke(responseJson, null);
                }
            }, (responseString) => {
                if (failureCallback != null)
                {
                    failureCallback.Invoke(responseString);
                }
            }, true);
        }

        public override void GetPvPEvent(Action<PvPEvent> successCallback, PvPAPI.FailureCallback failureCallback)
        {
            var request = new LogEventRequest();
            request.SetEventKey("getPvPEventV2");

            LogEvent(request, (responseJson) =>
            {
                // update server timestamp
                ServerTimestampManager.Update(responseJson);

                // Without a "data" field the success callback still runs, but it receives null
                // instead of a PvPEvent.
                PvPEvent result = null;
                if (responseJson.HasField("data"))
                {
                    result = new PvPEvent(responseJson["data"], false);
                }

                if (successCallback != null)
                {
                    successCallback(result);
                }
            }, (responseString) =>
            {
                if (failureCallback != null)
                {
                    failureCallback(responseString);
                }
            }, true);
        }

        public override void CompletePvPEvent(Action<bool> callback)
        {
            var request = new LogEventRequest();
            request.SetEventKey("completePvPEvent");

            LogEvent(request, (responseJson) =>
            {
                // The response content is ignored. Only whether the request succeeded reaches the
                // caller, as true or false.
                if (callback != null)
                {
                    callback(true);
                }
            }, (responseString) =>
            {
                if (callback != null)
                {
                    callback(false);
                }
            }, true);
        }
    }
}
