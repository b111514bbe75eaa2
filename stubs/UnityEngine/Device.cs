/*
 * Stand-in for the Unity engine: Screen and SystemInfo answering plainly for a phone held
 * upright (touches: see Input); the device id is made once and kept in the run folder. Also
 * KeyCode, Profiler (the managed heap size), UnityException and ISerializationCallbackReceiver.
 */
using System;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}

	public static class SystemInfo
	{
		static string deviceId;

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (deviceId == null)
				{
					deviceId = Guid.NewGuid().ToString("N");
					string path = System.IO.Path.Combine(Player.RunFolder, "device-id");
					if (System.IO.File.Exists(path))
					{
						deviceId = System.IO.File.ReadAllText(path).Trim();
					}
					else
					{
						System.IO.Directory.CreateDirectory(Player.RunFolder);
						System.IO.File.WriteAllText(path, deviceId);
					}
				}
				return deviceId;
			}
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32
	}

	public static class Profiler
	{
		public static bool enabled { get; set; }

		public static uint GetMonoUsedSize()
		{
			return (uint)GC.GetTotalMemory(false);
		}
	}

	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message) : base(message)
		{
		}

		public UnityException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
