/*
 * Stand-in for the Unity engine: UnityEngine.Application. The game runs as an Android player
 * (not the editor); persistentDataPath and temporaryCachePath are folders in the run folder
 * Player.Init was given; Quit sets Player.Quitting for the host; OpenURL prints the address.
 * The device is on the network unless the host or a test takes it away by setting
 * internetReachability (Unity's is read-only: the device sets it).
 */
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static string version { get; set; } = "1.0";

		public static string bundleIdentifier { get; set; } = "com.game.client";

		public static string identifier
		{
			get { return bundleIdentifier; }
		}

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		static string Folder(string name)
		{
			string path = Path.Combine(Player.RunFolder, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath
		{
			get { return Folder("persistent"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		public static string streamingAssetsPath
		{
			get { return Folder("streaming"); }
		}

		public static string dataPath
		{
			get { return Player.ResourcesRoot; }
		}

		public static bool HasProLicense()
		{
			return true;
		}

		public static void Quit()
		{
			Player.Quitting = true;
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
		}

		[Obsolete]
		public static void LoadLevel(int index)
		{
			SceneManagement.SceneManager.LoadScene(index);
		}

		[Obsolete]
		public static void LoadLevel(string name)
		{
			SceneManagement.SceneManager.LoadScene(name);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}
}
