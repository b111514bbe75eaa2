/*
 * Stand-in for the Unity engine: UnityEngine.Time on Player's fixed frame clock. Each frame
 * advances the clock by one step (1 / Application.targetFrameRate, 30 frames a second when
 * unset), scaled by timeScale for the scaled values. fixedTime follows in steps of
 * fixedDeltaTime, one FixedUpdate per step (see Player).
 */
namespace UnityEngine
{
	public static class Time
	{
		internal static float step = 1f / 30f;

		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }

		internal static void Advance()
		{
			float delta = Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : step;
			frameCount++;
			unscaledDeltaTime = delta;
			deltaTime = delta * timeScale;
			unscaledTime += delta;
			realtimeSinceStartup += delta;
			time += deltaTime;
		}

		internal static void Reset()
		{
			time = 0f;
			fixedTime = 0f;
			unscaledTime = 0f;
			realtimeSinceStartup = 0f;
			deltaTime = 0f;
			unscaledDeltaTime = 0f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
