/*
 * Fetches the published release info and acts on it. RefreshVersion limits real checks to one per
 * configured interval. TryRetrieveVersion waits for a network connection and starts the
 * RetrieveVersion coroutine, which downloads and parses the JSON and retries until the required
 * client version is valid. OnVersionRetrieved then picks one outcome: an app-down dialog, a
 * forced-update dialog, a new-content prompt when the asset hash has changed, or just the caller's
 * callback. CurrentVersion and LastVersion are shared state, and each outcome's handler clears and
 * runs the AsyncTaskManager queue.
 */
using Core;
using Poker.Client.API;
using Poker.Client.AsyncTasks;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Client.Network;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using System;
using System.Collections;
using UnityEngine;

namespace Poker.Client.Managers
{
    public static class GameVersionManager
    {
        /// <summary>
        /// Default number of seconds between real fetches, used when the "version_check_interval"
        /// server setting is absent.
        /// </summary>
        public const int VersionCheckPeriodInSeconds = 10;
        public const string LOG_CATEGORY = "Version Manager";

        /// <summary>
        /// Replaced after every download and null until the first one. UpdateRequired reads it
        /// without a null check, so that property must only be read after a fetch.
        /// </summary>
        public static GameVersion CurrentVersion;
        /// <summary>
        /// The last valid version held before the latest download. Its AssetHash is compared to
        /// detect new content, and it is null after the first fetch.
        /// </summary>
        public static GameVersion LastVersion;
        public static string GameVersionURL
        {
            // The appended timestamp makes every request URL differ, so a cache cannot answer with
            // an older copy of the file.
            get { return Core.Environment.CDNRoot + "release/release-info.json?a=" + DateUtils.GetTimestamp( true ); }
        }

        /// <summary>
        /// FromFileTime(0) lies far in the past, so the first check is never throttled by elapsed
        /// time.
        /// </summary>
        static DateTime lastRefresh = DateTime.FromFileTime(0);
        /// <summary>
        /// The callback of the refresh that found new content, kept until that content is loaded.
        /// </summary>
        static Action<bool> newContentCallback;
		public static bool UpdateRequired
		{
			get
			{
				// Both version strings are parsed as versions and compared part by part. With bundle
				// "1.9" and required "1.10" the result is true; with equal values it is false. A
				// string that Version rejects throws here.
				Version bundleVersion = new Version( Core.Environment.Instance.LatestClientVersion );
				Version requiredVersion = new Version( CurrentVersion.RequiredClientVersion );

				return ( requiredVersion > bundleVersion );
			}
		}

        public static void RefreshVersion( Action<bool> completeCallback, bool shouldWaitForData)
        {
            //if using local assets we don't need to check the cdn version
            if (Core.Environment.Instance.UseLocalAssets )
            {
                Logger.Log( LOG_CATEGORY, "Local environment, versioning is disabled" );
                completeCallback( true );
                return;
            }

            // Example: with the default of 10, a call made 4 seconds after the last fetch reports
            // true at once, while a call made 12 seconds after fetches again.
            int versionCheckPeriod = GameSettings.GetInt( "Server", "version_check_interval", VersionCheckPeriodInSeconds );

            if (CurrentVersion != null && (DateTime.Now - lastRefresh).TotalSeconds < versionCheckPeriod)
            {
                Logger.Log( LOG_CATEGORY, "Refresh still within check period" );
                completeCallback( true );
                return;
            }

            // The time is stamped before the request starts, so calls arriving during the download
            // are also throttled once a version exists.
            lastRefresh = DateTime.Now;
            TryRetrieveVersion( completeCallback, shouldWaitForData );
        }

        public static void TryRetrieveVersion( Action<bool> completeCallback, bool shouldWaitForData )
        {
            // The coroutine starts only after NetworkConnectionManager reports a connection. It
            // runs on the shared MonoBehaviourProxy because a static class cannot start coroutines
            // itself.
            NetworkConnectionManager.WaitForConnection( () =>
            {
                MonoBehaviourProxy.Instance.StartCoroutine( RetrieveVersion( completeCallback, shouldWaitForData ) );
            } );
		}

