/*
 * Signs the player in through the GameSparks device authentication request and reports the outcome
 * to the caller through one of two callbacks.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using Poker.Client.API;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.API.Impl
{
    public class GameSparksAuthenticationAPI : Authentication
    {
        public const string LOG_CATEGORY = "Authentication GameSparks";
        
        public override void Authenticate(AuthenticationTypes authenticationType, Action<JSONObject> successCallback, Action<string> failureCallback)
        {
            switch(authenticationType)
            {
                // Device is the only authentication type handled, so any other value sends no
                // request and calls neither callback.
                case AuthenticationTypes.Device:
                    DeviceAuthenticationRequest deviceRequest = new DeviceAuthenticationRequest();
                    deviceRequest.Send(
                        (success) => {
                            successCallback(new JSONObject("{result:true}"));
                        }, (failure) => {
                            // The backend's error details are not passed on; the caller always
                            // receives the fixed string "failed".
                            failureCallback("failed");
                        }
                    );
                    break;
            }
        }
    }
}
