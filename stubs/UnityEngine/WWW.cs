/*
 * Stand-in for the Unity engine: UnityEngine.WWW over file paths ("file://..." or a plain
 * path): text and bytes are the file's, assetBundle the bundle folder at that path (see
 * AssetBundle). Other addresses find no network here: the request ends with an error.
 * The request is done when made, so a coroutine yielding it goes on the next frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly string address;
		byte[] data = new byte[0];
		string failure;
		string localPath;

		public WWW(string url)
		{
			address = url;
			Fetch();
		}

		public WWW(string url, byte[] postData) : this(url)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url)
		{
		}

		void Fetch()
		{
			string path = address ?? string.Empty;
			if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				path = path.Substring("file://".Length);
			}
			else if (path.Contains("://"))
			{
				failure = "Cannot connect to destination host";
				return;
			}
			int query = path.IndexOf('?');
			if (query >= 0)
			{
				path = path.Substring(0, query);
			}
			localPath = path;
			if (File.Exists(path))
			{
				data = File.ReadAllBytes(path);
			}
			else if (!Directory.Exists(path))
			{
				failure = "Couldn't open file " + path;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public override bool keepWaiting
		{
			get { return false; }
		}

		public bool isDone
		{
			get { return true; }
		}

		public float progress
		{
			get { return 1f; }
		}

		public string url
		{
			get { return address; }
		}

		public string error
		{
			get { return failure; }
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(data); }
		}

		public AssetBundle assetBundle
		{
			get { return failure == null ? (AssetBundle.Open(localPath) ?? AssetBundle.CreateFromMemoryImmediate(data)) : null; }
		}

		public Texture2D texture
		{
			get { return new Texture2D(); }
		}

		public void Dispose()
		{
		}
	}
}
