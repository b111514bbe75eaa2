/*
 * Loads a group of bundles by starting one coroutine per bundle through MonoBehaviourProxy. A
 * counter shared by all loaders caps how many loads run at once across the game. Load starts as
 * many as the cap allows; once the cap is reached, a coroutine checks at the end of every frame
 * and resumes the loop when a slot frees. Subclasses supply LoadBundle, which must decrement the
 * shared counter when it finishes and call CallComplete after the group's last bundle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Core.Assets
{
    public abstract class AssetBundleGroupLoader
    {
        public const string LOG_CATEGORY = "Asset Bundle Group Loader";
        /// <summary>
        /// Limit on bundle loads in flight across all loaders, because currentLoadCount is static.
        /// </summary>
        private const int MAX_CONSECUTIVE_LOADS = 5;
        protected List<BundleDef> bundleDefs;
        public event Action<AssetBundleGroupLoader> CompleteEvent;
        protected List<AssetDef> assetsToLoad;
        /// <summary>
        /// Bundles this loader has finished; LoadBundle compares it with bundleDefs.Count to detect
        /// the end of the group.
        /// </summary>
        protected int loadedCount;
        /// <summary>
        /// Index of the next bundle to start; it only grows, so each bundle is started once.
        /// </summary>
        private int currentLoadIndex;
        public readonly bool InstantiateObjects;

        public AssetBundleGroupLoader(List<BundleDef> bundleDefs, List<AssetDef> assetsToLoad, Action<AssetBundleGroupLoader> completeCallback, bool instantiateObjects)
        {
            this.bundleDefs = bundleDefs;
            this.assetsToLoad = assetsToLoad;
            CompleteEvent += completeCallback;
            InstantiateObjects = instantiateObjects;
        }

        /// <summary>
        /// Shared by every loader instance: incremented here when a load starts and decremented by
        /// LoadBundle when it ends.
        /// </summary>
        protected static int currentLoadCount = 0;


        public virtual void Load()
        {
            Logger.Log(LOG_CATEGORY, "Loading bundle group with " + bundleDefs.Count + " bundles");
            Logger.Log(LOG_CATEGORY, "Temporary cache folder : " + Application.temporaryCachePath);
            Logger.Log(LOG_CATEGORY, "Streaming assets cache folder : " + Application.streamingAssetsPath);
            ContinueLoad();
        }

        /// <summary>
        /// Example: with 7 bundles and no other loads running, five coroutines start, the count
        /// reaches 5, and the loop hands over to WaitForOpenChannel; the remaining two start as
        /// slots free up.
        /// </summary>
        private void ContinueLoad()
        {
            while (currentLoadIndex < bundleDefs.Count)
            {
                if (currentLoadCount >= MAX_CONSECUTIVE_LOADS)
                {
                    Logger.Log(LOG_CATEGORY, "Waiting for open channel. Curent load count: " + currentLoadCount);
                    MonoBehaviourProxy.Instance.StartCoroutine(WaitForOpenChannel());
                    return;
                }

                BundleDef bundleDef = bundleDefs[currentLoadIndex++];
                MonoBehaviourProxy.Instance.StartCoroutine(LoadBundle(bundleDef));
                // Counted only after StartCoroutine returns; Unity runs a coroutine up to its
                // first yield inside that call, so a LoadBundle's synchronous work happens before
                // this increment.
                currentLoadCount++;
            }
        }


        /// <summary>
        /// Skips a def that is already in the list, using the list's equality check.
        /// </summary>
        public void AddAssetToLoad(AssetDef assetDef)
        {
            if (assetsToLoad.Contains(assetDef))
            {
                return;
            }

            assetsToLoad.Add(assetDef);
        }

        public void AddAssetsToLoad(List<AssetDef> assetDefs)
        {
            foreach (AssetDef assetDef in assetDefs)
            {
                AddAssetToLoad(assetDef);
            }
        }

        protected IEnumerator WaitForOpenChannel()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();

                if (currentLoadCount < MAX_CONSECUTIVE_LOADS)
                {
                    Logger.Log(LOG_CATEGORY, "New channel open, continuing load.");
                    ContinueLoad();
                    yield break;
                }

            }
        }

        /// <summary>
        /// Raises the event once and then clears it, so later calls do nothing.
        /// </summary>
        protected void CallComplete()
        {
            if(CompleteEvent != null)
            {
                CompleteEvent(this);
                CompleteEvent = null;
            }
        }

        public abstract IEnumerator LoadBundle(BundleDef bundleDef);

        public List<AssetDef> AssetsToLoad { get { return assetsToLoad; } }
    }
}
