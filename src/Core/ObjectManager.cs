/*
 * Makes game objects from prefabs, given directly or by Resources path, and keeps pools of
 * objects for prefabs that are made and thrown away often (cards). A pooled object is handed out
 * by LoadAndGetGameObject with pooling on; the pool is filled to its requested size the first time
 * and grows when it runs dry. ReturnToPool puts such an object back, inactive, and answers false
 * for any object that did not come from a pool, which its owner then destroys. FlushPool destroys
 * the waiting objects of one pool, or of every pool for an empty path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public static class ObjectManager
	{
		private const string LOG_CATEGORY = "Object Manager";

		private static Dictionary<string, Stack<GameObject>> pools = new Dictionary<string, Stack<GameObject>>();
		private static Dictionary<GameObject, string> pooledObjects = new Dictionary<GameObject, string>();
		private static Transform poolRoot;

		public static GameObject Instantiate(string path)
		{
			GameObject prefab = Resources.Load(path) as GameObject;

			if (prefab == null)
			{
				Logger.LogError(LOG_CATEGORY, "Unable to load prefab at " + path);
				return null;
			}

			return Instantiate(prefab);
		}

		public static GameObject Instantiate(GameObject prefab)
		{
			if (prefab == null)
			{
				Logger.LogError(LOG_CATEGORY, "Attempting to instantiate a null prefab");
				return null;
			}

			GameObject instance = Object.Instantiate(prefab) as GameObject;
			instance.name = prefab.name;
			return instance;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Object.Instantiate(original) as T;
		}

		public static GameObject LoadAndGetGameObject(string path)
		{
			return LoadAndGetGameObject(path, false, 0);
		}

		public static GameObject LoadAndGetGameObject(string path, bool usePool, int poolSize)
		{
			if (!usePool)
			{
				return Instantiate(path);
			}

			Stack<GameObject> pool;

			if (!pools.TryGetValue(path, out pool))
			{
				pool = new Stack<GameObject>();
				pools.Add(path, pool);

				for (int i = 0; i < poolSize; i++)
				{
					GameObject pooled = MakePooledObject(path);

					if (pooled == null)
					{
						break;
					}

					ReturnToPool(pooled);
				}
			}

			GameObject go = pool.Count > 0 ? pool.Pop() : MakePooledObject(path);

			if (go != null)
			{
				go.transform.SetParent(null, false);
				go.SetActive(true);
			}

			return go;
		}

		private static GameObject MakePooledObject(string path)
		{
			GameObject go = Instantiate(path);

			if (go != null)
			{
				pooledObjects[go] = path;

				PoolableObject poolable = go.GetComponent<PoolableObject>();

				if (poolable != null)
				{
					poolable.AssetPath = path;
				}
			}

			return go;
		}

		public static bool ReturnToPool(GameObject go)
		{
			string path;

			if (go == null || !pooledObjects.TryGetValue(go, out path) || !pools.ContainsKey(path))
			{
				return false;
			}

			if (poolRoot == null)
			{
				GameObject root = new GameObject("ObjectPool");
				root.SetActive(false);
				Object.DontDestroyOnLoad(root);
				poolRoot = root.transform;
			}

			go.SetActive(false);
			go.transform.SetParent(poolRoot, false);

			if (!pools[path].Contains(go))
			{
				pools[path].Push(go);
			}

			return true;
		}

		public static void FlushPool(string path)
		{
			List<string> paths = new List<string>(pools.Keys);

			foreach (string poolPath in paths)
			{
				if (!string.IsNullOrEmpty(path) && poolPath != path)
				{
					continue;
				}

				foreach (GameObject go in pools[poolPath])
				{
					pooledObjects.Remove(go);
					Object.Destroy(go);
				}

				pools.Remove(poolPath);
			}
		}
	}
}
