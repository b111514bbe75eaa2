/*
 * Describes one message-of-the-day entry read from JSON. It holds display rules such as priority,
 * view limit, cooldowns and sort type, links to calendar and requirement groups, the prefab asset
 * ID, and free-form content blocks. The fixed fields come from named keys with defaults. Every key
 * that follows "prefabassetid" in the JSON object's key order is kept as raw JSON in MOTDData.
 */
using System.Collections.Generic;
using Core;

namespace Poker.Shared.DataModel
{
	public class MOTDEntryDef
	{
        private const string LOG_CATEGORY = "MOTD Entry Def";
        /// <summary>
        /// Call-to-action names, followed by the three accepted SortType values; SortType falls
        /// back to Default when its key is missing.
        /// </summary>
        public const string CTA_ACTION_STORE = "Store";
        public const string CTA_ACTION_UNIT_MANAGEMENT = "UnitManagement";
        public const string CTA_ACTION_MISSION_SET_SELECT = "MissionSetSelect";
        public const string CTA_ACTION_MISSION_SELECT = "MissionSelect";
        public const string CTA_ACTION_BATTLE = "Battle";
        public const string CTA_ACTION_SPEC_OPS_MISSION_SET_SELECT = "SpecOpsMissionSetSelect";
        public const string CTA_ACTION_SPEC_OPS_MISSION_SELECT = "SpecOpsMissionSelect";
        public const string CTA_ACTION_SPEC_EVENT_MISSION_SELECT = "SpecialEventMissionSelect";
        public const string SortType_Default = "Default";
        public const string SortType_PriorityOnly = "PriorityOnly";
        public const string SortType_CooldownAtBottom = "CooldownAtBottom";

        public readonly string ID;
        public readonly bool Active;
        public readonly int Priority;
        public readonly int MaxViewCount;
        public readonly int CooldownTime;
        public readonly int CTACooldownTime;
        public readonly int CalendarMOTDMaxUpcomingDays;
        public readonly string SortType;
        public readonly string CalendarGroupOrEntryID;
        public readonly string CountdownCalendarGroupOrEntryID;
        public readonly string RequirementGroupOrEntryID;
        public readonly string PrefabAssetID;
        /// <summary>
        /// Content blocks keyed by their JSON key, each holding the raw JSON value.
        /// </summary>
        public readonly Dictionary<string, JSONObject> MOTDData;

        public MOTDEntryDef(JSONObject motdEntryJson)
        {
            ID = JSONUtils.String(motdEntryJson, "id", string.Empty);
            Active = JSONUtils.Boolean(motdEntryJson, "active", false);
            // A missing priority becomes int.MaxValue, the largest possible value; a missing view
            // count becomes -1, and missing cooldowns and upcoming days become 0.
            Priority = JSONUtils.Integer(motdEntryJson, "priority", int.MaxValue);
            MaxViewCount = JSONUtils.Integer(motdEntryJson, "maxviewcount", -1);
            CooldownTime = JSONUtils.Integer(motdEntryJson, "cooldowntime", 0);
            CTACooldownTime = JSONUtils.Integer(motdEntryJson, "ctacooldowntime", 0);
            CalendarMOTDMaxUpcomingDays = JSONUtils.Integer(motdEntryJson, "maxupcomingdays", 0);
            SortType = JSONUtils.String(motdEntryJson, "sorttype", SortType_Default);
            CalendarGroupOrEntryID = JSONUtils.String(motdEntryJson, "calendargrouporentryid", string.Empty);
            CountdownCalendarGroupOrEntryID = JSONUtils.String(motdEntryJson, "countdowncalendargrouporentryid", string.Empty);
            RequirementGroupOrEntryID = JSONUtils.String(motdEntryJson, "requirementgrouporentryid", string.Empty);
            PrefabAssetID = JSONUtils.String(motdEntryJson, "prefabassetid", string.Empty);

            // An empty prefab ID is only logged, and the entry is still built.
            if (string.IsNullOrEmpty(PrefabAssetID))
                Logger.LogError(LOG_CATEGORY, "PrefabAssetID is empty or null!");

            MOTDData = new Dictionary<string, JSONObject>();
            // This depends on key order: keys [id, active, prefabassetid, header, body] give
            // MOTDData {header, body}. If "prefabassetid" is absent, IndexOf returns -1, the start
            // index becomes 0, and every key, fixed fields included, is copied.
            int firstBlockIndex = motdEntryJson.keys.IndexOf("prefabassetid") + 1; // Index of the first block of content data
            for (int m = firstBlockIndex; m < motdEntryJson.keys.Count; ++m)
                MOTDData.Add(motdEntryJson.keys[m], motdEntryJson.GetField(motdEntryJson.keys[m]));
        }

        public override string ToString()
        {
            string toStr = "MOTDEntryDef " + ID;
            toStr += "\nID: " + ID;
            toStr += "\nActive: " + Active.ToString();
            toStr += "\nPriority: " + Priority.ToString();
            toStr += "\nMaxViewCount: " + MaxViewCount.ToString();
            toStr += "\nCooldownTime: " + CooldownTime.ToString();
            toStr += "\nCTACooldownTime: " + CTACooldownTime.ToString();
            toStr += "\nSortType: " + SortType.ToString();
            toStr += "\nCalendarGroupOrEntryID: " + CalendarGroupOrEntryID.ToString();
            toStr += "\nCountdownCalendarGroupOrEntryID: " + CountdownCalendarGroupOrEntryID.ToString();
            toStr += "\nRequirementGroupOrEntryID: " + RequirementGroupOrEntryID.ToString();
            toStr += "\nPrefabAssetID: " + PrefabAssetID.ToString();
            // Dictionary.ToString() prints the type name, not the entries.
            toStr += "\nMOTDData: " + MOTDData.ToString();
            return toStr;
        }
	}
}
