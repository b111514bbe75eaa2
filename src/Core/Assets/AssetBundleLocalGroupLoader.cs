/*
 * Loads each bundle from the game's Resources folder. The bundle's bytes are stored as a TextAsset
 * named by the bundle id under Local/android/Bundles/ and are turned into an AssetBundle in
 * memory. Each finished bundle is registered with AssetManager together with this loader.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Core.Assets
{
    public class AssetBundleLocalGroupLoader : AssetBundleGroupLoader
    {
        public const string LOG_CATEGORY = "Asset Bundle Local Group Loader";

        public AssetBundleLocalGroupLoader(List<BundleDef> bundleDefs, List<AssetDef> assetsToLoad, Action<AssetBundleGroupLoader> completeCallback, bool instantiateObjects) : base(bundleDefs, assetsToLoad, completeCallback, instantiateObjects) { }
        
        public override IEnumerator LoadBundle(BundleDef bundleDef)
        {
            Logger.Log(LOG_CATEGORY, "Attempting to load asset bundle " + bundleDef.Id);
            UnityEngine.Object uo = Resources.Load("Local/android/Bundles/" + bundleDef.Id);

            TextAsset textToBundle = (TextAsset)uo;
            byte[] txtBytes = textToBundle.bytes;
            // The bundle is built synchronously from the bytes, so this part runs inside the
            // StartCoroutine call that started the coroutine.
            AssetBundle assetBundle = AssetBundle.CreateFromMemoryImmediate(txtBytes);

            // Registration waits until the end of the frame. After the group's last bundle,
            // CallComplete runs before this bundle's slot is freed, so the complete handler still
            // sees it counted in currentLoadCount.
            yield return new WaitForEndOfFrame();
            AssetManager.RegisterAssetBundle(bundleDef, assetBundle, this);
            Logger.Log(LOG_CATEGORY, "Loaded asset bundle " + bundleDef.Id);
            loadedCount++;

            if (loadedCount == bundleDefs.Count)
            {

                Logger.Log(LOG_CATEGORY, "Bundle group loaded. Curent load count: " + AssetBundleGroupLoader.currentLoadCount);
                CallComplete();
            }
            AssetBundleGroupLoader.currentLoadCount--;
            yield break;
        }
    }
}
