/*
 * Shares sprites loaded through AssetManager by asset key. GetSprite hands out a proxy for the key,
 * one proxy per key however many ask, and counts the holders; the callback runs once the sprite is
 * there, at once when it already is. A texture asset is made into a sprite. FreeSprite gives a hold back; a sprite nobody holds stays
 * loaded until PruneUnused unloads it, which the game does on each state exit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public static class SpriteManager
	{
		private const string LOG_CATEGORY = "Sprite Manager";

		public class SpriteProxy
		{
			public enum States
			{
				Loading,
				Loaded,
				Failed
			}

			public readonly string AssetKey;
			internal int HoldCount;
			internal int LoadHandle = -1;
			private event Action<SpriteProxy> loadedListeners;

			public SpriteProxy(string assetKey)
			{
				AssetKey = assetKey;
				State = States.Loading;
			}

			public States State
			{
				get;
				private set;
			}

			public Sprite Sprite
			{
				get;
				private set;
			}

			public bool Loaded
			{
				get
				{
					return State == States.Loaded;
				}
			}

			internal void AddLoadedListener(Action<SpriteProxy> listener)
			{
				if (listener == null)
				{
					return;
				}

				if (Loaded)
				{
					listener(this);
				}
				else
				{
					loadedListeners += listener;
				}
			}

			public void RemoveLoadedListener(Action<SpriteProxy> listener)
			{
				loadedListeners -= listener;
			}

			/// <summary>
			/// Takes the loaded asset: a sprite as it is, a texture as a sprite over the whole of
			/// it; an asset that is neither leaves the sprite empty (blank). No asset at all means
			/// the load failed.
			/// </summary>
			internal void OnLoaded(UnityEngine.Object asset)
			{
				Sprite = asset as Sprite;

				Texture2D texture = asset as Texture2D;

				if (Sprite == null && texture != null)
				{
					Sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				}

				State = asset != null ? States.Loaded : States.Failed;

				if (State != States.Loaded)
				{
					Logger.LogError(LOG_CATEGORY, "Unable to load sprite " + AssetKey);
					return;
				}

				Action<SpriteProxy> listeners = loadedListeners;
				loadedListeners = null;

				if (listeners != null)
				{
					listeners(this);
				}
			}
		}

		private static Dictionary<string, SpriteProxy> proxies = new Dictionary<string, SpriteProxy>();

		public static SpriteProxy GetSprite(string assetKey, Action<SpriteProxy> onLoaded)
		{
			SpriteProxy proxy;

			if (!proxies.TryGetValue(assetKey, out proxy))
			{
				proxy = new SpriteProxy(assetKey);
				proxies.Add(assetKey, proxy);
				proxy.HoldCount++;
				proxy.AddLoadedListener(onLoaded);
				Load(proxy);
				return proxy;
			}

			proxy.HoldCount++;
			proxy.AddLoadedListener(onLoaded);
			return proxy;
		}

		private static void Load(SpriteProxy proxy)
		{
			AssetManager.AssetLoadProxy loadProxy = AssetManager.PreloadAssets(new List<string>() { proxy.AssetKey }, (loaded) =>
			{
				proxy.OnLoaded(AssetManager.GetObject(proxy.AssetKey));
			}, true);

			if (loadProxy == null)
			{
				proxy.OnLoaded(null);
				return;
			}

			proxy.LoadHandle = loadProxy.LoadHandle;
		}

		public static void FreeSprite(SpriteProxy proxy)
		{
			if (proxy != null && proxy.HoldCount > 0)
			{
				proxy.HoldCount--;
			}
		}

		public static bool IsSpriteLoaded(string assetKey)
		{
			SpriteProxy proxy;
			return proxies.TryGetValue(assetKey, out proxy) && proxy.Loaded;
		}

		/// <summary>
		/// Unloads every sprite that nobody holds and is no longer loading.
		/// </summary>
		public static void PruneUnused()
		{
			List<string> unused = new List<string>();

			foreach (KeyValuePair<string, SpriteProxy> entry in proxies)
			{
				if (entry.Value.HoldCount <= 0 && entry.Value.State != SpriteProxy.States.Loading)
				{
					unused.Add(entry.Key);
				}
			}

			foreach (string key in unused)
			{
				SpriteProxy proxy = proxies[key];
				proxies.Remove(key);

				if (proxy.LoadHandle >= 0)
				{
					AssetManager.UnloadAssets(proxy.LoadHandle);
				}
			}
		}
	}
}
