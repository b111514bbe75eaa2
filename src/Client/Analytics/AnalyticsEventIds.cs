/*
 * String ids for analytics events: DAU, INSTALL and TTI, the LF stages, PvE and PvP mission
 * results and durations, card skill and hand strength use, player levels, the gem purchase flow,
 * FTUE groups and state entry.
 */
using System;

namespace Poker.Client.Analytics
{
    public class AnalyticsEventIds
    {
        public const String DAU = "DAU";
        public const String INSTALL = "INSTALL";
        public const String TTI = "TTI";
        /// <summary>
        /// Colon-separated values group related events by prefix, such as LF, PVE:MISSION and
        /// PVP:MISSION.
        /// </summary>
        public const String LF_START = "LF:START";
        public const String LF_MANAGERS_LOADED = "LF:MANAGERS_LOADED";
        public const String LF_INTERACTIVE = "LF:INTERACTIVE";
        public const String PVE_MISSION_START = "PVE:MISSION:START";
        public const String PVE_MISSION_WIN = "PVE:MISSION:WIN";
        public const String PVP_MISSION_WIN = "PVP:MISSION:WIN";
        public const String PVE_MISSION_FIRST_LOSS = "PVE:MISSION:FIRST_LOSS";
        public const String PVE_MISSION_LOSS = "PVE:MISSION:LOSS";
        public const String PVP_MISSION_LOSS = "PVP:MISSION:LOSS";
        public const String PVE_MISSION_DURATION = "PVE:MISSION:DURATION";
        public const String PVP_MISSION_DURATION = "PVP:MISSION:DURATION";
        /// <summary>
        /// A constant's name and value can differ: PVE_CARD_SKILL_USED holds
        /// "PVE:MISSION:CARD_SKILL_USED" and PLAYER_GAINED_LEVEL holds "PLAYER_LEVEL". Search by
        /// value when matching ids seen in logs or config.
        /// </summary>
        public const String PVE_CARD_SKILL_USED = "PVE:MISSION:CARD_SKILL_USED";
        public const String PVE_HAND_STRENGTH = "PVE:MISSION:HAND_STRENGTH_USED";

        public const String PLAYER_GAINED_LEVEL = "PLAYER_LEVEL";

        public const String GEM_PURCHASE_FLOW_START = "GEM_PURCHASE_FLOW_START";
        public const String GEM_PURCHASE_FLOW_CANCELLED = "GEM_PURCHASE_FLOW_CANCELLED";
        public const String GEM_PURCHASE_FLOW_COMPLETED = "GEM_PURCHASE_FLOW_COMPLETED";
        public const String GEM_PURCHASE = "GEM_PURCHASE";

        public const String FTUE_GROUP_START = "FTUE:GROUP_START";
        public const String FTUE_GROUP_COMPLETE = "FTUE:GROUP_COMPLETE";

        public const String ENTER_STATE = "ENTER_STATE";

        public const String PVE_MISSION_FIRST_ATTEMPT_LOSS = "PVE:MISSION:FIRST_ATTEMPT_LOSS";
        public const String PVE_MISSION_FIRST_ATTEMPT_WIN   = "PVE:MISSION:FIRST_ATTEMPT_WIN";

    }
}
