/*
 * Loads calendar entries and entry groups from a JSON text asset into two maps keyed by id, then
 * answers whether an id is active and when it starts or ends. Lookups accept either kind of id.
 * Entries are tried first, then groups, and a miss falls back to the current UTC time shifted by
 * SecondOffset. Init must run before any query, and it replaces whatever an earlier load held.
 */
using System;
using System.Collections.Generic;
using Core.JSON;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Shared.Managers {
    public static class CalendarEntryManager {
        private const string LOG_CATEGORY = "Calendar Entry Manager";

        /// <summary>
        /// Keyed by entry id. The first definition seen for an id wins.
        /// </summary>
        private static Dictionary<string, CalendarEntryDef> calendarEntryMap = new Dictionary<string, CalendarEntryDef>();
        /// <summary>
        /// Keyed by group id. Each group holds entries resolved from calendarEntryMap at load time.
        /// </summary>
        private static Dictionary<string, CalendarEntryGroupDef> calendarEntryGroupMap = new Dictionary<string, CalendarEntryGroupDef>();

        /// <summary>
        /// Seconds added to DateTime.UtcNow by CalendarEntryUtcNow. Init does not reset it.
        /// </summary>
        public static int SecondOffset = 0;

        //--------------------------------------------------------------------

        public static void Init(UnityEngine.Object data) {
            // The maps are emptied before the asset is checked, so a missing asset leaves both
            // maps empty rather than keeping an earlier load.
            Dispose();

            UnityEngine.TextAsset textAsset = data as UnityEngine.TextAsset;

            if (textAsset == null) {
                Logger.LogError(LOG_CATEGORY, "Unable to locate Calendar JSON");
                return;
            }

            JSONObject entriesJson = new JSONObject(textAsset.text);

            if (entriesJson == null) {
                Logger.LogError(LOG_CATEGORY, "Calendar JSON data is null");
                return;
            }

            // Entries are read before groups because group deserialization resolves its members
            // against the already filled entry map.
            foreach (JSONObject entry in entriesJson["Entries"].list) {
                CalendarEntryDef item = CalendarEntryDef.Deserialize(entry);

                // An entry that fails to deserialize is skipped without a log message here.
                if (item == null) {
                    continue;
                }

                // For a duplicate id the first entry is kept, and later ones are logged and
                // dropped.
                if (calendarEntryMap.ContainsKey(item.Id)) {
                    Logger.LogWarning(LOG_CATEGORY, "Entry exists more than once in Calendar: " + item.Id);
                    continue;
                }
                else {
                    calendarEntryMap.Add(item.Id, item);
                    Logger.Log(LOG_CATEGORY, item.ToString());
                }

            }

            // Groups follow the same duplicate rule, and each is built only from entries that are
            // already loaded.
            foreach (JSONObject entry in entriesJson["Entry Groups"].list) {
                CalendarEntryGroupDef entryGroup = CalendarEntryGroupDef.Deserialize(entry, calendarEntryMap);

                if (entryGroup == null) {
                    continue;
                }

                if (calendarEntryGroupMap.ContainsKey(entryGroup.Id)) {
                    Logger.LogWarning(LOG_CATEGORY, "Entry Group exists more than once in Calendar: " + entryGroup.Id);
                    continue;
                }
                else {
                    calendarEntryGroupMap.Add(entryGroup.Id, entryGroup);
                    Logger.Log(LOG_CATEGORY, entryGroup.ToString());
                }
            }
        }

        //--------------------------------------------------------------------

        private static void Dispose() {
            calendarEntryMap.Clear();
            calendarEntryGroupMap.Clear();
        }

        //--------------------------------------------------------------------

        private static CalendarEntryDef GetEntryDef(string entryId) {
            CalendarEntryDef entryDef;

            // Returns null for an unknown id, which lets the public methods try the entry map and
            // the group map in turn.
            if (!calendarEntryMap.TryGetValue(entryId, out entryDef)) {
                return null;
            }

            return entryDef;
        }

        //--------------------------------------------------------------------

        private static CalendarEntryGroupDef GetEntryGroupDef(string groupId) {
            CalendarEntryGroupDef entryGroupDef;

            // Returns null for an unknown group id.
            if (!calendarEntryGroupMap.TryGetValue(groupId, out entryGroupDef)) {
                return null;
            }

            return entryGroupDef;
        }
        //--------------------------------------------------------------------

        /// <summary>
        /// Returns a list of the CalendarEntryDef with the supplied id and the CalendarEntryDefs that are part of the group with that id.
        /// Will be empty if the id can't be found.
        /// </summary>
        public static List<CalendarEntryDef> GetEntries(string groupOrEntryId) {

            // A new list is built on each call. If the id names both an entry and a group, the
            // entry comes first, followed by the group's members, so the same definition can
            // appear twice.
            List<CalendarEntryDef> list = new List<CalendarEntryDef>();

            CalendarEntryDef entryDef = GetEntryDef(groupOrEntryId);
            if (entryDef != null) {
                list.Add(entryDef);
            }

            CalendarEntryGroupDef entryGroupDef = GetEntryGroupDef(groupOrEntryId);
            if (entryGroupDef != null) {
                list.AddRange(entryGroupDef);
            }

            return list;
        }

        //--------------------------------------------------------------------

        public static bool IsActive(string groupOrEntryId) {
            // Short-circuits on the entry: an active entry answers true without checking a group
            // of the same id.
            return IsEntryActive(groupOrEntryId) || IsGroupActive(groupOrEntryId);
        }

        //--------------------------------------------------------------------

        public static bool IsEntryActive(string entryId) {

            CalendarEntryDef entryDef = GetEntryDef(entryId);
            // An unknown id counts as inactive rather than as an error.
            return (entryDef != null) && entryDef.IsActive;
        }

        //--------------------------------------------------------------------

        public static bool IsGroupActive(string groupId) {

            CalendarEntryGroupDef entryGroupDef = GetEntryGroupDef(groupId);
            return (entryGroupDef != null) && entryGroupDef.IsActive;
        }

        //--------------------------------------------------------------------

        public static DateTime CalendarEntryUtcNow {
            // Example: SecondOffset 3600 makes this one hour later than the real UTC time, and a
            // negative offset moves it earlier.
            get { return DateTime.UtcNow.AddSeconds(SecondOffset); }
        }

        //--------------------------------------------------------------------

        public static bool TryGetStartDateTime(string groupOrEntryId, out DateTime startDateTime) {

            // An entry with this id takes precedence over a group with the same id. When neither
            // exists, the out value is the offset "now" and the result is false, so the date is
            // meaningful only when the method returns true.
            if (TryGetEntryStartDateTime(groupOrEntryId, out startDateTime)) {
                return true;
            }

            if (TryGetGroupStartDateTime(groupOrEntryId, out startDateTime)) {
                return true;
            }

            startDateTime = CalendarEntryUtcNow; // default to now
            return false;
        }

        //--------------------------------------------------------------------

        public static bool TryGetEntryStartDateTime(string entryId, out DateTime startDateTime) {

            CalendarEntryDef entryDef = GetEntryDef(entryId);
            if (entryDef != null) {
                startDateTime = entryDef.StartDateTime;
                return true;
            }

            // The out parameter must be assigned on every path, and this offset "now" is what
            // callers receive alongside false.
            startDateTime = CalendarEntryUtcNow; // default to now
            return false;
        }

        //--------------------------------------------------------------------

        public static bool TryGetGroupStartDateTime(string groupId, out DateTime startDateTime) {
            
            CalendarEntryGroupDef entryGroupDef = GetEntryGroupDef(groupId);
            if (entryGroupDef != null) {
                startDateTime = entryGroupDef.StartDateTime;
                return true;
            }

            // Same fallback as the entry lookup: offset "now" and false for an unknown group.
            startDateTime = CalendarEntryUtcNow; // default to now
            return false;
        }

        //--------------------------------------------------------------------

        public static bool TryGetEndDateTime(string groupOrEntryId, out DateTime endDateTime) {

            // Same precedence and fallback as TryGetStartDateTime, applied to end times.
            if (TryGetEntryEndDateTime(groupOrEntryId, out endDateTime)) {
                return true;
            }

            if (TryGetGroupEndDateTime(groupOrEntryId, out endDateTime)) {
                return true;
            }

            endDateTime = CalendarEntryUtcNow; // default to now
            return false;
        }

        //--------------------------------------------------------------------

        public static bool TryGetEntryEndDateTime(string entryId, out DateTime endDateTime) {

            CalendarEntryDef entryDef = GetEntryDef(entryId);
            if (entryDef != null) {
                endDateTime = entryDef.EndDateTime;
                return true;
            }

            // An unknown entry yields the offset "now" and false.
            endDateTime = CalendarEntryUtcNow; // default to now
            return false;
        }

        //--------------------------------------------------------------------

        public static bool TryGetGroupEndDateTime(string groupId, out DateTime endDateTime) {
            
            CalendarEntryGroupDef entryGroupDef = GetEntryGroupDef(groupId);
            if (entryGroupDef != null) {
                endDateTime = entryGroupDef.EndDateTime;
                return true;
            }

            // An unknown group yields the offset "now" and false.
            endDateTime = CalendarEntryUtcNow; // default to now
            return false;
        }

        //--------------------------------------------------------------------
    }
}
