/*
 * Keeps a badge count per key in one static map and raises AlertChangedEvent after every change,
 * so badge views can redraw. Keys need no setup: a missing key reads as zero, and adding or
 * setting a count creates it.
 */
using Poker.Shared.DataModel;
using Core;
using UnityEngine;
using System;

namespace Poker.Shared.Managers
{
    public static class AlertCountManager
    {
        public static event Action AlertChangedEvent;

        private static StringIntegerMap alertCountMap = new StringIntegerMap();

        public static void AddAlertCount(string alertKey)
        {
            int count;
            if (alertCountMap.TryGetValue(alertKey, out count))
            {
                alertCountMap[alertKey] = count + 1;
            }
            else
            {
                alertCountMap.Add(alertKey, 1);
            }

            DispatchChangedEvent();
        }

        public static void RemoveAlertCount(string alertKey)
        {
            // When the count is already zero, nothing is written and no event fires, so this path
            // never takes a count below zero.
            int count = GetAlertCount(alertKey);
            if (count == 0)
                return;

            alertCountMap[alertKey] = Mathf.Max(0, count - 1);

            DispatchChangedEvent();
        }

        /// <summary>
        /// Stores the given value as is, without clamping, and fires the event even when the value
        /// is unchanged.
        /// </summary>
        public static void SetAlertCount(string alertKey, int count)
        {
            int countCheck;
            if (!alertCountMap.TryGetValue(alertKey, out countCheck))
            {
                alertCountMap.Add(alertKey, 0);
            }

            alertCountMap[alertKey] = count;

            DispatchChangedEvent();
        }

        public static int GetAlertCount(string alertKey)
        {
            int count;
            if (alertCountMap.TryGetValue(alertKey, out count))
            {
                return count;
            }
            return 0;
        }

        private static void DispatchChangedEvent()
        {
            if (AlertChangedEvent != null)
            {
                AlertChangedEvent();
            }
        }
    }
}
