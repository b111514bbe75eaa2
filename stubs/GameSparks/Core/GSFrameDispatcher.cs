/*
 * Part of the GameSparks SDK stand-in: runs the SDK's work (connecting, answering requests) on the
 * engine's frame loop, from a hidden object's Update, the way the SDK calls the game back on
 * Unity's main thread. Work posted during a frame runs on the next one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameSparks.Core
{
	public class GSFrameDispatcher : MonoBehaviour
	{
		private static readonly Queue<Action> pending = new Queue<Action>();
		private static GSFrameDispatcher instance;

		public static void Post(Action action)
		{
			// A new scene (the engine starting over) takes the old object with it.
			if (instance == null || instance.gameObject == null)
			{
				GameObject go = new GameObject("GameSparks");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<GSFrameDispatcher>();
			}
			pending.Enqueue(action);
		}

		private void Update()
		{
			for (int count = pending.Count; count > 0; count--)
			{
				Action action = pending.Dequeue();
				try
				{
					action();
				}
				catch (Exception exception)
				{
					Debug.LogException(exception);
				}
			}
		}
	}
}
