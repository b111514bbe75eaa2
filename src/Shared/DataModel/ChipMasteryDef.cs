/*
 * Reward definition for chip mastery, read from JSON: the mission, the chips it requires, and the
 * reward type and quantity.
 */
using UnityEngine;

using Core;

namespace Poker.Shared.DataModel {
	[System.Serializable]
	public class ChipMasteryDef {



		public const string LOG_CATEGORY = "ChipMasteryDef";
        
        [SerializeField] public string ID;
        [SerializeField] public string MissionId;
        [SerializeField] public int ChipsRequired;
        [SerializeField] public string RewardType;
        [SerializeField] public int RewardQuantity;

        public ChipMasteryDef() { }

        public ChipMasteryDef(JSONObject srcJson)
        {
            // ID is set to the trimmed mission id, so both fields always match after parsing; the
            // reward type defaults to Invalid when missing.
            ID = MissionId = JSONUtils.GetString(srcJson, "missionid", string.Empty).Trim();
            ChipsRequired = JSONUtils.Integer(srcJson, "chipsrequired", 0);
            RewardType = JSONUtils.GetString(srcJson, "rewardtype", "Invalid").Trim();
            RewardQuantity = JSONUtils.Integer(srcJson, "rewardquantity", 0);
		}
	}
}