        public static IEnumerator RetrieveVersion( Action<bool> completionCallback, bool shouldWaitForData)
        {
            Debug.Log( LOG_CATEGORY + " Requesting release info from " + GameVersionURL );
            WWW request = new WWW( GameVersionURL );
            yield return request;

            JSONObject releaseInfoJson = new JSONObject( request.text );

            // Keeping the previous version before overwriting it is what lets OnVersionRetrieved
            // spot an asset hash change; an invalid version, which is retried, is not kept.
            if (CurrentVersion == null || CurrentVersion.IsRequiredClientVersionValid)
            {
                LastVersion = CurrentVersion;
            }
            CurrentVersion = new GameVersion( releaseInfoJson );
            Logger.Log( LOG_CATEGORY, CurrentVersion.ToString() );

            // An invalid required version triggers another connection wait and download straight
            // away, with the same arguments. This repeats until a valid version arrives, and the
            // caller's callback waits until then.
            if (!CurrentVersion.IsRequiredClientVersionValid)
            {
                Logger.Log( LOG_CATEGORY, "Retrying to get game version data from:" + GameVersionURL );
                TryRetrieveVersion( completionCallback, shouldWaitForData );
            }
            else
            {
                OnVersionRetrieved( completionCallback, shouldWaitForData );
            }

            request.Dispose();
            yield break;
        }

        static void OnVersionRetrieved( Action<bool> completionCallback, bool shouldWaitForData)
        {
            // Order matters: app-down beats a required update, which beats new content. In those
            // three branches control passes to a handler; completionCallback is not called for the
            // first two, and for new content only once the refreshed content is loaded.
            if (CurrentVersion != null)
            {
                if (CurrentVersion.AppDown)
                {
                    // With shouldWaitForData set, the handler runs only after the manifest,
                    // localisation and font tasks finish, and the dialogs it shows use
                    // Localization text.
                    if (shouldWaitForData)
                    {
                        WaitForData( Handle_AppDown );
                    }
                    else
                    {
                        Handle_AppDown();
                    }

                    return;
                }
                else if (UpdateRequired )
                {
                    if (shouldWaitForData)
                    {
                        WaitForData( Handle_UpdateRequired );
                    }
                    else
                    {
                        Handle_UpdateRequired();
                    }

                    return;
                }
                else if (LastVersion != null && LastVersion.AssetHash != CurrentVersion.AssetHash)
                {
                    newContentCallback = completionCallback;
                    WaitForData( Handle_NewContentAvailable );
                    return;
                }
            }

            if( completionCallback != null )
            {
                completionCallback( true );
            }
        }

        static void WaitForData( AsyncTaskManager.TasksCompletedHandler onDataLoaded )
        {
            // Clears any queued tasks, chains asset manifest → localisation refresh → fonts, and
            // hooks the handler to run once the queue empties.
            AsyncTaskManager.ClearTasks();

            AsyncTaskManager.TaskItem getAssetManifestTask = AsyncTaskManager.QueueTask( new GetAssetManifestAsyncTask() );

            AsyncTaskManager.TaskItem refreshLocTask = AsyncTaskManager.QueueTask( new RefreshLocManagersAsyncTask() );
            refreshLocTask.AddDependency( getAssetManifestTask );

            AsyncTaskManager.TaskItem loadFontsTask = AsyncTaskManager.QueueTask( new LoadFontsAsyncTask() );
            loadFontsTask.AddDependency( refreshLocTask );

            if ( onDataLoaded != null )
            {
                AsyncTaskManager.TasksCompleted += onDataLoaded;
            }
            else
            {
                Logger.LogError( LOG_CATEGORY, "Data loaded callback is null!" );
                // Falls back to a handler that only logs, so the queue still has a completion
                // listener.
                AsyncTaskManager.TasksCompleted += Handle_Unknown;
            }

            AsyncTaskManager.Run();
        }

