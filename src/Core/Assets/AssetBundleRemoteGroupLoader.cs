/*
 * Loads each bundle of the group from the CDN, through the download cache keyed by the bundle's
 * hash, and registers it with AssetManager together with this loader. A bundle that fails to
 * download is logged and counted as done, so the group still completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Assets
{
	public class AssetBundleRemoteGroupLoader : AssetBundleGroupLoader
	{
		public new const string LOG_CATEGORY = "Asset Bundle Remote Group Loader";

		public AssetBundleRemoteGroupLoader(List<BundleDef> bundleDefs, List<AssetDef> assetsToLoad, Action<AssetBundleGroupLoader> completeCallback, bool instantiateObjects) : base(bundleDefs, assetsToLoad, completeCallback, instantiateObjects) { }

		public override IEnumerator LoadBundle(BundleDef bundleDef)
		{
			string url = AssetManager.GetAssetBundleURL(bundleDef);
			Logger.Log(LOG_CATEGORY, "Downloading asset bundle " + bundleDef.Id + " from " + url);

			WWW request = WWW.LoadFromCacheOrDownload(url, 0);
			yield return request;

			if (!string.IsNullOrEmpty(request.error) || request.assetBundle == null)
			{
				Logger.LogError(LOG_CATEGORY, "Unable to download asset bundle " + bundleDef.Id + ": " + request.error);
			}
			else
			{
				AssetManager.RegisterAssetBundle(bundleDef, request.assetBundle, this);
				Logger.Log(LOG_CATEGORY, "Loaded asset bundle " + bundleDef.Id);
			}

			request.Dispose();
			loadedCount++;

			if (loadedCount == bundleDefs.Count)
			{
				CallComplete();
			}

			AssetBundleGroupLoader.currentLoadCount--;
		}
	}
}
