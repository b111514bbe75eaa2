/*
 * Stand-in for the Unity engine: UnityEngine.AssetBundle over a folder. A local bundle is a
 * folder of files read as Resources reads them (see Resources); the bytes that stand for one
 * come from Resources.Load of the folder's path. CreateFromFile and WWW take the folder's path.
 * mainAsset is the asset named like the folder, else the folder's only asset. Names are
 * matched without extension and case, also in subfolders.
 */
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal string folder;

		internal static AssetBundle Open(string folder)
		{
			if (folder == null || !Directory.Exists(folder))
			{
				return null;
			}
			return new AssetBundle { folder = folder, name = Path.GetFileName(folder.TrimEnd('/', '\\')) };
		}

		internal static string FolderOf(byte[] binary)
		{
			if (binary == null)
			{
				return null;
			}
			string text = Encoding.UTF8.GetString(binary);
			return text.StartsWith(Resources.BundleMarker, StringComparison.Ordinal) ? text.Substring(Resources.BundleMarker.Length) : null;
		}

		public static AssetBundle CreateFromFile(string path)
		{
			return Open(path);
		}

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			return new AssetBundleCreateRequest { bundle = CreateFromMemoryImmediate(binary) };
		}

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			return Open(FolderOf(binary));
		}

		string RelativePath(string assetName)
		{
			if (assetName == null)
			{
				return null;
			}
			string wanted = Resources.AssetName(assetName.Replace('\\', '/').Split('/')[assetName.Split('/').Length - 1]);
			foreach (string file in Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories))
			{
				if (string.Equals(Resources.AssetName(file), wanted, StringComparison.OrdinalIgnoreCase))
				{
					string relative = Path.GetRelativePath(folder, file).Replace('\\', '/');
					return Path.Combine(Path.GetDirectoryName(relative) ?? string.Empty, Resources.AssetName(file)).Replace('\\', '/');
				}
			}
			return null;
		}

		public Object mainAsset
		{
			get
			{
				string path = RelativePath(name);
				if (path == null)
				{
					string[] files = Directory.GetFiles(folder);
					if (files.Length != 1)
					{
						return null;
					}
					path = Resources.AssetName(files[0]);
				}
				return Resources.LoadFrom(folder, path, typeof(Object), false);
			}
		}

		public bool Contains(string name)
		{
			return RelativePath(name) != null;
		}

		public Object Load(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			return LoadAsset(name, type);
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name, Type type)
		{
			string path = RelativePath(name) ?? name;
			return Resources.LoadFrom(folder, path, type ?? typeof(Object), true);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
