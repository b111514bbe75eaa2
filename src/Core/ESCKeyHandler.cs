/*
 * Routes the device's back key (Escape) to the most recently added listener, so the screen or
 * popup on top answers it. Listeners are kept in the order added; removing one takes out its last
 * entry. The handler is a component made on first use and kept across scene loads. CanExitState
 * is false for a short while after the key has been handled, so a second press in quick
 * succession cannot exit a second state before the first change is under way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public class ESCKeyHandler : MonoBehaviour
	{
		private const float EXIT_COOLDOWN = 0.5f;

		private static ESCKeyHandler instance;
		private static List<Action> listeners = new List<Action>();
		private static float lastHandledTime = float.MinValue;

		public static void AddListener(Action listener)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("ESCKeyHandler");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<ESCKeyHandler>();
			}

			listeners.Add(listener);
		}

		public static void RemoveListener(Action listener)
		{
			int index = listeners.LastIndexOf(listener);

			if (index >= 0)
			{
				listeners.RemoveAt(index);
			}
		}

		public static bool CanExitState
		{
			get
			{
				return Time.realtimeSinceStartup - lastHandledTime >= EXIT_COOLDOWN;
			}
		}

		void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape) || listeners.Count == 0)
			{
				return;
			}

			Action listener = listeners[listeners.Count - 1];
			listener();

			lastHandledTime = Time.realtimeSinceStartup;
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
