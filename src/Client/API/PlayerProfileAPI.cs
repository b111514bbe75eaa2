/*
 * Backend contract for renaming the player and reading other players' profiles, either one as raw
 * JSON or several as parsed PlayerProfile objects, reached through an eagerly built GameSparks
 * Instance.
 */
using Poker.Shared.DataModel;
using System;
using System.Collections.Generic;

namespace Poker.Client.API
{
    public abstract class PlayerProfileAPI
    {
        public static PlayerProfileAPI Instance = new GameSparksPlayerProfileAPI();

        protected PlayerProfileAPI()
        {
        }

        public abstract void SetPlayerName(String playerName, Action<bool> callback);

        public abstract void GetUserProfile(String profileId, Action<JSONObject> successCallback, Action<String> failureCallback);

        public abstract void GetUserProfiles(StringList profileIds, Action<List<PlayerProfile>> successCallback, Action<String> failureCallback);
    }
}
