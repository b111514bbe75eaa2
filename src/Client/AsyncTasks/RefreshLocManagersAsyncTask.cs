/*
 * Reloads only localization text and fonts, a smaller form of the full manager refresh. DoTask
 * asks AssetManager to preload the two data bundles. When they are ready, the callback starts a
 * coroutine on MonoBehaviourProxy, because this task is not a MonoBehaviour and cannot host
 * coroutines itself. The coroutine loads localization and then fonts, yielding a frame between
 * steps. It then unloads the preloaded bundles and only after that completes.
 */
using System.Collections.Generic;
using Core;
using Poker.Client.Analytics;
using Poker.Client.API;
using Poker.Client.GameStates.Battle;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Poker.Client.AsyncTasks
{
    public class RefreshLocManagersAsyncTask : AsyncTask
    {
        //--- Constants ---
        public const string LOG_CATEGORY = "Refresh Loc Managers Async Task";

        //--- Fields ---
        private AssetManager.AssetLoadProxy assetLoadProxy;

        //--- Constructors ---
        public RefreshLocManagersAsyncTask() : base()
        {
        }

        //--- Methods ---
        public override void DoTask()
        {
            // Preload the asset bundles here so that we can wait to complete until all bundles is ready to go
            // this should reduce load lag from missing asset bundles and have the proper progress bars appear
            StringList preloadList = new StringList()
            {
                "data_localization",
                "data_fonts"
            };

            // The returned proxy is kept in a field because the coroutine needs its LoadHandle at
            // the end to unload exactly these preloaded bundles.
            assetLoadProxy = AssetManager.PreloadAssets(preloadList, OnAssetManagerPreloadComplete, true);
        }

        private void OnAssetManagerPreloadComplete(AssetManager.AssetLoadProxy assetLoadProxy)
        {
            MonoBehaviourProxy.Instance.StartCoroutine(RefreshManagers());
        }

        private System.Collections.IEnumerator RefreshManagers()
        {
            // Track memory
            TimerUtils.Mark("Beginning Loc Manager Refresh");
            MemoryUtils.Record("Begin", "Refresh Loc Managers");

            // Localization Manager
            Object asset = AssetManager.GetObject("DATA_LOCALIZATION");

            Localization.LoadCSV(asset, false);

            Logger.Log(LOG_CATEGORY, "Loaded DATA_LOCALIZATION");

            // Track memory
            TimerUtils.Record("Localization Init Complete");
            MemoryUtils.Record("Localization", "Refresh Loc Managers");

            // Waiting for the end of the frame splits the work across frames, so one long load
            // does not stall rendering.
            yield return new WaitForEndOfFrame();

            // Font Manager
            FontManager.Init(AssetManager.GetObject("data_fonts"));

            Logger.Log(LOG_CATEGORY, "Loaded Fonts");

            // Track memory
            TimerUtils.Record("FontManager Init Complete Complete");
            MemoryUtils.Record("Fonts", "Refresh Loc Managers");

            yield return new WaitForEndOfFrame();

            // Unloading comes after both GetObject calls, which read from the preloaded bundles.
            AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);

            Logger.Log(LOG_CATEGORY, "Completed refresh");
            TimerUtils.Record("Refresh Loc Manager Complete");

            MemoryUtils.Record("Asset Manager Unload", "Refresh Loc Managers");

            // Completed listeners run synchronously here, so anything they start happens before
            // the final memory record and dump.
            Complete();

            MemoryUtils.Record("Complete", "Refresh Loc Managers");
            MemoryUtils.Dump();
        }


        private void OnBundleLoadFailure(string bundleID)
        {

        }

    }
}
