/*
 * Keeps one process-wide ActionTracker, loaded lazily from a file in Unity's persistent data
 * folder and written back in full after every tracked action.
 */
using System;
using System.IO;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	public sealed class LocalActionTracker
	{
		public const string MISSION_ATTEMPTED_PREFIX = "mission_attempted_";
		private static ActionTracker actionTracker = null;
		
		public LocalActionTracker()
		{
		}
		
		public static TrackedAction TrackAction(string actionID, DateTime timestamp)
		{
			// Reading the property first ensures the tracker is loaded, which CacheState relies on
			// because it uses the static field directly.
			TrackedAction ret = ActionTracker.TrackAction(actionID, timestamp);
			CacheState();
			return ret;
		}
		
		public static ActionTracker ActionTracker
		{
			get
			{
				if (actionTracker != null)
				{
					return actionTracker;
				}
				
				// The file holds a single line of JSON, so only the first line is read; a missing
				// file or a null result falls back to a new tracker.
				if (File.Exists(CachePath))
				{
					using (StreamReader reader = new StreamReader(CachePath))
					{
						string json = reader.ReadLine();
						actionTracker = Poker.Shared.DataModel.ActionTracker.Deserialize(json);
					}
				}
				
				if (actionTracker == null)
				{
					actionTracker = new ActionTracker();
				}
				
				return actionTracker;
			}
		}
		
		private static void CacheState()
		{
			string json = Poker.Shared.DataModel.ActionTracker.Serialize(actionTracker);
			// Overwrites the whole file on every call.
			using (StreamWriter writer = new StreamWriter(CachePath))
			{
				writer.WriteLine(json);
			}
		}
		
		private static string CachePath 
		{
			get 
			{ 
				return Application.persistentDataPath + "/trackedactions"; 
			}
		}
	}
}
