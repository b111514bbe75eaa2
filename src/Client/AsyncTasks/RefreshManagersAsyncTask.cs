/*
 * Loads every data-driven manager the game needs at startup from preloaded asset bundles. DoTask
 * preloads all the data bundles in one request. The callback starts the RefreshManagers coroutine
 * on MonoBehaviourProxy, because this task cannot host coroutines itself. The coroutine first
 * initializes analytics and sends a start event. It then feeds each manager its data asset in a
 * fixed order, yielding at the end of a frame between most steps and recording timer and memory
 * marks after each. Finally it unloads the preloaded bundles, completes the task, sends a
 * managers-loaded event and dumps the memory log.
 */
using System.Collections.Generic;
using Core;
using Poker.Client.Analytics;
using Poker.Client.API;
using Poker.Client.GameStates.Battle;
using Poker.Client.Managers;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Poker.Client.AsyncTasks
{
	public class RefreshManagersAsyncTask : AsyncTask
	{
        //--- Constants ---
        public const string LOG_CATEGORY = "Refresh Managers Async Task";

        //--- Fields ---
        private AssetManager.AssetLoadProxy assetLoadProxy;

        //--- Constructors ---
		public RefreshManagersAsyncTask () : base()
		{
		}

        //--- Methods ---
		public override void DoTask()
		{
            // Preload the asset bundles here so that we can wait to complete until all bundles is ready to go
            // this should reduce load lag from missing asset bundles and have the proper progress bars appear
            StringList preloadList = new StringList()
            {
                "data_achievements",
                "data_audio",
                "data_missionmanifest",
                "data_boosts",
                "data_calendar",
                "data_calendarevents",
                "data_fieldpromotiondata",
                "data_ftue",
                "data_gamesettings",
                "data_localization",
                "data_playerdefaults",
                "data_playersettings",
                "data_pokerrules",
                "data_unitmanifest",
                "data_calendar",
                "data_motd",
                "data_notifications",
                "data_playerrequirements",
                "data_items",
                "data_gachadefinitions",
                "data_npc",
                "data_analytics",
                "data_skillmanifest",
                "data_leaderboards",
                "data_fonts",
                "data_itemdrops",
                "data_gametips"
            };

            // The proxy is kept in a field so the coroutine can unload this same load through its
            // LoadHandle once every manager has read its asset.
            assetLoadProxy = AssetManager.PreloadAssets(preloadList, OnAssetManagerPreloadComplete, true);
		}

        private void OnAssetManagerPreloadComplete(AssetManager.AssetLoadProxy assetLoadProxy)
        {
            // The callback's proxy argument is not used; the coroutine works from the field set in
            // DoTask.
            MonoBehaviourProxy.Instance.StartCoroutine(RefreshManagers());
        }

        private System.Collections.IEnumerator RefreshManagers()
        {
            // Track memory
            TimerUtils.Mark("Beginning Manager Refresh");
            MemoryUtils.Record("Begin", "Refresh Managers");

            // Analytics is initialized first, so the start event below is recorded before any
            // manager loads, and the managers-loaded event at the end can also be created.
            Poker.Client.Analytics.AnalyticsManager.Init();

            // Track Start event here just to make sure its the first thing sent and potentially useful
            Poker.Client.Analytics.AnalyticsEvent startEvent = Poker.Client.Analytics.AnalyticsManager.CreateEvent("LF:START", string.Empty, true);
            // CreateEvent can return null, as the check shows, and then nothing is recorded.
            // ElapsedTime is Time.realtimeSinceStartup, the seconds since the app started
            // regardless of time scale. For example, it is 4.2 if this runs 4.2 seconds after
            // launch.
            if (startEvent != null)
            {
                startEvent.AddMetric("ElapsedTime", Time.realtimeSinceStartup);
                Poker.Client.Analytics.AnalyticsManager.RecordEvent(startEvent);
            }

            Logger.Log(LOG_CATEGORY, "Beginning Refresh");

            // Track memory
            TimerUtils.Record("Analytics Init Complete");
            MemoryUtils.Record("Analytics", "Refresh Managers");

            // AchievementsManager
            Object asset = AssetManager.GetObject("data_achievements");

            // Every step below follows one pattern: fetch the asset by key from the preloaded
            // bundles, pass it to a manager's Init or DeserializeData, then log and record timing
            // and memory.
            Poker.Shared.Managers.AchievementManager.Init(asset);

            Logger.Log(LOG_CATEGORY, "Loaded data_achievements");

            // Track memory
            TimerUtils.Record("Achievement Init Complete");
            MemoryUtils.Record("Achievements", "Refresh Managers");

            // Each WaitForEndOfFrame lets the current frame finish before the next manager loads,
            // spreading startup work over many frames instead of one long stall.
            yield return new WaitForEndOfFrame();

            // leaderboard
            asset = AssetManager.GetObject("data_leaderboards");
			Poker.Shared.Managers.LeaderboardManager.Init(asset);
			Logger.Log(LOG_CATEGORY, "Loaded data_leaderboards");

            TimerUtils.Record("Leaderboard Init Complete");
			MemoryUtils.Record("Leaderboards", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// First Time Users
            asset = AssetManager.GetObject("DATA_FTUE");
			Poker.Client.FTUE.FTUEManager.Init(asset);
			Logger.Log(LOG_CATEGORY, "Loaded DATA_FTUE");

			// Track memory
			TimerUtils.Record("FTUE Init Complete");
			MemoryUtils.Record("FTUE", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// Boosts
			asset = AssetManager.GetObject("DATA_BOOSTS");
			Poker.Shared.Managers.BoostManager.Init(asset);

			MemoryUtils.Record("Boosts", "Refresh Managers");
			Logger.Log(LOG_CATEGORY, "Loaded DATA_BOOSTS");

			// Track memory
			TimerUtils.Record("Boosts Manager Init Complete");

			yield return new WaitForEndOfFrame();

			// Skill Manager
			asset = AssetManager.GetObject("data_skillmanifest");

			// The skill manifest is loaded first. The effect classes are registered afterwards,
			// each registration mapping a name string to the Type that implements that skill
			// effect.
			SkillManager.Init(asset);
			// Seven effect names are registered, each identical to its class name; for example,
			// DirectDMGToEnemy maps to typeof(DirectDMGToEnemy).
			SkillManager.RegisterSkillEffectClass("DamageToPlayerMod", typeof(DamageToPlayerMod));
			SkillManager.RegisterSkillEffectClass("DirectDMGToEnemy", typeof(DirectDMGToEnemy));
			SkillManager.RegisterSkillEffectClass("DirectDMGToPlayer", typeof(DirectDMGToPlayer));
			SkillManager.RegisterSkillEffectClass("EnemyStatMod", typeof(EnemyStatMod));
			SkillManager.RegisterSkillEffectClass("PlayerHOT", typeof(PlayerHOT));
			SkillManager.RegisterSkillEffectClass("PlayerStatMod", typeof(PlayerStatMod));
			SkillManager.RegisterSkillEffectClass("EnemyTurnCounterMod", typeof(EnemyTurnCounterMod));

			Logger.Log(LOG_CATEGORY, "Loaded DATA_SKILLS");

			// Track memory
			TimerUtils.Record("Skill Manager Init Complete");
            MemoryUtils.Record("Skills", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// Audio Manager
			asset = AssetManager.GetObject("DATA_AUDIO");

			// AudioGroup resolves its member ids through AudioManager.FindAudioDef and skips ids
			// it cannot find, so group contents depend on the definitions this Init loads.
			Poker.Client.Audio.AudioManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded DATA_AUDIO");

			// Track memory
			TimerUtils.Record("Audio Init Complete");
            MemoryUtils.Record("Audio", "Refresh Managers");

            yield return new WaitForEndOfFrame();

            // Game Settings
            asset = AssetManager.GetObject("DATA_GAMESETTINGS");

			Poker.Shared.DataModel.GameSettings.DeserializeData(asset);
            // UISettingsManager.Init takes no asset. It runs right after GameSettings is filled,
            // in the same frame.
            Poker.Client.UI.UISettingsManager.Init();

			Logger.Log(LOG_CATEGORY, "Loaded DATA_GAMESETTINGS");

			// Track memory
			TimerUtils.Record("GameSettings Init Complete");
            MemoryUtils.Record("Game Settings", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// Localization Manager
			asset = AssetManager.GetObject("DATA_LOCALIZATION");

			// Localization is loaded here as well as in RefreshLocManagersAsyncTask, with the same
			// LoadCSV call and the same false flag.
			Localization.LoadCSV(asset, false);

			Logger.Log(LOG_CATEGORY, "Loaded DATA_LOCALIZATION");

			// Track memory
			TimerUtils.Record("Localization Init Complete");
            MemoryUtils.Record("Localization", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// Poker Rules Manager
			asset = AssetManager.GetObject("DATA_POKERRULES");

			PokerManager.DeserializeData(asset);

			Logger.Log(LOG_CATEGORY, "Loaded DATA_POKERRULES");

			// Track memory
			TimerUtils.Record("Poker Rules Init Complete");
            MemoryUtils.Record("Poker rules", "Refresh Managers");

            yield return new WaitForEndOfFrame();

			// Field Promotion
			asset = AssetManager.GetObject("DATA_FIELDPROMOTIONDATA");

			FieldPromotionManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded DATA_FIELDPROMOTIONDATA");

			// Track memory
			TimerUtils.Record("Field Promotion Init Complete");
            MemoryUtils.Record("Field Promotion", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// Unit/Cars Manager
			asset = AssetManager.GetObject("data_unitmanifest");

			Poker.Shared.Managers.UnitManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded DATA_UNITS");

			// Track memory
			TimerUtils.Record("Units Init Complete");
            MemoryUtils.Record("Units", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// Battlefield Manager
			asset = AssetManager.GetObject("data_missionmanifest");

			Poker.Shared.Managers.MissionManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded DATA_BATTLEFIELDDATA");

			// Track memory
			TimerUtils.Record("Battlefield Data Init Complete");
            MemoryUtils.Record("Mission Manager", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// Player Settings Manager
			asset = AssetManager.GetObject("DATA_PLAYERSETTINGS");
			PlayerSettingsManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded DATA_PLAYERSETTINGS");

			// Track memory
			TimerUtils.Record("PLayer Settings Init Complete");
            MemoryUtils.Record("Player Settings", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// MOTD and Bulletin Manager
			asset = AssetManager.GetObject("data_motd");

			MOTDManager.Init(asset);

            Logger.Log(LOG_CATEGORY, "Loaded data_motd");

			// Track memory
			TimerUtils.Record("MOTD Init Complete");
            MemoryUtils.Record("MOTD", "Refresh Managers");

			yield return new WaitForEndOfFrame();

			// Player Requirement Manager
			asset = AssetManager.GetObject("data_playerrequirements");
			PlayerRequirementManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded data_playerrequirements");

			// Track memory
			TimerUtils.Record("Player Requirements Init Complete");
            MemoryUtils.Record("Player Reqs", "Refresh Managers");

            yield return new WaitForEndOfFrame();

			// CalendarEntryManager
			asset = AssetManager.GetObject("data_calendar");
			CalendarEntryManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded data_calendar");

			// Track memory
			TimerUtils.Record("Calender Entry Init Complete");
            MemoryUtils.Record("Calendar Entry", "Refresh Managers");

            yield return new WaitForEndOfFrame();

			// CalendarEventManager
			asset = AssetManager.GetObject("data_calendarevents");

			CalendarEventManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded data_calendarevents");

			// Track memory
			TimerUtils.Record("Calendar Event Init Complete");
            MemoryUtils.Record("Calender Event", "Refresh Managers");

            yield return new WaitForEndOfFrame();

			// Item Manager
			asset = AssetManager.GetObject("data_items");
			ItemManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded data_items");

			// Track memory
			TimerUtils.Record("Items Init Complete");
            MemoryUtils.Record("Items", "Refresh Managers");

            yield return new WaitForEndOfFrame();

			// Gacha Definition Manager
			asset = AssetManager.GetObject("data_gachadefinitions");
			Poker.Shared.Managers.GachaDefinitionManager.Init(asset);

			Logger.Log(LOG_CATEGORY, "Loaded data_gachadefinitions");

			// Track memory
			TimerUtils.Record("Gacha Definition Init Complete");
            MemoryUtils.Record("Gacha Definition", "Refresh Managers");

            // Notification Manager
            asset = AssetManager.GetObject("data_notifications");
            // No frame wait separates gacha definitions from notifications, so both managers load
            // in the same frame.
            Poker.Shared.Managers.NotificationManager.Init(asset);

            Logger.Log(LOG_CATEGORY, "Loaded data notifications");

            // Track memory
            TimerUtils.Record("Notifications Init Complete");
            MemoryUtils.Record("Notification Manager", "Refresh Managers");

            // After this wait, the NPC allied commanders load through a call that is given no
            // asset from the preload list.
            yield return new WaitForEndOfFrame();

			// NPC Manager
			Poker.Shared.Managers.AlliedCommanderManager.LoadNPCAlliedCommanders();

			Logger.Log(LOG_CATEGORY, "Loaded NPC allied commanders");

			// Track memory
			TimerUtils.Record("NPC Init Complete");
            MemoryUtils.Record("NPC", "Refresh Managers");

            yield return new WaitForEndOfFrame();

            // Font Manager
            FontManager.Init(AssetManager.GetObject("data_fonts"));

            // The data_fonts asset is fetched inline and handed straight to FontManager.Init. Item
            // drops and game tips below follow the same pattern.
            Logger.Log(LOG_CATEGORY, "Loaded Fonts");

            // Track memory
            TimerUtils.Record("FontManager Init Complete Complete");
            MemoryUtils.Record("Fonts", "Refresh Managers");

            yield return new WaitForEndOfFrame();

            // Item Drop Manager
            Poker.Shared.Managers.ItemDropManager.Init(AssetManager.GetObject("data_itemdrops"));

			Logger.Log(LOG_CATEGORY, "Loaded Item Drop Data");

			// Track memory
            TimerUtils.Record("ItemDropManager Init Complete Complete");
            MemoryUtils.Record("Item Drops", "Refresh Managers");

            yield return new WaitForEndOfFrame();

            // Game Tips Manager
            Poker.Shared.Managers.GameTipManager.Init(AssetManager.GetObject("data_gametips"));

            Logger.Log(LOG_CATEGORY, "Loaded Game Tip Data");

            // Track memory
            TimerUtils.Record("GameTipManager Init Complete Complete");
            MemoryUtils.Record("Game Tips", "Refresh Managers");

            yield return new WaitForEndOfFrame();

            // Unloading uses the LoadHandle of the proxy stored in DoTask and comes only after
            // every manager has fetched its asset.
            AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);

			Logger.Log(LOG_CATEGORY, "Completed refresh");
			TimerUtils.Record("Refresh Manager Complete");

            MemoryUtils.Record("Asset Manager Unload", "Refresh Managers");

            // Complete fires before the managers-loaded event, so Completed listeners run, and may
            // start the next task, before that event is recorded.
            Complete();

            Poker.Client.Analytics.AnalyticsEvent loadEvent = Poker.Client.Analytics.AnalyticsManager.CreateEvent("LF:MANAGERS_LOADED", string.Empty, true);
            if (loadEvent != null)
            {
                // This metric is again seconds since launch, so subtracting the start event's
                // value gives roughly the coroutine's duration. For example, 4.2 and 9.7 give
                // about 5.5 seconds.
                loadEvent.AddMetric("ElapsedTime", Time.realtimeSinceStartup);
                Poker.Client.Analytics.AnalyticsManager.RecordEvent(loadEvent);
            }

            MemoryUtils.Record("Complete", "Refresh Managers");
            MemoryUtils.Dump();
        }

        /*
        * Asset bundle callbacks
        */
        
        private void OnBundleLoadFailure(string bundleID)
        {
	        
        }
	}
}
