/*
 * Stand-in for the Unity engine: Input and Touch. There is one finger (the mouse's left button
 * answers for it too), put down, moved and lifted by Player (see Player.Drag, Player.Hold). Each
 * phase lasts one frame as on a device: the frame the finger goes down sees Began, a frame in
 * which it has moved sees Moved, frames in which it rests see Stationary, the frame it lifts sees
 * Ended, and after that there are no touches. A key pressed by Player.Key is down for the one
 * frame that follows.
 */
namespace UnityEngine
{
	public static class Input
	{
		static bool down;
		static TouchPhase phase;
		static Vector2 position;
		static Vector2 delta;
		static KeyCode keyDown;

		public static bool multiTouchEnabled { get; set; } = true;

		public static Vector3 mousePosition
		{
			get { return position; }
		}

		public static Touch[] touches
		{
			get
			{
				if (!down)
				{
					return new Touch[0];
				}
				return new Touch[] { new Touch { position = position, deltaPosition = delta, deltaTime = Time.unscaledDeltaTime, phase = phase } };
			}
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && down && phase == TouchPhase.Began;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && down && phase == TouchPhase.Ended;
		}

		/// <summary>
		/// "Mouse X" and "Mouse Y": the pointer's movement this frame, in pixels.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			if (!down || phase != TouchPhase.Moved)
			{
				return 0f;
			}
			return axisName == "Mouse X" ? delta.x : axisName == "Mouse Y" ? delta.y : 0f;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return key != KeyCode.None && key == keyDown;
		}

		/// <summary>
		/// The key goes down for the next frame.
		/// </summary>
		internal static void PressKey(KeyCode key)
		{
			keyDown = key;
		}

		/// <summary>
		/// The finger goes down at point for the next frame.
		/// </summary>
		internal static void Press(Vector2 point)
		{
			down = true;
			phase = TouchPhase.Began;
			position = point;
			delta = Vector2.zero;
		}

		/// <summary>
		/// The finger, still down, is at point for the next frame: Moved if that is a new place.
		/// </summary>
		internal static void Move(Vector2 point)
		{
			delta = point - position;
			phase = delta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
			position = point;
		}

		/// <summary>
		/// The finger lifts at point in the next frame.
		/// </summary>
		internal static void Release(Vector2 point)
		{
			delta = point - position;
			phase = TouchPhase.Ended;
			position = point;
		}

		/// <summary>
		/// After a frame: a finger that lifted is gone, one that went down or moved rests.
		/// </summary>
		internal static void EndFrame()
		{
			keyDown = KeyCode.None;
			if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
			{
				down = false;
			}
			phase = TouchPhase.Stationary;
			delta = Vector2.zero;
		}

		internal static void Forget()
		{
			keyDown = KeyCode.None;
			down = false;
			phase = TouchPhase.Stationary;
			position = Vector2.zero;
			delta = Vector2.zero;
		}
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
}
