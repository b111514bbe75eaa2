/*
 * Loads message-of-the-day entries, settings and calendar schedules from one JSON text asset into
 * static maps, decides which entries may be shown now, orders them and opens the popup that shows
 * them. An entry must pass the primary checks (active flag, calendar, player requirements) and
 * then the secondary checks (view count and cooldown, both tracked through ActionTracker) to count
 * as valid. Sorting puts valid entries in priority order and sends CooldownAtBottom entries still
 * inside their cooldown to the end, those with the most cooldown left last. Calendar entries are
 * expanded into dated copies over about a month from yesterday for display. Init must run first;
 * every query reads only what it loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Poker.Shared.DataModel;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Core;

namespace Poker.Shared.Managers
{
    public class MOTDManager 
    {
        private const string LOG_CATEGORY = "MOTD Manager";
		/// <summary>
		/// Free-form settings from the "MOTD Settings" array, read back by GetSetting.
		/// </summary>
		private static StringStringMap keyValueSettings = new StringStringMap ();
        private static Dictionary<string, MOTDEntryDef> motdEntryDefMap = new Dictionary<string, MOTDEntryDef> ();
		/// <summary>
		/// Maps an MOTD ID to its active calendar entries; an ID may map to an empty list when all
		/// its rows were inactive.
		/// </summary>
		private static Dictionary<string, List<MOTDCalendarEntryDef>> calendarEntryDefMap = new Dictionary<string, List<MOTDCalendarEntryDef>> ();
		/// <summary>
		/// Starts true and is changed only through IsNewSession; nothing in this class reads it.
		/// </summary>
		private static bool isNewSession = true;

		public static void Init (UnityEngine.Object data)
        {
            // cleanup
            Dispose ();

			TextAsset textAsset = data as TextAsset;
            if (textAsset == null)
			{
				Core.Logger.LogError (LOG_CATEGORY, "Unable to locate MOTD JSON");
                return;
            }

			var json = new JSONObject (textAsset.text);
			if (json == null)
            {
				Core.Logger.LogError (LOG_CATEGORY, "MOTD JSON data is null");
                return;
            }

			JSONObject settingsObject = json.GetField ("MOTD Settings");
			foreach (JSONObject settingObject in settingsObject.list)
			{
				string key = JSONUtils.String (settingObject, "key");
				// A repeated setting key keeps its first value, and the repeat is logged as a
				// plain message rather than an error.
				if (keyValueSettings.ContainsKey (key))
				{
					Core.Logger.Log (LOG_CATEGORY, "key value settings already contains key:" + key);
					continue;
				}
				
				keyValueSettings.Add (key, JSONUtils.String (settingObject, "value"));
			}

			JSONObject motdList = json["MOTD Entries"];
			foreach (JSONObject item in motdList.list)
			{
				string id = JSONUtils.String (item, "id");
				if (string.IsNullOrEmpty (id))
				{
					Core.Logger.LogError (LOG_CATEGORY, "MOTD Entry ID is null or empty!");
					// An entry with a missing or empty ID is stored under the empty string, so
					// only the first such entry survives and the rest hit the duplicate check
					// below.
					id = string.Empty;
				}

				if (motdEntryDefMap.ContainsKey (id))
				{
					Core.Logger.LogError (LOG_CATEGORY, "Map already contains MOTD with the id: " + id);
					continue;
				}

				motdEntryDefMap.Add (id, new MOTDEntryDef (item));
			}

			JSONObject calendarMOTDList = json ["Calendar MOTD Entries"];
			foreach (JSONObject item in calendarMOTDList.list)
			{
				MOTDCalendarEntryDef def = new MOTDCalendarEntryDef (item);

				// The list is created before the Active check, so inactive rows still leave a key
				// behind, just with no entries in its list.
				if (!calendarEntryDefMap.ContainsKey (def.MOTDId))
				{
					calendarEntryDefMap.Add (def.MOTDId, new List<MOTDCalendarEntryDef> ());
				}

				if (!def.Active)
				{
					continue;
				}

				calendarEntryDefMap [def.MOTDId].Add (def);
			}
        }

		//----------------------------------------------------------------------
		public static void Dispose()
		{
			motdEntryDefMap.Clear ();
			keyValueSettings.Clear ();
			calendarEntryDefMap.Clear ();
		}

		//-----------------------------------------------------------------------------
		public static string GetSetting (string key)
		{
			// Gives null both for an unknown key and for a key whose stored value is null.
			string value = null;
			if (!keyValueSettings.TryGetValue (key, out value))
			{
				return null;
			}

			return value;
		}

		//-----------------------------------------------------------------------------
		public static MOTDEntryDef GetEntryDef (string id)
        {
            MOTDEntryDef motd = null;

			if (!motdEntryDefMap.TryGetValue (id, out motd))
            {
				return null;
            }

            return motd;
        }

		//-----------------------------------------------------------------------------
		public static bool IsNewSession
		{
			get 
			{
				return isNewSession;
			}
			set
			{
				isNewSession = value;
			}
		}

		//-----------------------------------------------------------------------------
		public static bool CheckPrimaryRequirements(MOTDEntryDef motd)
		{
			if (!motd.Active)
			{
				return false;
			}

			// Check to make sure the entry's calendar date is active.
			if (!string.IsNullOrEmpty (motd.CalendarGroupOrEntryID) 
				&& !CalendarEntryManager.IsActive (motd.CalendarGroupOrEntryID))
			{
				return false;
			}

			// Check to see that the player meets the entry's requirements.
			if (!string.IsNullOrEmpty (motd.RequirementGroupOrEntryID) && 
				!PlayerRequirementManager.Check (motd.RequirementGroupOrEntryID))
			{
				return false;
			}
				
			return true;
		}

		//-----------------------------------------------------------------------------
		public static bool CheckSecondaryRequirements(MOTDEntryDef motd, bool shouldIgnoreCooldown = false)
		{
			// PriorityOnly entries skip both the view-count and cooldown checks and are always
			// valid here.
			if (motd.SortType == MOTDEntryDef.SortType_PriorityOnly)
			{
				return true;
			}
				
			// Check max views
			if (motd.MaxViewCount > 0 && LocalActionTracker.ActionTracker.GetTimesCompleted (motd.ID) > motd.MaxViewCount)
			{
				return false;
			}

			// Check cooldown
			if (motd.CooldownTime > 0 && motd.SortType != MOTDEntryDef.SortType_CooldownAtBottom)
			{
				// Ignoring the cooldown returns valid at once, after the view-count check has
				// already been applied.
				if (shouldIgnoreCooldown)
				{
					return true;
				}

				int timeSinceLastViewed = LocalActionTracker.ActionTracker.GetTimeSinceLastCompleted (motd.ID, ServerTimestampManager.Now);
				// For example, with a CooldownTime of 3600 and 600 since the last view, 600 <
				// 3600, so the entry is rejected until 3600 have passed.
				if (timeSinceLastViewed < motd.CooldownTime)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the MOTD entries that pass all requirements.
		/// </summary>
		/// <returns>The valid MOTD entries.</returns>
		public static List<MOTDEntryDef> GetValidMOTDList(bool shouldIgnoreCooldown = false)
		{
			List<MOTDEntryDef> validMOTDs = new List<MOTDEntryDef> ();

			foreach (MOTDEntryDef def in motdEntryDefMap.Values)
			{
				if (CheckPrimaryRequirements (def) && CheckSecondaryRequirements(def, shouldIgnoreCooldown))
				{
					validMOTDs.Add (def);
				}
			}

			return validMOTDs;
		}

		/// <summary>
		/// Sorts the valid MOTDs.
		/// </summary>
		/// <returns>The sorted MOTD entries.</returns>
		public static List<MOTDEntryDef> GetSortedMOTDList(bool shouldIgnoreCooldown = false)
		{
			// Get the valid list
			List<MOTDEntryDef> validMOTDs = GetValidMOTDList (shouldIgnoreCooldown);
			// The same predicate is used to split and then remove, so each valid entry ends up in
			// exactly one of the two lists.
			List<MOTDEntryDef> cooldownMOTDs = validMOTDs.FindAll (ShouldPushCooldownMOTDToBottom);
			validMOTDs.RemoveAll (ShouldPushCooldownMOTDToBottom);
			cooldownMOTDs.Sort (CompareCooldownAtBottomMOTD);

			// Sort them
			validMOTDs.Sort (CompareMOTD);

			// Move any entries that should be at the bottom.
			validMOTDs.AddRange (cooldownMOTDs);

			return validMOTDs;
		}

		/// <summary>
		/// Lower Priority values sort first; ties go by ascending time since last completion, then
		/// by ascending completion count. Each comparison reads ServerTimestampManager.Now again,
		/// so the clock can move during one sort.
		/// </summary>
		private static int CompareMOTD(MOTDEntryDef m1, MOTDEntryDef m2)
		{
			int compareResult = m1.Priority.CompareTo(m2.Priority);

			if (compareResult == 0)
			{
				int timeSinceLastViewed1 = LocalActionTracker.ActionTracker.GetTimeSinceLastCompleted (m1.ID, ServerTimestampManager.Now);
				int timeSinceLastViewed2 = LocalActionTracker.ActionTracker.GetTimeSinceLastCompleted (m2.ID, ServerTimestampManager.Now);
				int timeSinceCompareResult = timeSinceLastViewed1.CompareTo(timeSinceLastViewed2);

				if (timeSinceCompareResult == 0)
				{
					int timesCompleted1 = LocalActionTracker.ActionTracker.GetTimesCompleted (m1.ID);
					int timesCompleted2 = LocalActionTracker.ActionTracker.GetTimesCompleted (m2.ID);
					int timesCompletedCompareResult = timesCompleted1.CompareTo(timesCompleted2);

					return timesCompletedCompareResult;
				}

				return timeSinceCompareResult;
			}

			return compareResult;
		}

		/// <summary>
		/// An entry goes to the bottom only while its time since last view is below its
		/// CooldownTime; once the cooldown has passed, it sorts with the rest again.
		/// </summary>
		private static bool ShouldPushCooldownMOTDToBottom(MOTDEntryDef m)
		{
			// If Cooldown is at the bottom, and we've seen it on cooldown, we should push it to the end.
			if (m.SortType == MOTDEntryDef.SortType_CooldownAtBottom)
			{
				int timeSinceLastViewed1 = LocalActionTracker.ActionTracker.GetTimeSinceLastCompleted (m.ID, ServerTimestampManager.Now);
				if (timeSinceLastViewed1 < m.CooldownTime)
				{
					return true;
				}	
			}

			return false;
		}

		// Compare cooldown at bottom.
		// The idea is that entries who still have the longest time left in their cooldown should be at the bottom.
		// I = Cooldown - TimeSinceLastShown
		// Larger I should be at bottom of list.
		private static int CompareCooldownAtBottomMOTD(MOTDEntryDef m1, MOTDEntryDef m2)
		{
			int timeSinceLastViewed1 = LocalActionTracker.ActionTracker.GetTimeSinceLastCompleted (m1.ID, ServerTimestampManager.Now);
			int timeSinceLastViewed2 = LocalActionTracker.ActionTracker.GetTimeSinceLastCompleted (m2.ID, ServerTimestampManager.Now);
			// For example, cooldown 100 with 30 since the last view leaves 70, and cooldown 50
			// with 40 since leaves 10, so the second one sorts ahead of the first.
			int remainingCooldownTime1 = m1.CooldownTime - timeSinceLastViewed1;
			int remainingCooldownTime2 = m2.CooldownTime - timeSinceLastViewed2;

			int compareResult = remainingCooldownTime1.CompareTo (remainingCooldownTime2);

			// Fall back to normal comparison if we happen to have the same cooldown for both m1 and m2.
			if (compareResult == 0)
			{
				return CompareMOTD (m1, m2);
			}

			return compareResult;
		}

		//-----------------------------------------------------------------------------
		public static void ShowMOTD(System.Action CompleteCallback=null, bool shouldCountViews=true, bool shouldIgnoreCooldown = false) 
        {
            // The options travel as untyped Hashtable entries, so these key strings are what the
            // popup state receives them under; renaming one changes what it gets.
            Hashtable data = new Hashtable ();
            data.Add ("shouldIgnoreCooldown", shouldIgnoreCooldown);
            data.Add ("shouldCountViews", shouldCountViews);
            data.Add ("completeCallback", CompleteCallback);

            // The popup is pushed onto the overlay's popup state machine; selecting and counting
            // entries is left to that state, using the flags above.
            OverlayUI.Instance.PopupStateMachine.PushState(new MOTDPopupState(OverlayUI.Instance, data));
        }

		/// <summary>
		/// Gets the active calendar entries associated to a MOTD ID.  This actually returns expanded entries centered around the current server time.
		/// </summary>
		/// <returns>The active calendar entries.</returns>
		/// <param name="motdId">Motd identifier.</param>
		public static List<MOTDCalendarEntryDef> GetActiveCalendarEntries(string motdId)
		{
			List<MOTDCalendarEntryDef> result = new List<MOTDCalendarEntryDef> ();
			if (!calendarEntryDefMap.ContainsKey (motdId))
			{
				return result;
			}

			// The list is copied so that RemoveAt leaves the stored map untouched, but the defs
			// inside are shared, so setting CalendarEventDef below changes the stored objects too.
			List<MOTDCalendarEntryDef> motdCalendarEntryDefs = new List<MOTDCalendarEntryDef> (calendarEntryDefMap [motdId]);
			// Going backwards keeps the indexes of unvisited items valid while items are removed.
			for (int i = motdCalendarEntryDefs.Count - 1; i >= 0; i--)
			{
				MOTDCalendarEntryDef def = motdCalendarEntryDefs [i];
				def.CalendarEventDef = CalendarEventManager.GetMissionAvailabilityEvent (def.MissionSetId);
				// An entry is dropped when it has no mission availability event or is inactive.
				if (def.CalendarEventDef == null || !def.Active)
				{
					motdCalendarEntryDefs.RemoveAt (i);
					continue;
				}

				System.DateTime startTime;
				if (!CalendarEntryManager.TryGetStartDateTime (def.CalendarEventDef.CalendarEntryId, out startTime) 
					|| !CalendarEntryManager.TryGetEndDateTime(def.CalendarEventDef.CalendarEntryId, out startTime))
				{
					motdCalendarEntryDefs.RemoveAt (i);
					continue;
				}
			}

			// Get the current date time, we use the beginning of day since our date times
			// are set to the beginning of the day.
			System.DateTime nowDay = ServerTimestampManager.Now.Date;
			// Windows are whole days from midnight: start is yesterday's midnight and end is
			// today's midnight.
			System.DateTime start = nowDay.AddDays (-1);
			System.DateTime end = start.AddDays (1);

			for (int i = 0; i < motdCalendarEntryDefs.Count; i++)
			{
				MOTDCalendarEntryDef motdCalendarEntryDef = motdCalendarEntryDefs [i];

				List<CalendarEntryDef> calendarEntryDefs = CalendarEntryManager.GetEntries (motdCalendarEntryDef.CalendarEventDef.CalendarEntryId);
				for (int it = 0; it < calendarEntryDefs.Count; it++)
				{
					CalendarEntryDef calendarEntryDef = calendarEntryDefs [it];

					// Checks 32 one-day windows; if today is day D, k = 0 covers [D-1, D) and k =
					// 31 covers [D+30, D+31).
					for (int k = 0; k < 32; k++)
					{
						System.DateTime startDateToCheck = start.AddDays ((double)k);
						System.DateTime endDateTimeToCheck = end.AddDays ((double)k);

						System.DateTime currentCalendarEntryStartDateTime = calendarEntryDef.GetStartDateTime (startDateToCheck);
						// Each calendar entry start that falls in a window produces its own clone
						// with concrete Start and End, so a repeating entry can appear many times
						// in the result.
						if (currentCalendarEntryStartDateTime >= startDateToCheck && currentCalendarEntryStartDateTime < endDateTimeToCheck)
						{
							MOTDCalendarEntryDef clonedDef = motdCalendarEntryDef.Clone ();
							clonedDef.Start = currentCalendarEntryStartDateTime;
							clonedDef.End = calendarEntryDef.GetEndDateTime (currentCalendarEntryStartDateTime);
							result.Add (clonedDef);
						}
					} 
				}
			}

			result.Sort((MOTDCalendarEntryDef a, MOTDCalendarEntryDef b)
				=>{
					// Orders by Start, earliest first; List.Sort is not stable, so entries with
					// equal Start may come out in any order.
					return a.Start < b.Start ? -1 : a.Start == b.Start ? 0 : 1;
				}
			);

			return result;
		}
    }
}
