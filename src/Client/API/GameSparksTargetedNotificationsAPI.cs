/*
 * Asks GameSparks to refresh targeted notifications through the "refreshTargetedNotifications"
 * event, after GameSparksManager.Verify succeeds. Both callbacks are optional. Success carries no
 * data, and failure receives either a fixed message, when Verify fails, or the serialized error
 * set, when the request fails.
 */
namespace Poker.Client.API
{
    using System;

    using Core;
    using Poker.Client.GameSparks;    
    using Poker.Shared.DataModel;

    using global::GameSparks.Api.Requests;
    using global::GameSparks.Api.Responses;

    public class GameSparksTargetedNotificationsAPI : TargetedNotificationsAPI
    {
        public GameSparksTargetedNotificationsAPI() : base()
        {
        }

        public override void RefreshTargetedNotifications(Action successCallback, Action<string> failureCallback)
        {
            GameSparksManager.Verify((bool ret) =>
                {
                    // When Verify yields false, no request is sent and only the fixed failure
                    // message is reported.
                    if (!ret)
                    {
                        if (failureCallback != null)
                        {
                            failureCallback("GameSparks refresh failed");
                        }
                        return;
                    }

                    new LogEventRequest()
                        .SetEventKey("refreshTargetedNotifications")
                        .Send((LogEventResponse success) =>
                        {
                            if (successCallback != null)
                            {
                                successCallback();
                            }
                        },
                            (LogEventResponse failure) =>
                        {
                            if (failureCallback != null)
                            {
                                // Errors are serialized through Storage.SerializeToString, so the
                                // caller receives a string rather than a JSON object.
                                failureCallback(Storage.SerializeToString(failure.Errors));
                            }
                        });
                });
        }
    }
}
