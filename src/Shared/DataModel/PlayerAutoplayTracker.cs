/*
 * Static map of autoplay results per mission, built from server JSON. Init expects an array and
 * turns each element into an Entry. UpdateEntry replaces any existing entry with the same mission
 * id, so the latest data for a mission always wins. GetWinPercentageDelta returns that mission's
 * stored delta, or 0 when the mission is unknown.
 */
using Core;
using System.Collections.Generic;

namespace Poker.Shared.DataModel
{
    public static class PlayerAutoplayTracker
    {
        public class Entry
        {
            // Properties:
            public string MissionId;
            public int NormalWins;
            public int AutoplayWins;
            public int AutoplayLosses;
            public float WinPercentageDelta;

            // Constructors:
            public Entry(JSONObject json)
            {
                // A missing "missionId" gives an empty string, so all such entries share one key
                // and overwrite one another.
                MissionId = JSONUtils.String(json, "missionId", string.Empty);
                NormalWins = JSONUtils.Integer(json, "normalWins", 0);
                AutoplayWins = JSONUtils.Integer(json, "autoWins", 0);
                AutoplayLosses = JSONUtils.Integer(json, "autoLosses", 0);
                WinPercentageDelta = JSONUtils.Float(json, "autoplayWinPercentageDelta", 0.0f);
            }
        }

        // Data:
        public static Dictionary<string, Entry> entryMap = new Dictionary<string, Entry>();

        public static void Init(JSONObject json) 
        {
            // Null input or anything other than a JSON array is ignored, and the current map is
            // left as it is.
            if(json == null || !json.IsArray)
            {
                return;
            }
			
			foreach(JSONObject subJson in json.list)
            {
                UpdateEntry(subJson);
            }
        }

        public static void UpdateEntry(Entry entry)
        {
            // The whole entry is replaced rather than merged, so counts from an older entry are
            // not kept.
            if(entryMap.ContainsKey(entry.MissionId))
            {
                entryMap[entry.MissionId] = entry;
            }
            else
            {
                entryMap.Add(entry.MissionId, entry);
            }
        }

        public static void UpdateEntry(JSONObject json)
        {
            UpdateEntry(new Entry(json));
        }

        public static float GetWinPercentageDelta(string missionId)
        {
            // Unknown missions return 0.0, which is the same value a recorded zero delta gives.
            if(!entryMap.ContainsKey(missionId))
            {
                return 0.0f;
            }

            return entryMap[missionId].WinPercentageDelta;
        }
    }
}
