namespace Poker.Client.API.Impl
{
    using System;
    using Core;
    using Poker.Client.GameSparks;
    using global::GameSparks.Api.Requests;
    using global::GameSparks.Api.Responses;
    using Poker.Shared.DataModel;

    /// <summary>
    /// A concrete GameSparks implementation for the player currency tracker.
    /// </summary>
    public class GameSparksPlayerCurrencyTrackerAPI : PlayerCurrencyTrackerAPI
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Poker.Client.API.Impl.GameSparksPlayerCurrencyTrackerAPI"/> class.
        /// </summary>
        public GameSparksPlayerCurrencyTrackerAPI()
        {}

        /// <summary>
        /// Save currency tracker.
        /// </summary>
        /// <param name="successCallback">Success callback.</param>
        /// <param name="failureCallback">Failure callback.</param>
        public override void SaveCurrencyTracker(Action<JSONObject> successCallback, Action<string> failureCallback)
        {
            string tracker = Core.JSON.JSONSerializer.Serialize(PlayerModel.Instance.CurrencyTracker);

            if (String.IsNullOrEmpty(tracker))
            {
                if (failureCallback != null)
                {
                    failureCallback("invalid data");
                }
                return;
            }

            var eventRequest = new LogEventRequest();
            eventRequest.SetEventKey("updateCurrencyTracker");
            eventRequest.SetEventAttribute("trackerData", tracker);

            this.LogEvent(eventRequest, successCallback, failureCallback);
        }
    }
}
