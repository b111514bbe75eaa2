/*
 * Requests runtime data from GameSparks with the "getRuntime" event, sending the client's latest
 * revision number, and passes the response JSON to the callback when one was given.
 */
namespace Poker.Client.API
{
    using System;
    using Core;
    using Poker.Client.Managers;
    using Poker.Shared.DataModel;
    using global::GameSparks.Api.Requests;
    using global::GameSparks.Api.Responses;

    public class GameSparksRuntimeAPI : RuntimeAPI
    {
        public GameSparksRuntimeAPI() :
            base()
        {}

        public override void GetRuntime(int latestRev, Action<JSONObject> callback)
        {
            var request = new LogEventRequest();
            request.SetEventKey("getRuntime");
            // The revision is sent as text. For example, latestRev 42 is sent as "42".
            request.SetEventAttribute("clientRev", latestRev.ToString());

            LogEvent(request, (response) =>
            {
                if (callback != null)
                {
                    callback(response);
                }
            }, (failure) =>
            {

            },
            true);
        }
    }
}