        static void Handle_Unknown()
        {
            Logger.Log( LOG_CATEGORY, "Handling Data Refresh for Unknown." );
        }

		static void Handle_AppDown()
		{
			Logger.Log( LOG_CATEGORY, "Handling Data Refresh for AppDown.");
			GameStateController.Instance.ShowInfoUI( Localization.Get("app_down"), Localization.Get("close"), delegate
			{
				// The dialog's only button quits the application.
				Application.Quit();
			});
		}

		static void Handle_UpdateRequired()
		{
			Logger.Log( LOG_CATEGORY, "Handling Data Refresh for UpdateRequired.");
			GameStateController.Instance.ShowInfoUI( Localization.Get("new_update"), Localization.Get("update"), delegate
			{
				Application.Quit();
				Application.OpenURL( CurrentVersion.AppUpdateURL );
			});
		}

        public static void Handle_NewContentAvailable()
        {
            // Unsubscribes itself so a later task run does not show the prompt again.
            AsyncTaskManager.TasksCompleted -= Handle_NewContentAvailable;
            Logger.Log( LOG_CATEGORY, "Handling Data Refresh for NewContentAvailable." );

            // Each loading visual that might still be up is hidden so that the popup can be seen.
            if (OverlayUI.Instance.IsSimpleLoadingPanelShown())
            {
                OverlayUI.Instance.HideSimpleLoadingPanel();
            }

            if ( OverlayUI.Instance.IsOpaqueSimpleLoadingPanelShown() )
            {
                OverlayUI.Instance.HideOpaqueSimpleLoadingPanel();
            }

            if( OverlayUI.Instance.AreLoadingDoorsShown() )
            {
                OverlayUI.Instance.HideLoadingDoors();
            }

            // The popup's button starts the manager refresh in OnStartRefreshManagersAsyncTask.
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup( Localization.Get("new_content_available"), Localization.Get("refresh"), OnStartRefreshManagersAsyncTask );
        }

        static void OnStartRefreshManagersAsyncTask( BasePopupState popupState )
        {
            OverlayUI.Instance.ShowSimpleLoadingPanel();

            AsyncTaskManager.ClearTasks();
            AsyncTaskManager.QueueTask( new RefreshManagersAsyncTask() );

            // Removing before adding keeps a single subscription even if the refresh is started
            // twice.
            AsyncTaskManager.TasksCompleted -= OnRefreshManagersAsyncTaskComplete;
            AsyncTaskManager.TasksCompleted += OnRefreshManagersAsyncTaskComplete;
            AsyncTaskManager.Run();
        }

        static void OnRefreshManagersAsyncTaskComplete()
        {
            AsyncTaskManager.TasksCompleted -= OnRefreshManagersAsyncTaskComplete;

            if( OverlayUI.Instance.IsSimpleLoadingPanelShown() )
            {
                OverlayUI.Instance.HideSimpleLoadingPanel();
            }

            if ( OverlayUI.Instance.IsOpaqueSimpleLoadingPanelShown() )
            {
                OverlayUI.Instance.HideOpaqueSimpleLoadingPanel();
            }

            if( OverlayUI.Instance.AreLoadingDoorsShown() )
            {
                OverlayUI.Instance.HideLoadingDoors();
            }

            // Closing this popup sends the user back to the landing page with the refreshed
            // content loaded.
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup( Localization.Get("content_updated"), Localization.Get("close"), ForceUserToLandingPage );

            Action<bool> callback = newContentCallback;
            newContentCallback = null;
            if( callback != null )
            {
                callback( true );
            }
        }

        static void ForceUserToLandingPage( BasePopupState popupState )
        {
            GameStateController.Instance.ReturnToLandingPage();
        }
    }
}
