/*
 * Stand-in for the Unity engine: Screen, SystemInfo, Input and Touch answering plainly for
 * a phone held upright with no touch down (the host's clicks go to the UI directly); the
 * device id is made once and kept in the run folder. Also Profiler (the managed heap size),
 * UnityException and ISerializationCallbackReceiver.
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

	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool multiTouchEnabled { get; set; } = true;
		public static Touch[] touches { get { return new Touch[0]; } }

		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyDown(string name) { return false; }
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

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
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
