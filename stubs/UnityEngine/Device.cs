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
		public static float dpi { get { return 440f; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static bool fullScreen { get; set; } = true;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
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

		public static string deviceModel { get { return "Android Phone"; } }
		public static string deviceName { get { return "phone"; } }
		public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
		public static int systemMemorySize { get { return 3072; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return "ARMv7"; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static bool supportsGyroscope { get { return false; } }
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool multiTouchEnabled { get; set; } = true;
		public static Touch[] touches { get { return new Touch[0]; } }
		public static int touchCount { get { return 0; } }
		public static bool anyKey { get { return false; } }
		public static bool anyKeyDown { get { return false; } }

		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds.");
		}

		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
		public static float GetAxisRaw(string axisName) { return 0f; }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetButtonDown(string name) { return false; }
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
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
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

		public static uint GetMonoHeapSize()
		{
			return (uint)GC.GetTotalMemory(false);
		}

		public static void BeginSample(string name)
		{
		}

		public static void EndSample()
		{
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
