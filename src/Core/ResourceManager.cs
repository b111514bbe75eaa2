/*
 * Caches Resources assets of type T by path, with a separate cache for each T because each closed
 * generic type has its own static fields. LoadAndGet loads synchronously. LoadAndGetAsync answers
 * from the cache, falls back to LoadAndGet without a Pro license, and otherwise runs LoadAsync on
 * a pooled ResourceLoader. LoadAsync caches the result, returns the loader to the pool and calls
 * back. FreeResource and ClearResources unload cached assets and drop their entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public static class ResourceManager<T> where T : Object
    {
        private const string LOG_CATEGORY_EXTRA = "Resource Manager";

        private static Dictionary<string, T> resourceMap = new Dictionary<string, T>();

        /// <summary>
        /// Loaders created by GetNextResourceLoader; LoadAsync removes each finished loader from
        /// here and pushes it onto freeLoaders for reuse.
        /// </summary>
        private static Dictionary<ResourceLoader, bool> usedLoaders = new Dictionary<ResourceLoader, bool>();
        private static Stack<ResourceLoader> freeLoaders = new Stack<ResourceLoader>();

        public delegate void LoadedCallback(T resource);

        public static T LoadAndGet(string path)
        {
            if (resourceMap.ContainsKey(path))
            {
                Logger.Log(LOG_CATEGORY_EXTRA, "Trying to load resource that has already been loaded : " + path);
                return resourceMap[path];
            }

            try
            {
                Logger.Log(LOG_CATEGORY_EXTRA, "Loading asset " + path);
                var resource = Resources.Load(path, typeof(T)) as T;

                // Only non-null results are cached, so a path that fails to load is tried again on
                // every call.
                if (resource != null)
                {
                    resourceMap.Add(path, resource);
                    return resource;
                }

                Logger.LogWarning(LOG_CATEGORY_EXTRA, "Tried to load invalid resource at: " + path);
            }
            catch (UnityException e)
            {
                Logger.LogError(LOG_CATEGORY_EXTRA, "Tried to load invalid resource at: " + path + ". Message: " + e.Message);
            }

            return null;
        }

        public static void LoadAndGetAsync(string path, LoadedCallback callback)
        {
            // With no callback, nothing is loaded at all.
            if (callback == null)
            {
                return;
            }

            if (resourceMap.ContainsKey(path))
            {
                callback(resourceMap[path]);
                return;
            }

            //this path is unavailable if the built app is non-pro
            if (!Application.HasProLicense())
            {
                callback(LoadAndGet(path));
                return;
            }

            try
            {
                Logger.Log(LOG_CATEGORY_EXTRA, "Loading asset " + path);

                var resourceLoader = GetNextResourceLoader();
                resourceLoader.StartCoroutine(LoadAsync(path, resourceLoader, callback));
            }
            catch (UnityException e)
            {
                Logger.LogError(LOG_CATEGORY_EXTRA, "Tried to load invalid resource at: " + path + ". Message: " + e.Message);
            }
        }
        /// <summary>
        ///  Loads the resource asynchronously in a coroutine
        /// </summary>
        private static System.Collections.IEnumerator LoadAsync(string path, ResourceLoader resourceLoader, LoadedCallback callback)
        {
            ResourceRequest request = Resources.LoadAsync(path, typeof(T));
            yield return request;

            var resource = request.asset as T;

            // Unlike LoadAndGet, this caches a null asset too. If another request already cached
            // the same path, that entry is kept, yet this callback still receives the asset from
            // its own request.
            if (!resourceMap.ContainsKey(path))
            {
                resourceMap.Add(path, resource);
            }

            if (usedLoaders.ContainsKey(resourceLoader))
            {
                usedLoaders.Remove(resourceLoader);
            }
            freeLoaders.Push(resourceLoader);

            if (callback != null)
            {
                callback(resource);
            }
        }

        private static ResourceLoader GetNextResourceLoader()
        {
            if (freeLoaders.Count > 0)
            {
                return freeLoaders.Pop();
            }

            var go = new GameObject();
            Object.DontDestroyOnLoad(go);
            var loader = go.AddComponent<ResourceLoader>();
            // Only newly created loaders are recorded here; a loader popped from freeLoaders is
            // handed out without being recorded again.
            usedLoaders.Add(loader, true);
            return loader;
        }

        public static void ClearResources()
        {
            foreach (var resource in resourceMap.Values)
            {
                Resources.UnloadAsset(resource);
            }

            resourceMap.Clear();
        }

		public static void FreeResource( string path )
		{
			// Null, empty or uncached paths are ignored.
			if( string.IsNullOrEmpty( path ) || !resourceMap.ContainsKey( path ) )
			{
				return;
			}

			Resources.UnloadAsset( resourceMap[ path ] );
			resourceMap.Remove( path );
		}
    }
}
