/*
 * Finds an opponent for a player-versus-player match through MatchmakingAPI and caches the profile
 * it returns. FindMatch either returns the cached profile at once or starts a request and returns
 * null, and the outcome then arrives through exactly one of the two stored callbacks. Only one
 * pair of callbacks is held at a time, so a new request replaces the callers of any request still
 * waiting.
 */
using Poker.Client.API;
using Poker.Shared.DataModel;
using System;
using GameSparks.Api.Responses;

namespace Poker.Shared.Managers
{
    public static class MatchmakingManager
    {
        private const string LOG_CATEGORY = "Matchmaking Manager";

        private static Action<PlayerProfile> matchFoundCallback;
        private static Action<string> matchNotFoundCallback;

        private static PlayerProfile currentMatchProfile = null;

        public static PlayerProfile FindMatch(Action<PlayerProfile> successCallback, Action<string> failureCallback, bool skipped)
        {
            // A cached profile is returned synchronously and no callback is called; passing
            // skipped forces a new search even when a profile is cached.
            if(!skipped && currentMatchProfile != null)
            {
                return currentMatchProfile;
            }

            matchFoundCallback = successCallback;
            matchNotFoundCallback = failureCallback;
            MatchmakingAPI.Instance.FindMatches(OnMatchFound, OnFailedToFindMatch, skipped);
            return null;
        }

        private static void OnMatchFound(PlayerProfile matchProfile)
        {
            if(matchProfile == null) {
                Core.Logger.LogWarning (LOG_CATEGORY, "Failed to find a match.");
            } else {
                Core.Logger.Log (LOG_CATEGORY, "Found Match: " + matchProfile.ToString());
            }
            // A null result is still cached and passed to the success callback, not to the failure
            // one.
            currentMatchProfile = matchProfile;
            CallSuccessCallback(matchProfile);
        }

        private static void OnFailedToFindMatch(string result)
        {
            Core.Logger.LogWarning(LOG_CATEGORY, "There was a problem finding matches: " + result);
            CallFailureCallback(result);
        }

        private static void CallSuccessCallback(PlayerProfile profile)
        {
            // Each outcome clears the other callback, and the callback is cleared before it is
            // called, so it can call FindMatch again and register new callbacks without them being
            // wiped.
            matchNotFoundCallback = null;
            if(matchFoundCallback != null) {
                var tmp = matchFoundCallback;
                matchFoundCallback = null;
                tmp (profile);
            }
        }

        private static void CallFailureCallback(string error)
        {
            matchFoundCallback = null;
            if(matchNotFoundCallback != null) {
                var tmp = matchNotFoundCallback;
                matchNotFoundCallback = null;
                tmp (error);
            }
        }

        public static void ClearCallback()
        {
            // Only the success callback is cleared; a failure callback already stored will still
            // be called.
            matchFoundCallback = null;
        }

        public static void ClearCachedMatchProfile()
        {
            currentMatchProfile = null;
        }

        public static PlayerProfile CurrentMatchProfile
        {
            get { return currentMatchProfile; }
        }
    }
}
