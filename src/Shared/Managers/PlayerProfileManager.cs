/*
 * Keeps every player profile built from server JSON in a map keyed by profile id, and remembers
 * which one is the local player. Callers push profile JSON through UpdateProfile and later read
 * profiles back by id or through CurrentPlayer.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Shared.Managers
{
    /// <summary>
    /// Keeps the loaded player profiles by id and the current player's profile.
    /// </summary>
    public static class PlayerProfileManager
    {
        private static PlayerProfile currentPlayer;
        private static Dictionary<string, PlayerProfile> playerProfileMap = new Dictionary<string, PlayerProfile>();

        /// <summary>
        /// Always builds a fresh profile from the JSON and returns it, even when it is not stored;
        /// an existing entry with a non-empty id is replaced, while a second profile with an empty
        /// id is not stored and the first one stays.
        /// </summary>
        public static PlayerProfile UpdateProfile(JSONObject playerProfileJson, bool isPlayer = false)
        {
            PlayerProfile profile = new PlayerProfile(playerProfileJson, false);

            if (!playerProfileMap.ContainsKey(profile.Id))
            {
                playerProfileMap.Add(profile.Id, profile);
            }
            else if (!string.IsNullOrEmpty(profile.Id))
            {
                playerProfileMap[profile.Id] = profile;
            }

            if (isPlayer)
            {
                // The current player is set from the new object whether or not it went into the
                // map.
                currentPlayer = profile;
            }

            return profile;
        }

        public static void LoadProfiles(StringList profileIds)
        {
        }

        public static PlayerProfile FindPlayerProfile(string playerProfileId)
        {
            PlayerProfile retVal = null;
            // TryGetValue leaves retVal as null when the id is unknown, so callers get null rather
            // than an exception.
            playerProfileMap.TryGetValue(playerProfileId, out retVal);

            return retVal;
        }

        public static PlayerProfile CurrentPlayer 
        {
            get { return currentPlayer; }
        }

    }
}
