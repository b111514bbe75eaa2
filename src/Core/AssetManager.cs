/*
 * Resolves asset keys to bundles through an AssetManifest, which is loaded from a local resource
 * or downloaded by hash, and caches the resulting Asset objects by key. PreloadAssets reserves a
 * load handle and skips keys that are already cached. It joins any group loader already fetching a
 * required bundle and starts one new loader for the rest. Its AssetLoadProxy completes once every
 * loader it waits on has reported back. Load handles act as reference counts, so an asset is
 * unloaded only when every handle listing its key has been released. Init with a callback or
 * RefreshAssetManifest must finish before any lookup reads assetManifest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core.Assets;

namespace Core
{
	public static class AssetManager
  {
    private const string LOG_CATEGORY = "Asset Manager";
    public delegate void ConnectionHandler();
    public static ConnectionHandler ConnectionCheck = null;

	    private static Core.Assets.AssetManifest assetManifest = null;
      /// <summary>
      /// Cache of created assets by key. CreateAsset fills it and UnloadAssets empties it key by
      /// key.
      /// </summary>
      private static Dictionary<string, Asset> assetMap = new Dictionary<string, Asset>();
      /// <summary>
      /// Maps a bundle id to the group loader currently fetching it, so a second request for that
      /// bundle joins the loader instead of starting another. Entries are removed when the loader
      /// completes.
      /// </summary>
      private static Dictionary<string, AssetBundleGroupLoader> loadingAssetBundleGroupMap = new Dictionary<string, AssetBundleGroupLoader>();

      // Load proxy stuff
      public class AssetLoadProxy
      {
        public bool Loaded = false;
        public int LoadHandle = 0;
        /// <summary>
        /// Acts as the set of loaders still outstanding; the bool values are never read. An entry
        /// is removed when its loader reports back, and the proxy completes when none remain.
        /// </summary>
        public Dictionary<AssetBundleGroupLoader, bool> LoaderMap = new Dictionary<AssetBundleGroupLoader, bool>();
        public event System.Action<AssetLoadProxy> CompleteEvent;

        public void AddGroupLoader(AssetBundleGroupLoader loader)
        {
          if (!LoaderMap.ContainsKey(loader)) {
            LoaderMap.Add(loader, false);
            // Adding a loader reopens a proxy that PreloadAssets had provisionally marked as
            // loaded.
            Loaded = false;
          }
        }

        public void OnBundleGroupLoaded(AssetBundleGroupLoader loader)
        {
          if (!LoaderMap.ContainsKey(loader)) {
            return;
          }
          LoaderMap.Remove(loader);
          if (LoaderMap.Count == 0) {
            LoadingComplete();
          }
        }

        public void LoadingComplete()
        {
          Loaded = true;
          if (CompleteEvent != null) {
            CompleteEvent(this);
            // Cleared after firing so subscribers run once even if LoadingComplete is called
            // again.
            CompleteEvent = null;
          }
        }
      }

      /// <summary>
      /// Proxies waiting on loaders. Every group completion notifies all of them and drops those
      /// that became loaded.
      /// </summary>
      private static List<AssetLoadProxy> activeLoadProxies = new List<AssetLoadProxy>();
      private static string hash = string.Empty;
      /// <summary>
      /// Post-incremented, so the first handle is 0 and each call gets a distinct key in
      /// loadHandleToAssetIdMap.
      /// </summary>
      private static int currentLoadHandle = 0;

      // Load handle stuff
      private static Dictionary<string, List<int>> assetIdToActiveLoadHandlesMap = new Dictionary<string, List<int>>();
      /// <summary>
      /// Together with assetIdToActiveLoadHandlesMap this forms the reference count. Handle 0 for
      /// [A, B] and handle 1 for [B] give A→[0] and B→[0, 1], so releasing handle 0 unloads A and
      /// keeps B.
      /// </summary>
      private static Dictionary<int, List<string>> loadHandleToAssetIdMap = new Dictionary<int, List<string>>();

      public static void Init(string hash)
      {
        // Stores the hash only; the manifest itself is loaded by the overload with a callback or
        // by RefreshAssetManifest.
        AssetManager.hash = hash;
      }

      public static void Init(string hash, System.Action<bool> completionCallback)
      {
        AssetManager.hash = hash;
        MonoBehaviourProxy.Instance.StartCoroutine(LoadLocalManifest(completionCallback));
      }

      private static IEnumerator LoadLocalManifest(System.Action<bool> completionCallback)
      {
        TimerUtils.Mark("Loading local manifest");

        Object fooObject = Resources.Load("Local/android/Manifest/asset-manifest-local");
        TextAsset textAsset = (TextAsset)fooObject;

        if (textAsset == null) {
            Debug.LogError("Text asset for asset manifest is NULL");
        }
        
        // The manifest is a serialized asset bundle stored in a text asset's bytes. The request is
        // polled once per frame until it is decoded.
        AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(textAsset.bytes);
        while (!request.isDone) {
            yield return new WaitForEndOfFrame();
        }

        TimerUtils.Record();
        TimerUtils.Mark("initialising asset manifest");

        AssetBundle assetBundle = request.assetBundle;
        // The bundle's main asset is expected to be the AssetManifest; for any other type the
        // as-cast leaves assetManifest null.
        assetManifest = assetBundle.mainAsset as AssetManifest;

        Init(hash);

        TimerUtils.Record();
        Logger.Log(LOG_CATEGORY, "Asset manifest initialized");

        if (completionCallback != null) {
          // The callback always receives true on this path.
          completionCallback(true);
        }
      }

      private static IEnumerator DownloadAssetManifest(System.Action<bool> completionCallback)
      {
        // Example: hash "abc" gives asset-manifest.abc.unity3d under the CDN's assets folder, so a
        // new hash fetches a different file.
        string assetManifestFilename = "asset-manifest." + hash + ".unity3d";

        string updatedUrl = Environment.CDNRoot + "assets/" + assetManifestFilename;

        Logger.Log(LOG_CATEGORY, "Downloading asset manifest from " + updatedUrl);

        WWW request = WWW.LoadFromCacheOrDownload(updatedUrl, 0);
        
        DALVEROConsole.Log("AM - dl:" + updatedUrl);
        
        yield return request;

        if (!string.IsNullOrEmpty(request.error) || request.assetBundle == null) {
          Logger.LogError(LOG_CATEGORY, "Failed to download asset manifest: " + request.error);
          if (completionCallback != null) {
            completionCallback(false);
          }
          request.Dispose();
          yield break;
        }

        AssetBundle assetBundle = request.assetBundle;
        assetManifest = assetBundle.mainAsset as AssetManifest;

        Init(hash);

        Logger.Log(LOG_CATEGORY, "Asset manifest initialized");

        // Complete
        if (completionCallback != null) {
			    completionCallback(true);
        }

        // The WWW is disposed only after the manifest has been read and the callback has run.
        request.Dispose();
      }

      public static void RefreshAssetManifest(string newHash, System.Action<bool> completionCallback)
      {
          hash = newHash;
        MonoBehaviourProxy.Instance.StartCoroutine(DownloadAssetManifest(completionCallback));
      }

      public static void RegisterAssetBundle(BundleDef bundleDef, AssetBundle assetBundle, AssetBundleGroupLoader loader)
      {
        // Only the assets the loader was asked for that belong to this bundle are created, and
        // only when the loader instantiates objects.
        if (loader.InstantiateObjects) {
          foreach (AssetDef assetDef in loader.AssetsToLoad) {
            if (assetDef.BundleId != bundleDef.Id) {
              continue;
            }

            CreateAsset(assetBundle, assetDef);
          }
        }

        // Unload(false) frees the bundle's data but keeps the objects already loaded from it, so
        // the cached Assets stay valid. Nothing more can be loaded from this bundle afterwards.
        assetBundle.Unload(false);
      }
      
      public static BundleDef GetBundleDef (string bundleId)
      {
		    if (!assetManifest.BundleMap.ContainsKey(bundleId)) {
			    Logger.LogWarning(LOG_CATEGORY, "Bundle cannot be found: " + bundleId);
			    return null;
		    }
  			
		    return assetManifest.BundleMap[bundleId];
      }
      
      public static BundleDef GetBundleDefFromAssetKey (string assetKey)
      {
		    if (!assetManifest.AssetMap.ContainsKey(assetKey)) {
			    Logger.LogWarning(LOG_CATEGORY, "Asset cannot be found: " + assetKey);
			    return null;
		    }
  			
		    // Resolves in two steps: the asset key gives its AssetDef's BundleId, and that id
		    // gives the BundleDef. A missing link at either step logs a warning and yields null.
		    return GetBundleDef(assetManifest.AssetMap[assetKey].BundleId);
      }

      public static string GetBundleId(string assetKey)
      {
        BundleDef bundleDef = GetBundleDefFromAssetKey(assetKey);
        if (bundleDef == null) {
          return null;
        }
        return bundleDef.Id;
      }

      public static AssetDef GetAssetDef(string assetKey)
      {
        if (!assetManifest.AssetMap.ContainsKey(assetKey)) {
          Logger.LogWarning(LOG_CATEGORY, "Asset cannot be found: " + assetKey);
          return null;
        }
  			
        return assetManifest.AssetMap[assetKey];
      }

      public static string GetAssetPath(string assetKey)
      {
        AssetDef assetDef = GetAssetDef(assetKey);
        if (assetDef == null) {
          return null;
        }
        return assetDef.Path;
      }

      public static Asset FindAsset(string assetKey)
      {
        Asset asset = null;
        assetMap.TryGetValue(assetKey, out asset);
        return asset;
      }
      
      public static List<string> FindAssetsIdsByBundleId(string bundleId) {
	    	List<string> foundIds = new List<string>();
	    	
			foreach( string key in assetManifest.AssetMap.Keys ) {
				if(assetManifest.AssetMap[key].BundleId == bundleId) {
					foundIds.Add(key);
				}
			}
			
			return foundIds;
      }
      
      public static List<string> FindAssetIdsByBundleKeyword( string bundleKeyword)
	    {
	    	List<string> foundIds = new List<string>();
	    	
			foreach( string key in assetManifest.AssetMap.Keys ) {
				// This is a case-sensitive substring match against bundle ids, so one keyword can
				// pick up assets from several bundles.
				if(assetManifest.AssetMap[key].BundleId.Contains(bundleKeyword)) {
					foundIds.Add(key);
				}
			}
			
			return foundIds;
	    }
      
      public static T Instantiate<T>(string assetKey) where T: Object
      {
        Asset asset = FindAsset(assetKey);
        if (asset == null) {
          Logger.LogError(LOG_CATEGORY, "Unable to locate asset for " + assetKey);
          return null;
        }
      		
      	return asset.Instantiate<T>();
      }

      public static AssetLoadProxy PreloadAssets(List<string> assetKeys, System.Action<AssetLoadProxy> completeCallback, bool instantiateObjects = true)
      {
        // Returns null here, so no callback ever fires for an empty request.
        if ((assetKeys == null) || (assetKeys.Count == 0)) {
          Logger.LogError(LOG_CATEGORY, "Requested assets with empty or null list.");
          return null;
        }

        int loadHandle = currentLoadHandle++;
        // Every requested key is counted under the new handle, including keys already cached, so
        // releasing another handle cannot unload them while this one is held.
        MapLoadHandleToAssetKeys(loadHandle, assetKeys);

        AssetLoadProxy loadProxy = new AssetLoadProxy();
        loadProxy.CompleteEvent += completeCallback; // NOTE: this assigns the callback delegate to the proxy. Not the method itself, so this needs to be assigned prior to the method call
        loadProxy.LoadHandle = loadHandle;
        // Starts as loaded and is cleared below only when some key still needs a bundle.
        loadProxy.Loaded = true;

        activeLoadProxies.Add(loadProxy);

        List<AssetDef> defsToLoad = new List<AssetDef>();
          
        Logger.Log(LOG_CATEGORY, "Preloading " + assetKeys.Count + " assets");
        foreach (string assetKey in assetKeys) {
          AssetDef assetDef = GetAssetDef(assetKey);
          if (assetDef == null) {
            // The key stays mapped to the handle but adds no loading work.
            Logger.LogError(LOG_CATEGORY, "No asset definition available for key " + assetKey);
          } else {
            Asset asset = FindAsset(assetKey);
            if (asset != null) {
              continue;
            }
            defsToLoad.Add(assetDef);
          }
        }

        List<BundleDef> bundlesToLoad = new List<BundleDef>();
        Dictionary<string,BundleDef> enqueuedBundleMap = new Dictionary<string,BundleDef>();
        foreach (AssetDef assetDef in defsToLoad) {
          // enqueuedBundleMap holds only bundles for the new loader, so several assets from one
          // bundle become one entry. Assets whose bundle another loader is already fetching are
          // added to that loader instead.
          if (enqueuedBundleMap.ContainsKey(assetDef.BundleId)) {
            continue;
          }

          loadProxy.Loaded = false;
          
          if (loadingAssetBundleGroupMap.ContainsKey(assetDef.BundleId)) {
            loadingAssetBundleGroupMap[assetDef.BundleId].AddAssetToLoad(assetDef);
            // AddGroupLoader ignores a loader it already has, so repeated assets from that bundle
            // register the proxy only once.
            loadProxy.AddGroupLoader(loadingAssetBundleGroupMap[assetDef.BundleId]);
            continue;
          }

          BundleDef bundleDef = GetBundleDef(assetDef.BundleId);

          enqueuedBundleMap.Add(assetDef.BundleId, bundleDef);
          bundlesToLoad.Add(bundleDef);
        }

        Logger.Log(LOG_CATEGORY, "Located " + bundlesToLoad.Count + " bundles to load");

        if (bundlesToLoad.Count == 0) {
          // With nothing new to fetch, the proxy completes at once unless it is waiting on
          // in-flight loaders. In that case the callback runs inside this call, before the proxy
          // is returned.
          if (loadProxy.Loaded || (loadProxy.LoaderMap.Count == 0)) {
            loadProxy.LoadingComplete();
          }
          return loadProxy;
        }

        // Example: keys A and B in unloaded bundle X, plus cached key C, give defsToLoad [A, B],
        // bundlesToLoad [X] and one new loader for the proxy to wait on.
        AssetBundleGroupLoader loader = LoadBundles(bundlesToLoad, defsToLoad, instantiateObjects);
        loadProxy.AddGroupLoader(loader);
        return loadProxy;
      }

      private static AssetBundleGroupLoader LoadBundles(List<BundleDef> bundlesToLoad, List<AssetDef> assetsToLoad, bool instantiateObjects)
      {
        System.Action<AssetBundleGroupLoader> loadCompletion = (AssetBundleGroupLoader groupLoader) => {
          List<AssetLoadProxy> removeList = new List<AssetLoadProxy>();

          // Iterates a copy because a completion callback may call PreloadAssets and add to
          // activeLoadProxies mid-loop. Proxies not waiting on this loader ignore the call.
          List<AssetLoadProxy> activeProxies = new List<AssetLoadProxy>(activeLoadProxies);
          foreach (AssetLoadProxy proxy in activeProxies) {
            proxy.OnBundleGroupLoaded(groupLoader);
            if (proxy.Loaded) {
              removeList.Add(proxy);
            }
          }

          // Update master list
          foreach (AssetLoadProxy proxy in removeList) {
            int index = activeLoadProxies.IndexOf(proxy);
            if (index != -1) {
              activeLoadProxies.RemoveAt(index);
            }
          }

          // Frees these bundle ids so later requests start a new load instead of joining this
          // finished loader.
          foreach (BundleDef bundleDef in bundlesToLoad) {
            if (loadingAssetBundleGroupMap.ContainsKey(bundleDef.Id)) {
              loadingAssetBundleGroupMap.Remove(bundleDef.Id);
            }
          }
        };
  		
      AssetBundleGroupLoader loader;
  		if (Environment.Instance.UseLocalAssets) {
        Logger.Log(LOG_CATEGORY, "Loading " + bundlesToLoad.Count + " bundles locally");
  			loader = new AssetBundleLocalGroupLoader(bundlesToLoad, assetsToLoad, loadCompletion, instantiateObjects);
  		} else {
        Logger.Log(LOG_CATEGORY, "Loading " + bundlesToLoad.Count + " bundles from WWW");
  			loader = new AssetBundleRemoteGroupLoader(bundlesToLoad, assetsToLoad, loadCompletion, instantiateObjects);
  		}

        foreach (BundleDef bundleDef in bundlesToLoad) {
          // PreloadAssets already filtered these ids against in-flight loaders and against each
          // other, so Dictionary.Add does not meet a duplicate key.
          loadingAssetBundleGroupMap.Add(bundleDef.Id, loader);
        }

        // The loader is built and registered now, but its Load is passed to
        // NetworkConnectionManager.WaitForConnection instead of being called directly.
        NetworkConnectionManager.WaitForConnection(loader.Load);

        return loader;
      }

      private static void MapLoadHandleToAssetKeys(int loadHandle, List<string> assetKeys)
      {
        // A copy is stored so later changes to the caller's list do not alter what UnloadAssets
        // releases.
        loadHandleToAssetIdMap.Add(loadHandle, new List<string>(assetKeys));

        foreach (string assetKey in assetKeys)
        {
          List<int> loadHandles;
          if (assetIdToActiveLoadHandlesMap.TryGetValue(assetKey, out loadHandles))
          {
            // A key listed twice in one request holds its handle only once.
            if (!loadHandles.Contains(loadHandle))
            {
              loadHandles.Add(loadHandle);
            }
          }
          else
          {
            assetIdToActiveLoadHandlesMap.Add(assetKey, new List<int> {loadHandle});
          }
        }
      }
		
		public static void UnloadAssets(int loadHandle)
		{
			Logger.Log(LOG_CATEGORY, "Unloading assets");
			List<string> assetList;
			// An unknown or already released handle is ignored after a warning, so a second
			// UnloadAssets for the same handle does nothing.
			if (!loadHandleToAssetIdMap.TryGetValue(loadHandle, out assetList))
			{
				Logger.LogWarning(LOG_CATEGORY, "Trying to unload assets from an unused asset handle.");
				return;
			}

			loadHandleToAssetIdMap.Remove(loadHandle);
			foreach (string assetKey in assetList)
			{
				List<int> loadHandles;
				if (!assetIdToActiveLoadHandlesMap.TryGetValue(assetKey, out loadHandles))
				{
					Logger.LogWarning(LOG_CATEGORY, "Asset missing from load handle map: " + assetKey);
				}
				else
				{
					loadHandles.Remove(loadHandle);
					// Only the last handle releasing a key unloads the asset and drops it from the
					// cache.
					if (loadHandles.Count == 0)
					{
						assetIdToActiveLoadHandlesMap.Remove(assetKey);

						Asset asset;
						if (assetMap.TryGetValue(assetKey, out asset)) {
							Logger.Log(LOG_CATEGORY, "Unloading asset: " + assetKey);
							asset.Unload();
							assetMap.Remove(assetKey);
						}
						else
						{
							Logger.Log(LOG_CATEGORY, "Trying to unload asset that is not loaded: " + assetKey);
						}
					}

					AssetDef assetDef = GetAssetDef(assetKey);
					if (assetDef == null)
					{
						Logger.LogWarning(LOG_CATEGORY, "Can't find asset def: " + assetKey);
					}
				}
			}

			Logger.Log(LOG_CATEGORY, "Unloading complete");
			Logger.Log(LOG_CATEGORY, "Num Load Handles to Asset Keys: " + loadHandleToAssetIdMap.Count.ToString());
			Logger.Log(LOG_CATEGORY, "Num Loaded Assets: " + assetMap.Count.ToString());
			Logger.Log(LOG_CATEGORY, "Num Load Proxies: " + activeLoadProxies.Count.ToString());
			Logger.Log(LOG_CATEGORY, "Num Loaders: " + loadingAssetBundleGroupMap.Count.ToString());
		}

		public static Object GetObject(string assetKey)
		{
			// The key is lowercased before lookup, so only assets whose stored key is lowercase
			// can be found here.
			string validAssetKey = assetKey.ToLower();
			Asset asset = null;
			if (!assetMap.TryGetValue(validAssetKey, out asset))
				return null;
			return asset.Get<Object>();
		}

      private static Asset CreateAsset(AssetBundle assetBundle, AssetDef assetDef)
      {
          Asset asset = null;
          // An asset already cached is returned as it is, so loading a bundle again neither
          // replaces nor duplicates it.
          if (!assetMap.TryGetValue(assetDef.Key, out asset)) {
			    BundleDef bundleDef = assetManifest.FindBundleDef(assetDef.BundleId);
			    if (bundleDef == null) {
				    Logger.LogError(LOG_CATEGORY, "Unable to locate bundle definition for " + assetDef.BundleId);
				    return null;
			    }

			    Object mainObject = assetBundle.Load(assetDef.Key);
			    if (mainObject == null) {
				    Logger.LogError(LOG_CATEGORY, "Unable to create instantiation object for asset " + assetDef.Key + " from asset bundle " + bundleDef.Id + " with asset path " + assetDef.Path);
				    return null;
			    }

                asset = new Asset(assetDef, mainObject);
                assetMap.Add(assetDef.Key, asset);

			    return asset;
		    }

		    return asset;
      }
      
      public static string GetAssetBundleURL (BundleDef bundleDef)
      {
        // Example: bundle id "ui" with hash "abc" gives CDNRoot + "assets/ui.abc.unity3d".
        string url = Environment.CDNRoot + "assets/" + bundleDef.Id + "." + bundleDef.Hash + ".unity3d";
        return url;
      }

      public static string Hash
      {
        get { return hash; }
      }
  }
}
