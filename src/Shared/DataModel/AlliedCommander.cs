/*
 * Represents another player's commander offered as an ally in battle. The constructor turns the
 * profile's leader unit into a PlayerUnitVO with its XP and battle stats. A commander without a
 * leader unit stays invalid. Two timestamps are compared against the server clock: the last-use
 * time decides whether the ally still pays currency, and the availability time decides whether it
 * can be picked. Static comparers order a list of allies by a chosen stat, with ties going to the
 * more recently active player.
 */
using System;
using Core;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
    public class AlliedCommander
    {
        public const string ALLIED_COMMANDER_UNIT_ID = "uAlly";

        public readonly PlayerProfile PlayerProfile;

        private long lastUsedTimestamp;
        private enum Types { NPC, Friend, NonFriend }
        /// <summary>
        /// Left unset, the enum default makes a new commander count as an NPC until IsFriend is
        /// assigned.
        /// </summary>
        private Types type;

        public PlayerUnitVO PlayerUnitVO;

        /// <summary>
        /// Tick zero lies before any server time, so a commander counts as available until
        /// Availability is set.
        /// </summary>
        private DateTime availability = new DateTime(0);

        public AlliedCommander(long lastUsedTimestamp, PlayerProfile playerProfile)
        {
            this.PlayerProfile = playerProfile;
            this.lastUsedTimestamp = lastUsedTimestamp;
            // With no leader unit, PlayerUnitVO stays null and IsValid reports false; the sort
            // comparers read PlayerUnitVO, so they need valid commanders.
            if (!string.IsNullOrEmpty(playerProfile.LeaderUnitId))
            {
                this.PlayerUnitVO = new PlayerUnitVO(ALLIED_COMMANDER_UNIT_ID, playerProfile.LeaderUnitId);
                this.PlayerUnitVO.SetXP(playerProfile.LeaderUnitXp);
                this.PlayerUnitVO.CreateBattleStatContainer();
            }
        }

        public bool IsFriend
        {
            get
            {
                return type == Types.Friend;
            }
            set
            {
                type = value ? Types.Friend : Types.NonFriend;
            }
        }
        public bool IsNPC
        {
            get
            {
                return type == Types.NPC;
            }
            set
            {
                if (value) { type = Types.NPC; }
                else if (type == Types.NPC) { type = Types.NonFriend; }
            }
        }

        public int CurrencyAward
        {
            get
            {
                // A commander used within the cooldown pays nothing; otherwise friends and
                // non-friends get their separate amounts from AlliedCommanderManager.
                if (Utilized) { return 0; }
                return IsFriend ? AlliedCommanderManager.FriendCurrencyReward : AlliedCommanderManager.NonFriendCurrencyReward;
            }
        }

        public long LastUsedTimestamp
        {
            set
            {
                lastUsedTimestamp = ServerTimestampManager.NowTimestamp;
            }
        }

        public bool Utilized
        {
            get
            {
                // Example: with a 60-minute cooldown and a last use 45 minutes ago, 45 < 60, so
                // the commander counts as utilized; at 60 minutes or more it no longer does.
                return (ServerTimestampManager.Now - LastUsedDateTime).TotalMinutes < AlliedCommanderManager.UtilizationCooldownMinutes;
            }
        }

        public DateTime LastUsedDateTime
        {
            get
            {
                return DateUtils.FromTimestamp(lastUsedTimestamp);
            }
        }

        public DateTime Availability
        {
            set
            {
                availability = value;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return ServerTimestampManager.Now >= availability;
            }
        }

        public bool IsValid
        {
            get
            {
                return this.PlayerUnitVO != null;
            }
        }

        #region Sorting
        public enum SortTypes { ATK, DEF, HP, RCV, UnitLevel, PlayerLevel, Active, LAST_BATTLE_ATTACKED_BY }

        /// <summary>
        /// Comparers return -1 when the first commander has the higher value, so List.Sort puts the
        /// highest first; equal values fall back to SortOnActive. Example: ATK 300 against 250
        /// gives -1, so the 300 commander sorts ahead.
        /// </summary>
        public static int SortOnATK(AlliedCommander a, AlliedCommander b)
        {
            PlayerUnitVO aVO = a.PlayerUnitVO, bVO = b.PlayerUnitVO;
            return aVO.AttackInt > bVO.AttackInt ? -1 :
                aVO.AttackInt == bVO.AttackInt ? SortOnActive(a, b) : 1;
        }
        public static int SortOnDEF(AlliedCommander a, AlliedCommander b)
        {
            PlayerUnitVO aVO = a.PlayerUnitVO, bVO = b.PlayerUnitVO;
            return aVO.DefenseInt > bVO.DefenseInt ? -1 :
                aVO.DefenseInt == bVO.DefenseInt ? SortOnActive(a, b) : 1;
        }
        public static int SortOnRCV(AlliedCommander a, AlliedCommander b)
        {
            PlayerUnitVO aVO = a.PlayerUnitVO, bVO = b.PlayerUnitVO;
            return aVO.RecoveryInt > bVO.RecoveryInt ? -1 :
                aVO.RecoveryInt == bVO.RecoveryInt ? SortOnActive(a, b) : 1;
        }
        public static int SortOnHP(AlliedCommander a, AlliedCommander b)
        {
            PlayerUnitVO aVO = a.PlayerUnitVO, bVO = b.PlayerUnitVO;
            return aVO.HPInt > bVO.HPInt ? -1 :
                aVO.HPInt == bVO.HPInt ? SortOnActive(a, b) : 1;
        }
        public static int SortOnUnitLevel(AlliedCommander a, AlliedCommander b)
        {
            PlayerUnitVO aVO = a.PlayerUnitVO, bVO = b.PlayerUnitVO;
            return aVO.Level > bVO.Level ? -1 :
                aVO.Level == bVO.Level ? SortOnActive(a, b) : 1;
        }
        public static int SortOnPlayerLevel(AlliedCommander a, AlliedCommander b)
        {
            PlayerProfile aProfile = a.PlayerProfile, bProfile = b.PlayerProfile;
            return aProfile.Level > bProfile.Level ? -1 :
                aProfile.Level == bProfile.Level ? SortOnActive(a, b) : 1;
        }
        /// <summary>
        /// The profile with the later LastPlayedTimeStamp sorts first.
        /// </summary>
        public static int SortOnActive(AlliedCommander a, AlliedCommander b)
        {
            PlayerProfile aProfile = a.PlayerProfile, bProfile = b.PlayerProfile;
            return aProfile.LastPlayedTimeStamp > bProfile.LastPlayedTimeStamp ? -1 :
                aProfile.LastPlayedTimeStamp < bProfile.LastPlayedTimeStamp ? 1 : 0;
        }
        #endregion
    }
}
