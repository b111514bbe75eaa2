/*
 * Picks the allied commanders offered before a battle. Allies passed in through
 * UpdateAlliedCommanders are kept in alliedCommanders, while computer-controlled ones are loaded
 * separately into npcAlliedCommanders from a bundled data asset. GetSortedList builds the offer in
 * three tiers: every available friend, then non-friends up to a set total, then NPCs near the
 * player's level, but only if the list is still below the minimum. Counts and the level window are
 * read from GameSettings on each access, with built-in defaults.
 */
using System.Collections.Generic;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Shared.Managers
{
    public static class AlliedCommanderManager
    {
        public const string LOG_CATEGORY = "Allied Commander Manager";

        /// <summary>
        /// The NPC loader never adds to this list, so FindAlliedCommander and RemoveAlliedCommander
        /// do not see NPCs.
        /// </summary>
        private static AlliedCommanderList alliedCommanders = new AlliedCommanderList();
        private static AlliedCommanderList npcAlliedCommanders = new AlliedCommanderList();

        public static void LoadNPCAlliedCommanders()
        {
            // Clears only the NPC list, so reloading replaces the NPCs without touching the other
            // allies.
            Dispose();

            UnityEngine.TextAsset textAsset = AssetManager.GetObject("data_npc") as UnityEngine.TextAsset;
            if (textAsset == null)
            {
                Logger.LogWarning(LOG_CATEGORY, "Unable to locate NPC allied commanders");
                return;
            }

            JSONObject data = new JSONObject(textAsset.text);

            foreach (JSONObject playerJson in data["NPC"].list)
            {
                PlayerProfile profile = new PlayerProfile(playerJson, true);
                // Each NPC gets 0 as the first constructor argument and the IsNPC flag, which
                // AvailableNPCs filters on.
                AlliedCommander alliedCommander = new AlliedCommander(0, profile);
                alliedCommander.IsNPC = true;
                npcAlliedCommanders.Add(alliedCommander);
            }

            Logger.Log(LOG_CATEGORY, "Successfully loaded " + npcAlliedCommanders.Count + " NPC allied commanders");
        }

        public static void UpdateAlliedCommanders(AlliedCommanderList alliedCommanders, bool clearExisting = true)
        {
            // When clearExisting is false, the new entries are appended without a duplicate check,
            // so the same commander can appear twice.
            if (clearExisting)
            {
                AlliedCommanderManager.alliedCommanders.Clear();
            }
            AlliedCommanderManager.alliedCommanders.AddRange(alliedCommanders);
        }

        public static AlliedCommander FindAlliedCommander(string alliedCommanderId)
        {
            // Linear scan by profile id; returns the first match, or null.
            foreach (AlliedCommander ac in alliedCommanders)
            {
                if (ac.PlayerProfile.Id == alliedCommanderId)
                {
                    return ac;
                }
            }

            return null;
        }

        public static AlliedCommanderList GetSortedList(AlliedCommander.SortTypes sortType)
        {
            int playerLevel = PlayerModel.Instance.Level;

            // Set up final list
            AlliedCommanderList finalList = new AlliedCommanderList();

            // Check to see if we have at least the minimum in friends
            AlliedCommanderList friendList = AvailableFriends;
            // Friends are never capped. With more friends than TargetFriendCount plus
            // TargetNonFriendCount, all of them are added and no non-friends follow.
            finalList.AddRange(friendList);

            // Get all available non-friends
            AlliedCommanderList nonFriendList = AvailableNonFriends;
            if (nonFriendList.Count > 0)
            {
                // Non-friends fill the gap up to the combined target. With the defaults 5 + 3 = 8
                // and 6 friends, 2 are wanted; with 9 friends, Max clamps the number to 0. Min
                // then caps it by how many non-friends exist, and GetRange takes them in Active
                // sort order.
                int desiredNonFriendCount = System.Math.Max(0, TargetFriendCount + TargetNonFriendCount - finalList.Count);
                desiredNonFriendCount = System.Math.Min(nonFriendList.Count, desiredNonFriendCount);

                finalList.AddRange(nonFriendList.GetRange(0, desiredNonFriendCount));
            }

            // Check to see if we need to fill with NPCs
            if (finalList.Count < MinTotalCount)
            {
                // Fill with NPCs
                finalList.AddRange(GetMatchingAllies(playerLevel, MinTotalCount - finalList.Count, AvailableNPCs, MaxLevelDelta));

                // Fill with any allied commander (any available NPC should have at least 10 levels delta, 
                // but add this just to be safe if needed)
                if (finalList.Count == 0)
                {
                    // Reached only when no ally at all was found. It retries with the window
                    // widened one level at a time past MaxLevelDelta, and stops at the first
                    // non-empty result or when the delta reaches the player's level. Each retry
                    // scans again from ±1 inside GetMatchingAllies.
                    for (int i = AlliedCommanderManager.MaxLevelDelta + 1; (finalList.Count == 0) && (i < playerLevel); ++i )
                    {
                        finalList.AddRange(GetMatchingAllies(playerLevel, MinTotalCount - finalList.Count, AvailableNPCs, i));
                    }
                }
            }

            // NPCs were added above only when the total fell below MinTotalCount, and only enough
            // to reach it. For example, the default 3 with one real ally asks for 2 NPCs within
            // MaxLevelDelta levels. The list keeps tier order and can still be short or empty when
            // no NPC is close enough.
            return finalList;
        }

        /// <summary>
        /// Unlike GetSortedList, this includes friends that are not available, and sorts by the
        /// caller's sort type.
        /// </summary>
        public static AlliedCommanderList GetSortedFriendAllyList(AlliedCommander.SortTypes sortType)
        {
            AlliedCommanderList friendAllyList = new AlliedCommanderList();

            foreach (AlliedCommander alliedCommander in alliedCommanders)
            {
                if (alliedCommander.IsFriend)
                {
                    friendAllyList.Add(alliedCommander);
                }
            }

            friendAllyList.Sort(sortType);

            return friendAllyList;
        }

        /// <summary>
        /// Uses the same friend filter as GetSortedFriendAllyList but keeps the stored order.
        /// </summary>
        public static AlliedCommanderList GetFriendAlliedCommanders()
        {
            AlliedCommanderList friendAllyList = new AlliedCommanderList();

            foreach (AlliedCommander alliedCommander in alliedCommanders)
            {
                if (alliedCommander.IsFriend)
                {
                    friendAllyList.Add(alliedCommander);
                }
            }

            return friendAllyList;
        }

        public static void RemoveAlliedCommander( AlliedCommander alliedCommander )
        {
            alliedCommanders.Remove(alliedCommander);
        }

        public static AlliedCommanderList AlliedCommanders
        {
            get
            {
                // Returns the stored list itself, so callers that change it change the manager's
                // state.
                return alliedCommanders;
            }
        }

        public static AlliedCommanderList AvailableAlliedCommanders
        {
            get
            {
                AlliedCommanderList availableAllies = new AlliedCommanderList();
                foreach (AlliedCommander alliedCommander in alliedCommanders)
                {
                    if (alliedCommander.IsAvailable)
                    {
                        availableAllies.Add(alliedCommander);
                    }
                }
                return availableAllies;
            }
        }

        /// <summary>
        /// Widens a window around desiredLevel by one level per step, from ±1 to ±maxLevelDelta,
        /// and returns the first window that holds at least desiredAmt allies. At the last step it
        /// returns whatever that window holds, cut to desiredAmt. For example, at level 20 needing
        /// 2, with NPCs at 18 and 25: ±1 finds none, ±2 finds one, and ±5 finds both and returns
        /// them. A maxLevelDelta below 1 skips the loop and yields an empty list.
        /// </summary>
        private static AlliedCommanderList GetMatchingAllies(int desiredLevel, int desiredAmt, AlliedCommanderList allyList, int maxLevelDelta)
        {
            if ((allyList == null) || (allyList.Count == 0))
            {
                return new AlliedCommanderList();
            }

            for (int i = 1;i <= maxLevelDelta; ++i)
            {
                AlliedCommanderList availableInRange = GetAlliesInLevelRange(desiredLevel - i, desiredLevel + i, allyList);
                if (availableInRange.Count >= desiredAmt || (i >= maxLevelDelta))
                {
                    return new AlliedCommanderList(availableInRange.GetRange(0, (desiredAmt <= availableInRange.Count ? desiredAmt : availableInRange.Count)));
                }
            }

            return new AlliedCommanderList();
        }

        /// <summary>
        /// Both bounds are inclusive and input order is kept, so the source's Active sort decides
        /// which allies GetRange keeps.
        /// </summary>
        private static AlliedCommanderList GetAlliesInLevelRange(int minLevel, int maxLevel, AlliedCommanderList sortedAllyList)
        {
            AlliedCommanderList alliesInRange = new AlliedCommanderList();
            for (int i = 0; i < sortedAllyList.Count; ++i)
            {
                if ((sortedAllyList[i].PlayerProfile.Level >= minLevel) && (sortedAllyList[i].PlayerProfile.Level <= maxLevel))
                {
                    alliesInRange.Add(sortedAllyList[i]);
                }
            }
            return alliesInRange;
        }

        /// <summary>
        /// Friends from the available set, sorted by the Active sort type; NPC status is not
        /// checked here.
        /// </summary>
        private static AlliedCommanderList AvailableFriends
        {
            get
            {
                AlliedCommanderList availableFriends = new AlliedCommanderList();
                foreach (AlliedCommander alliedCommander in AvailableAlliedCommanders)
                {
                    if (alliedCommander.IsFriend)
                    {
                        availableFriends.Add(alliedCommander);
                    }
                }
                availableFriends.Sort(AlliedCommander.SortTypes.Active);
                return availableFriends;
            }
        }

        private static AlliedCommanderList AvailableNonFriends
        {
            get
            {
                AlliedCommanderList availableNonFriends = new AlliedCommanderList();
                foreach (AlliedCommander alliedCommander in AvailableAlliedCommanders)
                {
                    if (!alliedCommander.IsFriend && !alliedCommander.IsNPC)
                    {
                        availableNonFriends.Add(alliedCommander);
                    }
                }
                availableNonFriends.Sort(AlliedCommander.SortTypes.Active);
                return availableNonFriends;
            }
        }

        /// <summary>
        /// Reads the separately loaded NPC list, not alliedCommanders. The IsNPC check passes for
        /// everything LoadNPCAlliedCommanders added.
        /// </summary>
        private static AlliedCommanderList AvailableNPCs
        {
            get
            {
                AlliedCommanderList availableNPCs = new AlliedCommanderList();
                foreach (AlliedCommander alliedCommander in npcAlliedCommanders)
                {
                    if (alliedCommander.IsNPC)
                    {
                        availableNPCs.Add(alliedCommander);
                    }
                }
                availableNPCs.Sort(AlliedCommander.SortTypes.Active);
                return availableNPCs;
            }
        }

        public static void Dispose()
        {
            npcAlliedCommanders.Clear();
        }

        /// <summary>
        /// Read from GameSettings on every access, so a changed setting applies to the next
        /// selection; 5 is the default passed in.
        /// </summary>
        public static int TargetFriendCount
        {
            get
            {
                return GameSettings.GetInt( "AlliedCommanderSettings", "selection_target_friend_count", 5 );
            }
        }
        
        public static int TargetNonFriendCount
        {
            get
            {
                return GameSettings.GetInt( "AlliedCommanderSettings", "selection_target_non_friend_count", 3 );
            }
        }

        public static int MinTotalCount
        {
            get
            {
                return GameSettings.GetInt("AlliedCommanderSettings", "selection_min_total_count", 3);
            }
        }

        public static int MaxLevelDelta
        {
            get
            {
                return GameSettings.GetInt("AlliedCommanderSettings", "maximum_level_delta", 10);
            }
        }

        public static int UtilizationCooldownMinutes
        {
            get
            {
                return GameSettings.GetInt("AlliedCommanderSettings", "utilization_cooldown_minutes", 3);
            }
        }

        public static int FriendCurrencyReward
        {
            get
            {
                return GameSettings.GetInt("AlliedCommanderSettings", "friend_currency_reward", 20);
            }
        }

        public static int NonFriendCurrencyReward
        {
            get
            {
                return GameSettings.GetInt("AlliedCommanderSettings", "non_friend_currency_reward", 5);
            }
        }
    }
}
