/*
 * Estimates the server's clock by storing the last server time received together with the local
 * UTC moment it arrived. Each read of Now advances that time by the local time elapsed since.
 * Update takes the serverTime field from GameSparks script data and assigns Now, which resets both
 * stored times together.
 */
using System;
using Core;
using GameSparks.Api.Responses;
using UnityEngine;

namespace Poker.Shared.Managers
{
    public static class ServerTimestampManager
    {
        private const string LOG_CATEGORY = "Server Timestamp";
        
        /// <summary>
        /// Before any Update both fields hold DateTime.MinValue, so Now falls back to the local UTC
        /// time plus the debug offsets.
        /// </summary>
        private static DateTime serverTime;
        private static DateTime localTime;
        public static int MinutesOffset;    // For debugging, allow adjusting forward and backwards!
        public static int SecondsOffset = 0;

        public static void Update (JSONObject serverResponseJson)
        {
            if (serverResponseJson == null)
            {
                Core.Logger.LogWarning(LOG_CATEGORY, "Unable to update server time - response is null");
                return;
            }

            // We need to convert the time of unix to datetime (or we store as a unix timestamp)
            long unixTime = Core.JSONUtils.Long(serverResponseJson, "serverTime", 0);
            // A missing field reads as 0, which is treated as no time rather than as the epoch.
            if (unixTime == 0)
            {
                Core.Logger.LogWarning(LOG_CATEGORY, "Unable to locate server time");
                return;
            }
            Now = DateUtils.FromTimestamp(unixTime);
        }

        public static void Update (LogEventResponse response)
        {
            // Note:
            //  Server time also seems to be designated a node in the main response, but it is a long and appears to be rounded.
            //  For better granularity, we are taking this from the script data

            JSONObject json = new JSONObject(response.ScriptData.JSON);
            Update(json);
        }

        public static string GetDuration (long timestamp)
        {
            TimeSpan duration = Now - DateUtils.FromTimestamp(timestamp);

            int hours = duration.Hours;
            int days = duration.Days;
            // Only the hour component (0 to 23) and whole days are shown; minutes are dropped.
            // Under an hour reads as "1h", and 2 days 5 hours 30 minutes reads as "2d 5h".
            if (hours == 0 && days == 0)
            {
                hours = 1;
            }

            string str =
                (days >= 1 ? days + "d " : string.Empty) +
                (hours >= 1 ? hours + "h" : string.Empty)
                ;
            return str;
        }

        /// <summary>
        /// This is the last server time received. It does not advance and leaves out the debug
        /// offsets.
        /// </summary>
        public static long ServerTimestamp
        {
            get
            {
                return DateUtils.ToTimestamp(serverTime);
            }
        }

        public static DateTime Now 
        {
            get
            {
                // The offsets are added on every read and never stored, so changing them shifts
                // Now and NowTimestamp at once.
                DateTime newDate = serverTime.Add(DateTime.UtcNow.Subtract(localTime)).AddSeconds(SecondsOffset).AddMinutes(MinutesOffset);
                return newDate;
            }
            set
            {
                serverTime = value;
                localTime = DateTime.UtcNow;
            }
        }   

        public static long NowTimestamp
        {
            get
            {
                return DateUtils.ToTimestamp(Now);
            }
        }
    }
}
