/*
 * Runs the startup load in a fixed order. It initialises GameSparks and checks the release info
 * while waiting for data. It then loads the asset manifest, refreshes the managers and loads
 * fonts, then loads the player's stored data and then the startup audio. Finally it calls the
 * registered completion callback once. Each stage starts from the previous stage's callback, and
 * completeCallback is the only state kept between stages.
 */
using Core;
using Poker.Client.API;
using Poker.Client.AsyncTasks;
using Poker.Client.Audio;
using Poker.Client.GameSparks;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Social;
using Poker.Client.UI;
using Poker.Client.Utility;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using UnityEngine;

namespace Poker.Client.Managers
{
	public static class LoadingManager
	{
        public const string LOG_CATEGORY = "Loading Manager";

        public delegate void LoadingCompleteDelegate();
        public delegate void AssetLoadedDelegate( UnityEngine.Object asset );
        /// <summary>
        /// Every Load call adds its callback here, and all of them fire together once audio has
        /// loaded.
        /// </summary>
        static LoadingCompleteDelegate completeCallback;

        public static void Load( LoadingCompleteDelegate callback )
        {
            Logger.Log( LOG_CATEGORY, "Loading" );
            // Seeds the server clock with the local UTC time before any server data arrives.
            ServerTimestampManager.Now = DateTime.UtcNow;
            completeCallback += callback;

            // While battle overrides are active, their skill ids replace the unit defaults before
            // any data loads.
            if( BattleOverrides.Active )
            {
                BaseUnitDef.SkillOverrides = BattleOverrides.Instance.PlayerSkillIds;
                BaseUnitDef.PassiveSkillOverrides = BattleOverrides.Instance.PassiveSkillOverrides;
            }

            GameSparksManager.Init();

            // Passing true makes any app-down, update or new-content dialog wait for the data
            // tasks. In those outcomes this callback is never reached and loading stops there.
            GameVersionManager.RefreshVersion( delegate( bool result )
            {
                AsyncTaskManager.ClearTasks();
                AsyncTaskManager.TaskItem getAssetManifestTask = AsyncTaskManager.QueueTask( new GetAssetManifestAsyncTask() );

                AsyncTaskManager.TaskItem refreshManagersTask = AsyncTaskManager.QueueTask( new RefreshManagersAsyncTask() );
                refreshManagersTask.AddDependency( getAssetManifestTask );

                AsyncTaskManager.TaskItem loadFontsTask = AsyncTaskManager.QueueTask( new LoadFontsAsyncTask() );
                loadFontsTask.AddDependency( refreshManagersTask );

                // Subscribed before Run. OnGameDataLoaded unsubscribes, so later task runs do not
                // restart player loading.
                AsyncTaskManager.TasksCompleted += OnGameDataLoaded;
                AsyncTaskManager.Run();
            }, true);
        }

        static void RedirectAppUpdate( BasePopupState popupState )
        {
            Application.Quit();
            Application.OpenURL( GameVersionManager.CurrentVersion.AppUpdateURL );
        }

        static void OnGameDataLoaded()
        {
            AsyncTaskManager.TasksCompleted -= OnGameDataLoaded;
            Logger.Log( LOG_CATEGORY, "Game Data Loaded.");
            LoadPlayer();
        }

        static void LoadPlayer()
        {
            StorageAPI.Instance.LoadUserData( OnPlayerLoadSuccess );
        }

        static void OnPlayerLoadSuccess( JSONObject response )
        {
            Logger.Log( LOG_CATEGORY, "Player Data Loaded." );
            LoadAudio();

            // Debug commands are set up only in debug builds, after audio loading has started.
            if (Debug.isDebugBuild)
            {
                DebugCommands.Initialize();
            }
        }

        static void LoadAudio()
        {
            AudioManager.LoadAudio( AudioDef.LoadPreferences.OnStartup, OnAudioLoaded );
        }

        static void OnAudioLoaded()
        {
            if( completeCallback != null )
            {
                completeCallback();
                // Cleared after the call, so a later Load starts with no leftover callbacks.
                completeCallback = null;
            }
        }
    }
}
