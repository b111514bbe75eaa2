/*
 * Stand-in for the Unity engine: UnityEngine.Resources over the folder Player.Init was given
 * (src/Resources). Resources.Load("A/B") looks in A/ for B with one of these forms:
 *   B.asset.json  a ScriptableObject (or another data asset, such as an animator controller):
 *                 "$type" names its class (else the type asked for), the other keys fill its
 *                 serialized fields by name (as JsonUtility), then OnAfterDeserialize, Awake
 *                 and OnEnable are called;
 *   B.json, B.txt, B.csv, B.bytes, B.xml  a TextAsset (a ScriptableObject type asked of a
 *                 .json file is filled from it as above);
 *   B/ (a folder) a TextAsset whose bytes stand for the asset bundle in that folder, which
 *                 AssetBundle.CreateFromMemory(Immediate) opens (see AssetBundle).
 *   B.prefab.json the prefab, built as a placeholder from that description (see PrefabData);
 * Nothing found: a GameObject (or untyped) load gives a blank placeholder prefab (see
 * Placeholders), a Component type that prefab's component; a sprite, texture, audio clip,
 * material, font or other asset type (an outside library's ScriptableObject too) a blank one;
 * a TextAsset or one of the game's ScriptableObjects null.
 * Names are matched without case when no file has the exact name. The same path gives the
 * same asset until Init.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		internal const string BundleMarker = "UNITY-STANDIN-ASSETBUNDLE:";
		static readonly string[] TextExtensions = { ".json", ".txt", ".csv", ".bytes", ".xml" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static void Forget()
		{
			cache.Clear();
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			return LoadFrom(Player.ResourcesRoot, path, systemTypeInstance ?? typeof(Object), true);
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			return new ResourceRequest { loaded = Load(path, type) };
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			string folder = Path.Combine(Player.ResourcesRoot, path ?? string.Empty);
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder))
				{
					Object asset = LoadFrom(folder, AssetName(file), systemTypeInstance, false);
					if (asset != null)
					{
						found.Add(asset);
					}
				}
			}
			return found.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		internal static string AssetName(string file)
		{
			string name = Path.GetFileName(file);
			foreach (string ext in new string[] { ".asset.json", PrefabData.Extension })
			{
				if (name.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
				{
					return name.Substring(0, name.Length - ext.Length);
				}
			}
			int dot = name.LastIndexOf('.');
			return dot > 0 ? name.Substring(0, dot) : name;
		}

		internal static Object LoadFrom(string root, string path, Type type, bool placeholderWhenMissing)
		{
			path = (path ?? string.Empty).Replace('\\', '/').Trim('/');
			string basePath = Resolve(root, path);
			string name = Path.GetFileName(path);
			bool wantsPrefab = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			string key = root + "|" + path + "|";
			Object cached;

			string file = FindFile(basePath);
			if (file != null)
			{
				bool soFile = file.EndsWith(".asset.json", StringComparison.OrdinalIgnoreCase);
				bool wantsSo = typeof(ScriptableObject).IsAssignableFrom(type) || typeof(RuntimeAnimatorController).IsAssignableFrom(type);
				if (soFile || (wantsSo && file.EndsWith(".json", StringComparison.OrdinalIgnoreCase)))
				{
					if (type != typeof(TextAsset))
					{
						if (!cache.TryGetValue(key + "so", out cached))
						{
							cached = LoadScriptableObject(file, name, wantsSo ? type : null);
							cache[key + "so"] = cached;
						}
						if (cached != null && type.IsInstanceOfType(cached))
						{
							return cached;
						}
						if (wantsSo)
						{
							return null;
						}
					}
				}
				if (type.IsAssignableFrom(typeof(TextAsset)))
				{
					if (!cache.TryGetValue(key + "text", out cached))
					{
						cached = new TextAsset(name, File.ReadAllBytes(file));
						cache[key + "text"] = cached;
					}
					return cached;
				}
			}
			else if (Directory.Exists(basePath) && !File.Exists(basePath + PrefabData.Extension) && type.IsAssignableFrom(typeof(TextAsset)))
			{
				if (!cache.TryGetValue(key + "bundle", out cached))
				{
					cached = new TextAsset(name, Encoding.UTF8.GetBytes(BundleMarker + Path.GetFullPath(basePath)));
					cache[key + "bundle"] = cached;
				}
				return cached;
			}
			bool gameData = typeof(ScriptableObject).IsAssignableFrom(type) && type.Assembly != typeof(Object).Assembly;
			if (type == typeof(TextAsset) || gameData || !placeholderWhenMissing)
			{
				return null;
			}
			if (wantsPrefab)
			{
				if (!cache.TryGetValue(key + "prefab", out cached))
				{
					cached = File.Exists(basePath + PrefabData.Extension) ? PrefabData.Build(name, basePath + PrefabData.Extension) : Placeholders.MakePrefab(name);
					cache[key + "prefab"] = cached;
				}
				return type == typeof(Object) || type == typeof(GameObject) ? cached : ((GameObject)cached).GetComponent(type);
			}
			if (!cache.TryGetValue(key + type.FullName, out cached))
			{
				cached = Blank(type, name);
				cache[key + type.FullName] = cached;
			}
			return cached;
		}

		/// <summary>
		/// The path under root, its folders and the asset's name matched without case when no
		/// entry has the exact name (Unity's asset paths ignore case).
		/// </summary>
		static string Resolve(string root, string path)
		{
			string current = root;
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				string next = Path.Combine(current, parts[i]);
				bool last = i == parts.Length - 1;
				if (!Directory.Exists(current) || Directory.Exists(next) || (last && FindFile(next) != null))
				{
					current = next;
					continue;
				}
				string match = null;
				foreach (string entry in Directory.GetFileSystemEntries(current))
				{
					string entryName = last && File.Exists(entry) ? AssetName(entry) : Path.GetFileName(entry);
					if (string.Equals(entryName, parts[i], StringComparison.OrdinalIgnoreCase))
					{
						match = Path.Combine(current, entryName);
						break;
					}
				}
				current = match ?? next;
			}
			return current;
		}

		static string FindFile(string basePath)
		{
			if (File.Exists(basePath + ".asset.json"))
			{
				return basePath + ".asset.json";
			}
			foreach (string ext in TextExtensions)
			{
				if (File.Exists(basePath + ext))
				{
					return basePath + ext;
				}
			}
			return null;
		}

		static Object Blank(Type type, string name)
		{
			if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				return null;
			}
			Object blank = (Object)Activator.CreateInstance(type, true);
			blank.name = name;
			return blank;
		}

		static Object LoadScriptableObject(string file, string name, Type wanted)
		{
			JObject json = JObject.Parse(File.ReadAllText(file));
			Type type = wanted;
			JToken typeName;
			if (json.TryGetValue("$type", out typeName))
			{
				type = FindType((string)typeName) ?? wanted;
				json.Remove("$type");
			}
			if (type == null || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type.IsAbstract)
			{
				Debug.LogError("No asset type for " + file);
				return null;
			}
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			Serialization.InitFields(asset);
			JsonFields.Fill(asset, json);
			if (asset is ScriptableObject)
			{
				Messages.Send(asset, "Awake", null);
				Messages.Send(asset, "OnEnable", null);
			}
			return asset;
		}

		internal static Type FindType(string name)
		{
			Type found;
			if (types.TryGetValue(name, out found))
			{
				return found;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = assembly.GetType(name, false);
				if (t != null)
				{
					found = t;
					break;
				}
			}
			if (found == null)
			{
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] all;
					try
					{
						all = assembly.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						all = e.Types;
					}
					foreach (Type t in all)
					{
						if (t != null && t.Name == name)
						{
							found = t;
							break;
						}
					}
					if (found != null)
					{
						break;
					}
				}
			}
			types[name] = found;
			return found;
		}
	}
}
