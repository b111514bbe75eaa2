/*
 * Checks named, data-driven conditions against the local player's state, such as currency amounts,
 * energy, level, XP, inventory size, play dates, missions and money spent. Init loads requirement
 * definitions from a bundled JSON text asset into a map by id and collects them into groups by
 * their group id; CheckRequirement looks up one definition, reads the matching value from
 * PlayerModel, parses the definition's value string into a matching type and compares the two with
 * the definition's operator. Groups pass only when every member passes, and Check accepts either a
 * group id or a single requirement id. Init must run before any check; until then, and after
 * Dispose, every check returns false with a warning.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Shared.Managers
{
    public static class PlayerRequirementManager
    {
        private const string LOG_CATEGORY = "Player Requirement Manager";

        /// <summary>
        /// These strings must match the requirement type text in the JSON exactly; a type with no
        /// matching case reaches the default branch and fails.
        /// </summary>
        public const string RT_LastDateTimePlayed = "LastDateTimePlayed";
        public const string RT_TimeSincePlayed = "TimeSincePlayed";
        public const string RT_CurrentDateTime = "CurrentDateTime";
        public const string RT_HardCurrencyValue = "HardCurrencyValue";
        public const string RT_SoftCurrencyValue = "SoftCurrencyValue";
        public const string RT_SocialCurrencyValue = "SocialCurrencyValue";
        public const string RT_EnergyValue = "EnergyValue";
        public const string RT_MaxEnergyValue = "MaxEnergyValue";
        public const string RT_EnergyIsFull = "EnergyIsFull";
        public const string RT_XPValue = "XPValue";
        public const string RT_Level = "Level";
        public const string RT_CardsInInventory = "CardsInInventory";
        public const string RT_InventoryMaxLimit = "InventoryMaxLimit";
        public const string RT_InventoryIsFull = "InventoryIsFull";
        public const string RT_PlayerBlobVersion = "PlayerBlobVersion";
        public const string RT_HasCompletedMission = "HasCompletedMission";
        public const string RT_HasSpentDollarAmount = "HasSpentDollarAmount";

        /// <summary>
        /// Requirement definitions by id; ids are unique here because Init skips duplicates,
        /// keeping the first one.
        /// </summary>
        private static Dictionary<string, PlayerRequirementDef> playerReqDefMap = new Dictionary<string, PlayerRequirementDef>();
        /// <summary>
        /// Group id to the ids of its member requirements, in the order they appear in the JSON; a
        /// group exists only once at least one requirement names it, so no group list is empty.
        /// </summary>
        private static Dictionary<string, StringList> playerReqGroupMap = new Dictionary<string, StringList>();

        public static void Init(UnityEngine.Object data)
        {
            // Clearing both maps first means a second Init replaces the earlier data instead of
            // merging with it or failing on duplicate ids.
            Dispose();

            TextAsset textAsset = data as TextAsset;

            if (textAsset == null)
            {
                Logger.LogError(LOG_CATEGORY, "Unable to locate Player Requirements JSON");
                return;
            }

            JSONObject json = new JSONObject(textAsset.text);

            if (json == null)
            {
                Logger.LogError(LOG_CATEGORY, "layer Requirements JSON data is null");
                return;
            }

            JSONObject reqData = json["Requirements"];

            // A requirement with a missing or empty id, or an id already loaded, is logged and
            // skipped, so the rest of the file still loads.
            foreach (JSONObject obj in reqData.list)
            {
                string ID = JSONUtils.String(obj, "id", string.Empty);

                if (string.IsNullOrEmpty(ID))
                {
                    Logger.LogError(LOG_CATEGORY, "Requirement ID is null or empty!");
                    continue;
                }

                if (playerReqDefMap.ContainsKey(ID))
                {
                    Logger.LogError(LOG_CATEGORY, "Map already contains Player Requirement with the id: " + ID);
                    continue;
                }

                PlayerRequirementDef def = new PlayerRequirementDef(obj);

                playerReqDefMap.Add(ID, def);

                // Requirements with no group id can be checked only on their own, by id.
                if (!string.IsNullOrEmpty(def.GroupID))
                {
                    if (!playerReqGroupMap.ContainsKey(def.GroupID))
                    {
                        playerReqGroupMap.Add(def.GroupID, new StringList());
                    }

                    playerReqGroupMap[def.GroupID].Add(def.ID);
                }
            }
        }

        /// <summary>
        /// Returns false with a warning for an unknown id. Otherwise the switch reads the player
        /// value for the definition's type and parses the value string to a matching type (int,
        /// DateTime, bool or float); a value string that does not parse throws a FormatException
        /// from the .NET Parse method. compareA holds the player-side value only for the optional
        /// log line.
        /// </summary>
        public static bool CheckRequirement(string playerRequirementID, bool logResult = false)
        {
            if (!playerReqDefMap.ContainsKey(playerRequirementID))
            {
                Logger.LogWarning(LOG_CATEGORY, "Player Requirement Def with ID: " + playerRequirementID + " does not exist!");
                return false;
            }

            PlayerRequirementDef playerReqDef = playerReqDefMap[playerRequirementID];

            bool result = false;
            IComparable compareA = null;

            switch (playerReqDef.RequirementType)
            {
                case RT_LastDateTimePlayed:
                    {
                        compareA = DateUtils.FromTimestamp(PlayerModel.Instance.LastPlayedTimestamp);
                        result = CheckValues(compareA, playerReqDef.Operator, DateTime.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_TimeSincePlayed:
                    {
                        // Get the Date/Time since the player was last logged in
                        DateTime lastPlayed = DateUtils.FromTimestamp(PlayerModel.Instance.LastPlayedTimestamp);
                        // Whole minutes since the last play, cut down toward zero by the int cast
                        // and never below zero; for example a last play 90.7 minutes before server
                        // time gives 90, and a timestamp after the server time gives 0.
                        int minutesSince = Mathf.Max(0, (int)ServerTimestampManager.Now.Subtract(lastPlayed).TotalMinutes);

                        compareA = minutesSince;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_CurrentDateTime:
                    {
                        compareA = ServerTimestampManager.Now;
                        result = CheckValues(compareA, playerReqDef.Operator, DateTime.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_HardCurrencyValue:
                    {
                        compareA = PlayerModel.Instance.HardCurrency;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_SoftCurrencyValue:
                    {
                        compareA = PlayerModel.Instance.SoftCurrency;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }
                    
                case RT_SocialCurrencyValue:
                    {
                        compareA = PlayerModel.Instance.SocialCurrency;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_EnergyValue:
                    {
                        compareA = PlayerModel.Instance.IntEnergy;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_MaxEnergyValue:
                    {
                        compareA = PlayerModel.Instance.MaxEnergy;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_InventoryIsFull:
                    {
                        // The bool is computed here and then compared with the parsed "true" or
                        // "false" through the operator; for example 50 cards against a limit of 50
                        // gives true.
                        compareA = PlayerModel.Instance.Inventory.UnitCount >= PlayerModel.Instance.InventoryLimit;
                        result = CheckValues(compareA, playerReqDef.Operator, bool.Parse(playerReqDef.Value));
                        break;
                    }
                    
                case RT_XPValue:
                    {
                        compareA = PlayerModel.Instance.XP;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }
                case RT_Level:
                    {
                        compareA = PlayerModel.Instance.Level;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_CardsInInventory:
                    {
                        compareA = PlayerModel.Instance.Inventory.UnitCount;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }

                case RT_InventoryMaxLimit:
                    {
                        compareA = PlayerModel.Instance.InventoryLimit;
                        result = CheckValues(compareA, playerReqDef.Operator, int.Parse(playerReqDef.Value));
                        break;
                    }
                case RT_EnergyIsFull:
                    {
                        compareA = PlayerModel.Instance.IntEnergy >= PlayerModel.Instance.MaxEnergy;
                        result = CheckValues(compareA, playerReqDef.Operator, bool.Parse(playerReqDef.Value));
                        break;
                    }
                    
                case RT_PlayerBlobVersion:
                    {
                        compareA = PlayerModel.Instance.CurrentVersion;
                        // The value string is passed through unparsed, so this comparison works on
                        // whatever type CurrentVersion has against a string.
                        result = CheckValues(compareA, playerReqDef.Operator, playerReqDef.Value);
                        break;
                    }
                    
                case RT_HasCompletedMission:
                    {
                        // The operator is ignored here; the value string is the mission id, and
                        // compareA stays null, so the log line shows an empty value.
                        result = PlayerModel.Instance.HasBeatenBattlefield(playerReqDef.Value);
                        break;
                    }

                case RT_HasSpentDollarAmount:
                    {
                        // Compares the amount of the IAP currency type recorded as received with
                        // the value parsed as a float; compareA is not set, so the log line shows
                        // an empty value for it.
                        result = CheckValues(PlayerModel.Instance.CurrencyTracker.GetReceived(PlayerModel.CurrencyTypes.IAP), playerReqDef.Operator, float.Parse(playerReqDef.Value));
                        break;
                    }

                default:
                    {
                        // Marks the log line for an unhandled type; the check always fails.
                        compareA = "VALUE_NOT_FOUND";
                        result = false;
                        Logger.LogError(LOG_CATEGORY, string.Format("Requirement Type {0} was not handled!", playerReqDef.RequirementType));
                        break;
                    }
            }

            if (logResult)
            {
                Logger.Log(LOG_CATEGORY, string.Format("CheckRequirement {0}: [{1}] {2} [{3}] {4} == {5}", 
                                                        playerReqDef.ID,
                                                        playerReqDef.RequirementType,
                                                        Convert.ToString(compareA),
                                                        playerReqDef.Operator,
                                                        playerReqDef.Value,
                                                        result.ToString()));
            }

            return result;
        }

        /// <summary>
        /// Passes the comparison on to ComparisonUtils, which decides how the operator string is
        /// read.
        /// </summary>
        public static bool CheckValues(IComparable value1, string operatorType, IComparable value2)
        {
            return ComparisonUtils.CompareValues(value1, operatorType, value2);
        }

        /// <summary>
        /// Passes only when every member requirement passes; unknown group ids log a warning and
        /// fail.
        /// </summary>
        public static bool CheckRequirementGroup(string playerRequirementGroupID, bool logResult = false)
        {
            if (!playerReqGroupMap.ContainsKey(playerRequirementGroupID))
            {
                Logger.LogWarning(LOG_CATEGORY, "Player Requirement Group with ID: " + playerRequirementGroupID + " does not exist!");
                return false;
            }

            if (logResult)
            {
                Logger.Log(LOG_CATEGORY, "CheckRequirementGroup " + playerRequirementGroupID + " :");
            }

            // Stops at the first failing requirement, so later members are neither evaluated nor
            // logged.
            foreach (string requirementID in playerReqGroupMap[playerRequirementGroupID])
            {
                if (!CheckRequirement(requirementID, logResult))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Check a group or an entry.
        /// For now, not logging results of check.
        /// </summary>
        /// <param name="groupOrEntryID"></param>
        /// <returns></returns>
        public static bool Check(string groupOrEntryID)
        {
            // The group is tried first; if it fails, or the id is not a group, the same id is
            // checked as a single requirement. So a plain requirement id always logs a "group does
            // not exist" warning first, and an id used by both a group and a requirement passes
            // when either one passes.
            return CheckRequirementGroup(groupOrEntryID) || CheckRequirement(groupOrEntryID);
        }

        public static void Dispose()
        {
            playerReqGroupMap.Clear();
            playerReqDefMap.Clear();
        }

        /// <summary>
        /// Returns null for an unknown id rather than throwing.
        /// </summary>
        public static PlayerRequirementDef GetRequirementDef(string requirementId)
        {
            PlayerRequirementDef retVal = null;

            if (playerReqDefMap.TryGetValue(requirementId, out retVal))
            {
                return retVal;
            }

            return null;
        }
        
        /// <summary>
        /// Returns an empty string for an unknown id, so callers cannot tell a missing requirement
        /// from one whose value is empty.
        /// </summary>
        public static string GetRequirementValue(string requirementId)
        {
            PlayerRequirementDef def;
            if (playerReqDefMap.TryGetValue(requirementId, out def))
                return def.Value;

            return string.Empty;
        }

        /// <summary>
        /// De-bug method to spew all outcomes of all Requirements
        /// </summary>
        public static void TestAllRequirements()
        {
            // Checks every loaded requirement with logging on, so each outcome is written to the
            // log.
            foreach (PlayerRequirementDef reqDef in playerReqDefMap.Values)
            {
                CheckRequirement(reqDef.ID, true);
            }
        }

        /// <summary>
        /// De-bug method to spew all outcomes of all Requirement Groups
        /// </summary>
        public static void TestAllRequirementGroups()
        {
            // Logs every group's checks, each one stopping at its first failing member.
            foreach (string reqGroupId in playerReqGroupMap.Keys)
            {
                CheckRequirementGroup(reqGroupId, true);
            }
        }
    }
}
