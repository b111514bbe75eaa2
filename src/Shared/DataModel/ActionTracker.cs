/*
 * Counts completions of actions keyed by string ID and records when each last happened, with
 * static helpers that turn the whole map into JSON and back.
 */
using System;
using System.Collections.Generic;
using Core.JSON;

namespace Poker.Shared.DataModel
{
	public sealed class ActionTracker
	{
		[SerializeJSON]
		private Dictionary<string, TrackedAction> actionMap = new Dictionary<string, TrackedAction>();
		
		/* ---------- Constructors ---------- */
		
		public ActionTracker()
		{
			// A new tracker therefore starts with one entry under "stub", and HasAction reports
			// true for it.
			actionMap.Add("stub", new TrackedAction());
		}
		
		/* ---------- Public API ---------- */
		
		public TrackedAction TrackAction(string actionID, DateTime timestamp)
		{
			// The first call for an ID creates its record, so TimesCompleted is 1 after that call.
			if (!actionMap.ContainsKey(actionID))
			{
				actionMap.Add(actionID, new TrackedAction());
			}
			
			// DateTime.ToString() uses the current culture and drops fractions of a second, so
			// reading the value back with DateTime.Parse depends on the same culture.
			actionMap[actionID].LastCompletedTimestamp = timestamp.ToString();
			actionMap[actionID].TimesCompleted += 1;
			return actionMap[actionID];
		}
		
		public void ClearAction(string actionID)
		{
			if (actionMap.ContainsKey(actionID))
			{
				actionMap.Remove(actionID);
			}
		}
		
		public bool HasAction(string actionID)
		{
			return actionMap.ContainsKey(actionID);
		}
		
		public DateTime GetLastCompletedTimestamp(string actionID)
		{
			TrackedAction deriv;
			if (!actionMap.TryGetValue(actionID, out deriv))
			{
				// DateTime.MinValue stands for never completed.
				return DateTime.MinValue;
			}
			
			return DateTime.Parse(deriv.LastCompletedTimestamp);
		}
		
		public int GetTimeSinceLastCompleted(string actionID, DateTime timestamp)
		{
			TrackedAction deriv;
			if (!actionMap.TryGetValue(actionID, out deriv))
			{
				// Int32.MaxValue for an unknown ID makes it look as if more time has passed than
				// any real gap.
				return Int32.MaxValue;
			}
			
			DateTime last = DateTime.Parse(deriv.LastCompletedTimestamp);
			// Whole minutes, truncated and clamped at zero: a last time of 10:00 and a current
			// time of 11:30:45 give 90, and a last time later than now gives 0.
			return (int)Math.Max(0d, timestamp.Subtract(last).TotalMinutes);
		}
		
		public int GetTimesCompleted(string actionID)
		{
			TrackedAction deriv;
			if (!actionMap.TryGetValue(actionID, out deriv))
			{
				return 0;
			}
			
			return deriv.TimesCompleted;
		}
		
		// serialization
		
		public static string Serialize(ActionTracker actionTracker)
		{
			return Core.JSON.JSONSerializer.Serialize(actionTracker);
		}
		
		public static ActionTracker Deserialize(string actionTrackerJson)
		{
			// Starts from a fresh tracker and lets the serializer fill its map from the JSON.
			JSONObject json = new JSONObject(actionTrackerJson);
			ActionTracker actionTracker = new ActionTracker();
			Core.JSON.JSONSerializer.Deserialize(json, actionTracker);
			return actionTracker;
		}
	}
}
