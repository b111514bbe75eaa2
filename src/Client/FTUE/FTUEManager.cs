/*
 * Holds tutorial (FTUE) state in static fields. Init builds lookup maps from a manifest of steps
 * and help menus, LoadFTUEEvents fills the completed list from saved data, and CheckEvent decides
 * whether a step may show now. MarkFTUEEventComplete and SkipFTUE add to the completed list and
 * write it to cloud storage through StorageAPI. Step keys and group ids share one completed list,
 * so a group counts as done once its id is present. Only Init fills the manifest maps, so lookups
 * before it find nothing, while the completed list survives Dispose and a later Init.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.API;
using Logger = Core.Logger;

namespace Poker.Client.FTUE 
{
	public static class FTUEManager
	{
        /// <summary>
        /// Group ids. When a group's last step finishes, the id itself is added to the completed
        /// list, and LoadFTUEEvents also adds them for accounts already past the matching missions.
        /// </summary>
        public const string FTUE_GROUP_MANAGE = "MANAGE";
        public const string FTUE_GROUP_SECOND_MISSION = "SECOND_MISSION";
        public const string FTUE_GROUP_RECRUIT = "RECRUIT";

		/// <summary>
		/// Step keys, looked up in the manifest map and stored in the completed list once done.
		/// </summary>
		public const string FTUE_SHOW_INTRODUCTION = "FTUE_SHOW_INTRODUCTION";
		public const string FTUE_FIRST_BATTLE = "FTUE_FIRST_BATTLE";
		public const string FTUE_FIRST_BATTLE_INTRO = "FTUE_FIRST_BATTLE_INTRO";
		public const string FTUE_TEACH_CARD_SELECTION = "FTUE_TEACH_CARD_SELECTION";
		public const string FTUE_FIRST_BATTLE_COMPLETE = "FTUE_FIRST_BATTLE_COMPLETE";
		public const string FTUE_IGNORE_DOUBLE_XP = "FTUE_IGNORE_DOUBLE_XP";
		public const string FTUE_BEGIN_SECOND_MISSION_NARRATIVE = "FTUE_BEGIN_SECOND_MISSION_NARRATIVE";
		public const string FTUE_BEGIN_SECOND_MISSION = "FTUE_BEGIN_SECOND_MISSION";
		public const string FTUE_SELECT_SECOND_MISSION = "FTUE_SELECT_SECOND_MISSION";
		public const string FTUE_CONFIRM_SECOND_MISSION = "FTUE_CONFIRM_SECOND_MISSION";
		public const string SHOW_FIRST_BETTING_HAND = "SHOW_FIRST_BETTING_HAND";
		public const string SHOW_BETTING_ENABLED_DIALOG = "SHOW_BETTING_ENABLED_DIALOG";
		public const string FTUE_SECOND_BATTLE_COMPLETE = "FTUE_SECOND_BATTLE_COMPLETE";
		public const string FTUE_ENTER_RECRUIT_INTRO = "FTUE_ENTER_RECRUIT_INTRO";
		public const string FTUE_ENTER_RECRUIT = "FTUE_ENTER_RECRUIT";
		public const string FTUE_SELECT_PREMIUM_RECRUIT_STORE_ENTRY = "FTUE_SELECT_PREMIUM_RECRUIT_STORE_ENTRY";
		public const string FTUE_SELECT_PREMIUM_RECRUIT = "FTUE_SELECT_PREMIUM_RECRUIT";
		public const string FTUE_CONFIRM_PREMIUM_RECRUIT = "FTUE_CONFIRM_PREMIUM_RECRUIT";
		public const string FTUE_ENTER_MANAGE_INTRO = "FTUE_ENTER_MANAGE_INTRO";
		public const string FTUE_ENTER_MANAGE = "FTUE_ENTER_MANAGE";
		public const string FTUE_EXPLAIN_MANAGEMENT = "FTUE_EXPLAIN_MANAGEMENT";
		public const string FTUE_ENTER_MANAGE_FROM_SELECTOR = "FTUE_ENTER_MANAGE_FROM_SELECTOR";
		public const string FTUE_SELECT_EDIT_DECK = "FTUE_SELECT_EDIT_DECK";
		public const string FTUE_PICK_UP_CARD = "FTUE_PICK_UP_CARD";
		public const string FTUE_DROP_IN_ACE_SLOT = "FTUE_DROP_IN_ACE_SLOT";
		public const string FTUE_EXPLAIN_NEW_COMMANDER = "FTUE_EXPLAIN_NEW_COMMANDER";
		public const string FTUE_CLICK_DONE_AFTER_MANAGE = "FTUE_CLICK_DONE_AFTER_MANAGE";
		public const string FTUE_RETURN_HOME_FROM_MANAGE = "FTUE_RETURN_HOME_FROM_MANAGE";
		public const string FTUE_ENTER_MISSION_SELECT_FROM_MANAGE = "FTUE_ENTER_MISSION_SELECT_FROM_MANAGE";
		public const string FTUE_FIRST_VISIT_UPGRADE = "FTUE_FIRST_VISIT_UPGRADE";
		public const string FTUE_FIRST_VISIT_PROMOTION = "FTUE_FIRST_VISIT_PROMOTION";
		public const string FTUE_FIRST_VISIT_ALL = "FTUE_FIRST_VISIT_ALL";
		public const string FTUE_THIRD_BATTLE_SHOW_HELP = "FTUE_THIRD_BATTLE_SHOW_HELP";
		public const string FTUE_FIRST_VISIT_FORTRESS = "FTUE_FIRST_VISIT_FORTRESS";
		public const string SHOW_ALLIES_ENABLED_DIALOG = "SHOW_ALLIES_ENABLED_DIALOG";
		public const string SHOW_AFFINITY_DIALOG = "SHOW_AFFINITY_DIALOG";
		public const string SHOW_DEATH_DIALOG = "SHOW_DEATH_DIALOG";
		public const string SHOW_PROFILE_SETUP = "SHOW_PROFILE_SETUP";
		public const string SHOW_ARMOR_DIALOG = "SHOW_ARMOR_DIALOG";
		public const string TARGETING_DIALOG = "TARGETING_DIALOG";
		public const string SPEC_OPS_DIALOG = "SPEC_OPS_DIALOG";
		public const string SKIP_MOTD_FIRST_PLAY = "SKIP_MOTD_FIRST_PLAY";
		public const string HEALER_DIALOG = "HEALER_DIALOG";
		public const string SHOW_NOTIF_SETTINGS_JEWEL = "SHOW_NOTIF_SETTINGS_JEWEL";

		public const string LOG_CATEGORY = "FTUE Manager";
		/// <summary>
		/// Marker that SkipFTUE puts in the completed list; while it is present, CheckEvent rejects
		/// every step.
		/// </summary>
		private const string FTUE_SKIPPED = "FTUE_SKIPPED";

		private static FTUEManifest ftueManifest;
		private static Dictionary<string, FTUEEvent> ftueEventMap = new Dictionary<string, FTUEEvent>();
		private static Dictionary<string, FTUEHelpMenuDef> ftueHelpMenuMap = new Dictionary<string, FTUEHelpMenuDef>();
        /// <summary>
        /// Maps each group id to the highest GroupIndex among its enabled events, filled by Init;
        /// MarkFTUEEventComplete compares against it to tell when a group is finished.
        /// </summary>
        private static StringIntegerMap ftueEventGroupToLastIndexMap = new StringIntegerMap();

		/// <summary>
		/// Keys of finished steps, finished group ids and the skip marker; this is the only data
		/// that is saved and loaded.
		/// </summary>
		private static StringList completedEvents = new StringList();

		/// <summary>
		/// Accepts either a raw JSON TextAsset or an FTUEManifest that is already built, and fills
		/// the event, help menu and group index maps from it.
		/// </summary>
		public static void Init(UnityEngine.Object data)
		{
			// Clears the maps first so that calling Init again does not log every key as a
			// duplicate; completed events are left untouched.
			Dispose();

			TimerUtils.Mark("Loading FTUE");

			// If a text asset was passed in then convert it to JSON and use that to intialize the manifest.
			// Otherwise it has already been converted and we can just use that asset to intialize the manifest.
			var textAsset = data as TextAsset;
			if (textAsset != null)
			{
				var jsonData = new JSONObject(textAsset.text);
				ftueManifest = ScriptableObject.CreateInstance<FTUEManifest>();
				ftueManifest.Init(new List<JSONObject>(){ jsonData });
			}
			else
			{
				ftueManifest = data as FTUEManifest;
			}

			TimerUtils.Record("");

			// For duplicate keys the first event is kept and an error is logged. Example: enabled
			// events in group RECRUIT with GroupIndex 0, 1 and 2 leave 2 in the group map, and
			// disabled events never count toward it.
			for (int i = 0 ; i < ftueManifest.Events.Length; i++)
			{
				if (ftueEventMap.ContainsKey(ftueManifest.Events[i].Key))
				{
					Logger.LogError(LOG_CATEGORY, "Map already contains event with key: " + ftueManifest.Events[i].Key);
					continue;
				}

				ftueEventMap.Add(ftueManifest.Events[i].Key, ftueManifest.Events[i]);

                if (ftueManifest.Events[i].Enabled && !string.IsNullOrEmpty(ftueManifest.Events[i].GroupId))
                {
                    if (!ftueEventGroupToLastIndexMap.ContainsKey(ftueManifest.Events[i].GroupId))
                    {
                        ftueEventGroupToLastIndexMap.Add(ftueManifest.Events[i].GroupId, ftueManifest.Events[i].GroupIndex);
                    }
                    else if(ftueEventGroupToLastIndexMap[ftueManifest.Events[i].GroupId]  < ftueManifest.Events[i].GroupIndex)
                    {
                        ftueEventGroupToLastIndexMap[ftueManifest.Events[i].GroupId] = ftueManifest.Events[i].GroupIndex;
                    }
                    
                }

				Logger.Log(LOG_CATEGORY, ftueManifest.Events[i].ToString());
			}
			
			// Help menu defs are keyed by Id, and the first one wins on duplicates in the same
			// way.
			for (int i = 0 ; i < ftueManifest.HelpDefs.Length ; i++)
			{
				if (ftueHelpMenuMap.ContainsKey(ftueManifest.HelpDefs[i].Id))
				{
					Logger.LogError(LOG_CATEGORY, "Map already contains menu def with id: " + ftueManifest.HelpDefs[i].Id);
					continue;
				}
				
				ftueHelpMenuMap.Add(ftueManifest.HelpDefs[i].Id, ftueManifest.HelpDefs[i]);
				Logger.Log(LOG_CATEGORY, ftueManifest.HelpDefs[i].ToString());
			}
		}

		/// <summary>
		/// Releases the manifest and its maps but keeps the completed list, so progress is not lost
		/// across a re-init.
		/// </summary>
		public static void Dispose()
		{
			ftueEventMap.Clear();
			ftueHelpMenuMap.Clear();
            ftueEventGroupToLastIndexMap.Clear();
			ftueManifest = null;
		}

		/// <summary>
		/// Returns whether a step should show now. With includeCompleted true, steps or groups
		/// already done also return true. The skip marker overrides everything, and a key unknown
		/// to the manifest returns false.
		/// </summary>
		public static bool CheckEvent(string key, bool includeCompleted = false)
		{
			if (completedEvents.Contains(FTUE_SKIPPED))
			{
				return false;
			}
			
			if (completedEvents.Contains(key))
			{
				return includeCompleted;
			}
			
			var ftueEvent = FindEvent(key);
			if (ftueEvent == null)
			{
				return false;
			}

            // Dependencies are only checked for events that belong to a group, and every listed
            // dependency must already be in the completed list. The event's own CanTrigger is the
            // last gate.
            if (!string.IsNullOrEmpty(ftueEvent.GroupId))
            {
                if (completedEvents.Contains(ftueEvent.GroupId))
                {
                    return includeCompleted;
                }
                else
                {
                    foreach (string eventId in ftueEvent.EventDependencies)
                    {
                        if (!completedEvents.Contains(eventId))
                            return false;
                    }
                }
            }
			
			if (!ftueEvent.CanTrigger())
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Records a step once. Repeated calls return early, so the analytics event and the save
		/// happen only on the first completion.
		/// </summary>
		public static void MarkFTUEEventComplete(string key)
		{
			if (completedEvents.Contains(key))
			{
				return;
			}

			// anylitics
			GA.API.Design.NewEvent("FTUE:Step Complete:" + key);

            var ftueEvent = FindEvent(key);
            // Example: if a group's last index is 2, completing its step with GroupIndex 2 also
            // records the group id and logs group completion. After that the step key is added and
            // everything is saved. Steps without a group only add their key.
            if (ftueEvent != null && !string.IsNullOrEmpty(ftueEvent.GroupId))
            {
                if(ftueEvent.GroupIndex >= ftueEventGroupToLastIndexMap[ftueEvent.GroupId])
                {
                    //if this is the last event in group, add it to completed list 
                    completedEvents.Add(ftueEvent.GroupId);
                    LogFTUEGroupEvent("FTUE:GROUP_COMPLETE", key);
                }
            }
			
			completedEvents.Add(key);
			SaveFTUEEvents();
		}

		#region Data Persistence


		/// <summary>
		/// Writes the whole completed list as a completedEvents array and hands it to StorageAPI.
		/// It runs after every change, not in batches.
		/// </summary>
		public static void SaveFTUEEvents()
		{
			var data = new JSONObject();
			var completedEventsList = new JSONObject();
			data.AddField("completedEvents", completedEventsList);
			
			for (int i = 0; i < completedEvents.Count; i++)
			{
				completedEventsList.Add(completedEvents[i]);
			}
			
			//write to cloud storage
			StorageAPI.Instance.SaveFTUEData(data, null, null);
		}
		
		/// <summary>
		/// Replaces the completed list with the strings in completedEvents. Missing or non-array
		/// data leaves the current list as it was, and entries that are not strings or are empty
		/// are dropped.
		/// </summary>
		public static void LoadFTUEEvents(JSONObject ftueData)
		{
			if(ftueData == null || ftueData["completedEvents"] == null || !ftueData["completedEvents"].IsArray)
			{
				return;
			}
			
			completedEvents.Clear();
			foreach (var eventValue in ftueData["completedEvents"].list)
			{
				if (!eventValue.IsString || string.IsNullOrEmpty(eventValue.str))
				{
					continue;
				}
				
				completedEvents.Add(eventValue.str);
			}
			
			// If this is a veteran account that just got added to the new FTUE system then mark
			// the groups they are already past as complete so they skip these FTUEs. We size check
			// the veterans against the next available mission id.
			int missionNumber = int.Parse(PlayerModel.Instance.GetNextAvailableMissionDef().Id);
			// int.Parse throws if the next mission id is not a number. Example: a saved list with
			// no groups and next mission 3 gains SECOND_MISSION but not the manage steps; with
			// next mission 4 it gains both.
			if (!completedEvents.Contains(FTUE_GROUP_SECOND_MISSION))
			{
				// If they've done the recruit FTUE or played past the second mission
				// then we don't want to show the second mission FTUE now.
				if (completedEvents.Contains(FTUE_GROUP_RECRUIT) || missionNumber > 2)
				{
					completedEvents.Add(FTUE_GROUP_SECOND_MISSION);
				}
			}
			
			// Players already past the manage group, or beyond mission 3, get the two manage exit
			// steps marked done so those prompts do not appear.
			if (completedEvents.Contains(FTUE_GROUP_MANAGE) || missionNumber > 3)
			{
				if (!completedEvents.Contains(FTUE_ENTER_MISSION_SELECT_FROM_MANAGE))
				{
					completedEvents.Add(FTUE_ENTER_MISSION_SELECT_FROM_MANAGE);
				}
				
				if (!completedEvents.Contains(FTUE_RETURN_HOME_FROM_MANAGE))
				{
					completedEvents.Add(FTUE_RETURN_HOME_FROM_MANAGE);
				}
			}


			// Walks backwards so RemoveAt does not shift entries not yet visited. Group ids, the
			// skip marker and keys not in the manifest find no event and are always kept. Init
			// must run first, or FindEvent returns null for everything and nothing is removed.
			for (int i = completedEvents.Count - 1; i >= 0; i--)
			{
				var completedEvent = completedEvents[i];
				var ftueEvent = FindEvent(completedEvent);
				if (ftueEvent != null && !string.IsNullOrEmpty(ftueEvent.GroupId) && !completedEvents.Contains(ftueEvent.GroupId))
				{
					//remove any ids for events that still exist, but whoes parent group completion event does not exist. caused by bug in group logic
					completedEvents.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Empties the in-memory list and deletes the local cache file if it exists. It writes
		/// nothing to cloud storage, so a later save or load decides what persists.
		/// </summary>
		public static void ClearFTUEEvents()
		{
			completedEvents.Clear();
			if (File.Exists(CachePath)) File.Delete(CachePath);
		}
		
		private static string CachePath
		{
			get { return Application.temporaryCachePath + "/ftue_events"; }
		}
		#endregion
		
		/// <summary>
		/// Returns null for unknown keys, including before Init has run.
		/// </summary>
		public static FTUEEvent FindEvent(string key)
		{
			FTUEEvent ftueEvent = null;
			ftueEventMap.TryGetValue(key, out ftueEvent);
			return ftueEvent;
		}
		
		/// <summary>
		/// A plain membership test. Unlike CheckEvent, it ignores the skip marker and the manifest.
		/// </summary>
		public static bool FTUEEventComplete(string key)
		{
			return completedEvents.Contains(key);
		}
		
		/// <summary>
		/// Returns the first def with a matching location in dictionary enumeration order, or null
		/// if none matches.
		/// </summary>
		public static FTUEHelpMenuDef FindHelpMenuDef(FTUEHelpMenuDef.Locations location)
		{
			foreach (var ftueHelpDef in ftueHelpMenuMap.Values)
			{
				if (ftueHelpDef.Location == location)
				{
					return ftueHelpDef;
				}
			}
			
			return null;
		}
		
		public static FTUEHelpMenuDef FindHelpMenuDef(string id)
		{
			FTUEHelpMenuDef ftueHelpDef = null;
			if (ftueHelpMenuMap.TryGetValue(id, out ftueHelpDef))
			{
				return ftueHelpDef;
			}
			return null;
		}
		
		/// <summary>
		/// Returns the first unfinished event whose acquired-class trigger matches this class. It
		/// does not go through CheckEvent, so the skip marker and CanTrigger are not applied here.
		/// </summary>
		public static FTUEEvent FindAcquiredClassEvent(string unitClass)
		{
			foreach (var ftueEvent in ftueEventMap.Values)
			{
				if (ftueEvent.HasAcquiredUnitClassTrigger(unitClass))
				{
					if (!completedEvents.Contains(ftueEvent.Key))
					{
						return ftueEvent;
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// True for events with no group dependency; otherwise the dependency group must be in the
		/// completed list. A null event fails.
		/// </summary>
		public static bool EventMeetsGroupDependencyRequirement(FTUEEvent ftueEvent)
		{
			if (ftueEvent == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(ftueEvent.GroupDependency))
			{
				return true;
			}
			
			return completedEvents.Contains(ftueEvent.GroupDependency);
		}
		
		/// <summary>
		/// After this call CheckEvent returns false for every step. The marker is saved like any
		/// completed key.
		/// </summary>
		public static void SkipFTUE()
		{
			completedEvents.Add(FTUE_SKIPPED);
			SaveFTUEEvents();
		}

		/// <summary>
		/// Calls CheckEvent without includeCompleted, so only a deal override step that is still
		/// pending and able to trigger is returned.
		/// </summary>
		public static FTUEEvent FindDealOverrideEvent()
		{
			foreach (var ftueEvent in ftueEventMap.Values)
			{
				if (ftueEvent.Action == FTUEEvent.Actions.DealOverride && CheckEvent(ftueEvent.Key))
				{
					return ftueEvent;
				}
			}

			return null;
		}

		/// <summary>
		/// Sends an analytics event tagged with the step's group id. Steps without a group, and
		/// unknown keys, send nothing.
		/// </summary>
		public static void LogFTUEGroupEvent(string eventId, string ftueEventId)
		{
			var ftueEvent = FindEvent(ftueEventId);
			if (ftueEvent == null || string.IsNullOrEmpty(ftueEvent.GroupId)) return;
			
			var analyticsEvent = Analytics.AnalyticsManager.CreateEvent(eventId, string.Empty, true);
			if (analyticsEvent != null)
			{
				analyticsEvent.AddAttribute("FTUE Group Id", ftueEvent.GroupId);
			}
		}

		/// <summary>
		/// Linear scan over all loaded events, matching GameState by string equality.
		/// </summary>
		private static List<FTUEEvent> GetEventsInGameState(string gameState)
		{
			var retVal = new List<FTUEEvent>();
			foreach (var val in ftueEventMap.Values)
			{
				if (val.GameState == gameState)
				{
					retVal.Add(val);
				}
			}
			
			return retVal;
		}

		/// <summary>
		/// Collects the asset keys of steps in the given state that are reachable now, so they can
		/// be loaded ahead of time. The set drops keys shared by several steps, and an empty state
		/// yields an empty set.
		/// </summary>
		public static HashSet<string> GetFTUEDialogPreloadAssetKeys(string gameState)
		{
			var retVal = new HashSet<string>();
			if (string.IsNullOrEmpty(gameState))
			{
				return retVal;
			}

			var ftueEvents = GetEventsInGameState(gameState);
			for (int i = 0 ; i < ftueEvents.Count ; i++)
			{
				// If this FTUE event doesn't have an associated asset, then skip it.
				if (string.IsNullOrEmpty(ftueEvents[i].AssetKey))
				{
					continue;
				}

				// If the event doesn't meet its group dependency then skip it... We can't determine
				// linear dependency from isolated steps but we can from clusters of related events.
				if (!EventMeetsGroupDependencyRequirement(ftueEvents[i]))
				{
					continue;
				}

				// If the FTUE event can be triggered or is already completed then it's time to preload this asset.
				// Player is at or past this FTUE step.
				if (ftueEvents[i].CanTrigger() || CheckEvent(ftueEvents[i].Key))
				{
					retVal.Add(ftueEvents[i].AssetKey);
				}
			}

			return retVal;
		}
	}

}
