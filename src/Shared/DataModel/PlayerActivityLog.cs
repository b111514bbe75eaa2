/*
 * Static record of the activities the player has performed, keyed by activity name. Init loads
 * stored entries from server JSON, and LogActivity adds new ones stamped with the current server
 * time. Only the first logging of a key is kept, so an entry's timestamp marks when the activity
 * first happened until RemoveActivity clears it. All state is static and shared by every caller.
 */
using Core;
using Poker.Shared.Managers;
using System;
using System.Collections.Generic;

namespace Poker.Shared.DataModel
{
    public static class PlayerActivityLog
    {
        public class LogEntry
        {
            public string Key;
            public long Timestamp;
            public JSONObject Data;

            /// <summary>
            /// When jsonIsData is true, json is the payload itself (null becomes an empty object)
            /// and the time is taken now; when false, json is a stored record holding "data" and
            /// "ts" fields, and it must not be null.
            /// </summary>
            public LogEntry(string key, JSONObject json, bool jsonIsData)
            {
                Key = key;

                if (jsonIsData)
                {
                    Data = json == null ? new JSONObject() : json;
                    Timestamp = ServerTimestampManager.ServerTimestamp;
                }
                else
                {
                    if (json.HasField("data"))
                    {
                        Data = json["data"];
                    }
                    else
                    {
                        Data = new JSONObject();
                    }

                    // A missing "ts" field gives 0, and long.Parse throws a FormatException on
                    // text that is not a whole number.
                    Timestamp = long.Parse(JSONUtils.String(json, "ts", "0"));
                }
            }
        }

        static Dictionary<string, LogEntry> log = new Dictionary<string, LogEntry>();

        public static void Init(JSONObject logJson)
        {
            if (logJson == null)
            {
                return;
            }

            foreach (string key in logJson.keys)
            {
                // Uses Add, so calling Init again with a key that is already loaded throws an
                // ArgumentException.
                log.Add(key, new LogEntry(key, logJson[key], false));
            }
        }

        public static bool HasPerformedActivity(string key)
        {
            // Every logged key is written to the log on each check, before the lookup.
            foreach(LogEntry entry in log.Values)
            {
                Logger.Log(entry.Key);
            }
            return log.ContainsKey(key);
        }

        public static void LogActivity(string key, JSONObject data = null)
        {
            LogEntry entry = null;
            // An existing entry is kept unchanged, so a second call with new data does not replace
            // its data or timestamp.
            if (!log.TryGetValue(key, out entry))
            {
                entry = new LogEntry(key, data, true);
                log.Add(key, entry);
            }
        }

        public static void RemoveActivity(string key)
        {
            LogEntry entry = null;
            if (log.TryGetValue(key, out entry))
            {
                log.Remove(key);
            }
        }
    }
}
