/*
 * Loads asset bundles that ship as binary TextAssets under the Resources path Local/Bundles, keyed
 * by bundle ID, and serves assets out of them. LoadBundle answers at once for a bundle already in
 * loadedAssetBundles. Otherwise it starts the CreateBundle coroutine on MonoBehaviourProxy, which
 * rebuilds the bundle from its bytes, records it and calls success or failure. GetAssetFromBundle
 * needs a prior successful LoadBundle for the same ID, and UnloadBundle drops the entry before
 * unloading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public static class NewObjectManager 
    {
        public const string LOG_CATEGORY = "New Object Manager";

        public delegate void LoadBundleSuccessCallback(string bundleID);
        public delegate void LoadBundleFailureCallback(string bundleID);

        /// <summary>
        /// Shared registry of open bundles. An entry whose value compares equal to null, such as a
        /// bundle destroyed elsewhere, counts as not loaded in LoadBundle and UnloadBundle and is
        /// purged by GetAssetFromBundle.
        /// </summary>
        public static Dictionary<string, AssetBundle> loadedAssetBundles = new Dictionary<string, AssetBundle > ();

        public static void LoadBundle (string bundleID, LoadBundleSuccessCallback success, LoadBundleFailureCallback failure)
        {
            // if loaded already
            if(loadedAssetBundles.ContainsKey(bundleID) && loadedAssetBundles[bundleID] != null) {
                // Success is called synchronously here, but on the coroutine path it may come only
                // after one or more frames, so callers must handle both timings.
                success (bundleID);
            } else {
                try {
                    MonoBehaviourProxy.Instance.StartCoroutine (CreateBundle (bundleID, success, failure));
                } catch(Exception ex) {
                    Logger.LogError(LOG_CATEGORY, "AssetBundle with id: " + bundleID + " could not be loaded because:  " + ex.Message);
                    failure(bundleID);
                }
            }
        }

        public static void UnloadBundle (string bundleID, bool unloadAllLoadedObjects = false)
        {
            if(!loadedAssetBundles.ContainsKey(bundleID) || loadedAssetBundles[bundleID] == null) {
                Logger.LogWarning(LOG_CATEGORY, "AssetBundle with id: " + bundleID + " was not loaded.");
                return;
            }

            AssetBundle bundleRef = loadedAssetBundles[bundleID];
            // The entry is removed before Unload runs, so the map does not keep a bundle that has
            // been unloaded; unloadAllLoadedObjects is passed straight through to
            // AssetBundle.Unload.
            loadedAssetBundles.Remove(bundleID);
            bundleRef.Unload (unloadAllLoadedObjects);
        }

        private static IEnumerator CreateBundle(string bundleID, LoadBundleSuccessCallback success, LoadBundleFailureCallback failure)
        {
            // The bundle is stored as a TextAsset, so its raw bytes are read out and rebuilt into
            // an AssetBundle in memory.
            UnityEngine.Object assetBundleObj = Resources.Load ("Local/Bundles/" + bundleID);

            TextAsset textToBundle = assetBundleObj as TextAsset;
            if(textToBundle == null) {
                Logger.LogError(LOG_CATEGORY, "AssetBundle with id: " + bundleID + " could not be found.");
                failure (bundleID);
                yield break;
            }
            byte[] txtBytes = textToBundle.bytes;

            AssetBundleCreateRequest assetBundleCreateRequest = null;

            assetBundleCreateRequest = AssetBundle.CreateFromMemory (txtBytes);

            // Polls the create request once at each frame end until it completes.
            while(!assetBundleCreateRequest.isDone) {
                yield return new WaitForEndOfFrame ();
            }

            AssetBundle assetBundle = assetBundleCreateRequest.assetBundle;

            // A failed rebuild calls failure and records nothing, so a later LoadBundle for the
            // same ID tries again.
            if(assetBundle == null) {
                failure (bundleID);
                yield break;
            }

            loadedAssetBundles[bundleID] = assetBundle;

            success (bundleID);
        }

        public static UnityEngine.Object GetAssetFromBundle (string bundleID, string assetID, Type assetType = null)
        {
            if(!loadedAssetBundles.ContainsKey (bundleID)) {
                Logger.LogError(LOG_CATEGORY, "AssetBundle with id: " + bundleID + " is not loaded! Please use LoadBundle before getting assets.");
                return null;
            }

            if(loadedAssetBundles[bundleID] == null) {
                loadedAssetBundles.Remove(bundleID);
                Logger.LogError(LOG_CATEGORY, "AssetBundle with id: " + bundleID + " was null! It's likely that the AssetBundle was unloaded from somewhere else. It has been removed. Please use LoadBundle before getting assets.");
                return null;
            }

            AssetBundle bundle = loadedAssetBundles [bundleID];

            UnityEngine.Object returnAsset = null;

            // Without a type, an asset of that name is matched whatever its type; with one, only
            // an asset of that type matches.
            if(assetType == null) {
                returnAsset = bundle.Load (assetID);
            } else {
                returnAsset = bundle.Load (assetID, assetType);
            }
            
            if(returnAsset == null) {
                Logger.LogError(LOG_CATEGORY, "AssetBundle with id: " + bundleID + " does not contain an asset with id: " + assetID + "!");
                return null;
            } else {
                return returnAsset;
            }
        }

        public static T GetAssetFromBundle<T>(string bundleID, string assetID)
        {
            UnityEngine.Object returnObject = GetAssetFromBundle (bundleID, assetID, typeof(T));

            // The is-test also fails on a null result, so a missing asset logs both the
            // missing-asset error and this cast error and yields default(T).
            if(returnObject is T) {
                return (T)(object)returnObject;
            } else {
                Logger.LogError(LOG_CATEGORY, "Asset with id: " + assetID + " could not be cast to type: " + typeof(T).ToString() + "!");
                return default(T);
            }
        }
    }
}
