/*
 * Decides whether a chip-mastery definition can be offered. It checks the feature flag and
 * tutorial progress, parses the reward type string, and validates the numeric fields and the
 * player's stored chip count. Only IsChipMasteryValid does any work; the nested class and enum are
 * plain declarations, and the method parses into ChipMasteryModel.RewardTypes rather than the
 * nested enum.
 */
using System;

using UnityEngine;

using Core;
using Core.JSON;
using Logger = Core.Logger;

using Poker.Client;
using Poker.Client.FTUE;
using Poker.Shared.DataModel;

namespace Poker.Shared.Managers {
    public class ChipMasteryManager 
    {
        private const string LOG_CATEGORY = "ChipMastery Manager";

        public class ChipMasteryRewardData
        {
            public int ChipDelta;
            public int RequiredChips;
            public RewardTypes RewardType;
            public int RewardQuantity;
            public string UnitRewardId;
            public int UnitRewardLevel;
        }       

        public enum RewardTypes
        {
            PremiumCurrency = 0,
            SoftCurrency = 1,
            SocialCurrency = 2,
            PvPCurrency = 3,
            PvEEnergy = 4,
            PvPEnergy = 5,
            Unit = 6,
            InventoryCapacity = 7,
            Invalid = 8,

        }

        public static bool IsChipMasteryValid(ChipMasteryDef chipMasteryDef)
        {
            // The checks run in order and the first failure decides. The feature flag, null
            // definition and tutorial checks return false without logging.
            if (!RuntimeManager.IsFeatureEnabled("chipMastery"))
            {
                // Feature Disabled
                return false;
            }

            if (chipMasteryDef == null)
            {
                // Not a ChipMastery Mission
                return false;
            }

            // Returns false whenever FTUEManager.CheckEvent reports true for this event name.
            if (FTUEManager.CheckEvent("FTUE_FIRST_BATTLE_COMPLETE", false))
            {
                return false;
            }

            int chipCount = 0;
            int chipsRequired = 0;
            ChipMasteryModel.RewardTypes rewardType = new ChipMasteryModel.RewardTypes();
            string rewardTypeString = null;
            string rewardResourceId = null;
            int unitLevel = 0;
            int rewardQuantity = 0;


            // The chip count is read before any parsing, so PlayerModel.Instance must exist even
            // when the reward type turns out to be invalid.
            chipCount = PlayerModel.Instance.GetChipMasterChipCount(chipMasteryDef.ID);
            chipsRequired = chipMasteryDef.ChipsRequired;
            rewardTypeString = chipMasteryDef.RewardType;
            // RewardType is either a bare type name or three colon-separated parts: type, resource
            // id and level. For example, "Unit:x:2" gives Unit, resource id "x" and level 2.
            string[] rewardTypeArray = rewardTypeString.Split(':');

            if (rewardTypeArray.Length == 3)
            {   
                // Enum.IsDefined with a string matches member names exactly, including case. An
                // unknown name becomes Invalid instead of throwing.
                if (Enum.IsDefined(typeof(ChipMasteryModel.RewardTypes), rewardTypeArray[0]))
                {
                    rewardType = (ChipMasteryModel.RewardTypes)Enum.Parse(typeof(ChipMasteryModel.RewardTypes), rewardTypeArray[0]);
                }
                else
                {
                    rewardType = ChipMasteryModel.RewardTypes.Invalid;
                }

                rewardResourceId = rewardTypeArray[1];
                // int.Parse throws FormatException when the level part is not a number.
                unitLevel = int.Parse(rewardTypeArray[2]);
            }
            else if(Enum.IsDefined(typeof(ChipMasteryModel.RewardTypes), rewardTypeArray[0]))
            {
                rewardType = (ChipMasteryModel.RewardTypes)Enum.Parse(typeof(ChipMasteryModel.RewardTypes), rewardTypeString);
            }
            else
            {
                rewardType = ChipMasteryModel.RewardTypes.Invalid;
            }

            rewardQuantity = chipMasteryDef.RewardQuantity;

            if (!Enum.IsDefined(typeof(ChipMasteryModel.RewardTypes), rewardType) || rewardType == ChipMasteryModel.RewardTypes.Invalid)
            {
                Logger.LogWarning("Invalid reward type for mission id: " + chipMasteryDef.MissionId + ".");
                return false;
            }
            else if (rewardType == ChipMasteryModel.RewardTypes.Unit)
            {
                // Unit rewards also need a resource id that UnitManager resolves and a level of at
                // least 1. This failure returns false without a warning.
                if (UnitManager.GetPlayerUnitDef(rewardResourceId) == null || (Double.IsNaN(unitLevel)) || unitLevel < 1)
                {
                    return false;
                }
            }
            // Reward quantity and chips required must be positive, while the player's chip count
            // may be zero. Each failure logs a warning with the mission id.
            if (Double.IsNaN(rewardQuantity) || rewardQuantity <= 0)
            {
                Logger.LogWarning("Invalid reward quantity '" + rewardQuantity.ToString() + "' for mission id: " + chipMasteryDef.MissionId + ".");
                return false;
            }
            else if (Double.IsNaN(chipsRequired) || chipsRequired <= 0)
            {
                Logger.LogWarning("Invalid chips required '" + chipsRequired.ToString() + "' for mission id: " + chipMasteryDef.MissionId + ".");
                return false;
            }
            else if (Double.IsNaN(chipCount) || chipCount < 0)
            {
                Logger.LogWarning("Player's accumulated chips blob data is invalid. It shows '" + chipCount.ToString() +
                                  "' for mission id: " + chipMasteryDef.MissionId + ".");
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
