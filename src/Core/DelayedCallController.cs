/*
 * Calls a callback after a delay in seconds of game time, or at the end of the current frame.
 * Calls are checked each frame by a component made on first use and kept across scene loads; a
 * call whose time has come runs in the order the calls were made. CancelCall drops every pending
 * call of that callback. Callbacks taking a bool are called with false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public class DelayedCallController : MonoBehaviour
	{
		private class DelayedCall
		{
			public float CallTime;
			public Action Callback;
			public Action<bool> BoolCallback;
		}

		private static DelayedCallController instance;
		private static List<DelayedCall> pendingCalls = new List<DelayedCall>();

		public static void DelayCall(float delay, Action callback)
		{
			Add(new DelayedCall() { CallTime = Time.time + delay, Callback = callback });
		}

		public static void DelayCall(float delay, Action<bool> callback)
		{
			Add(new DelayedCall() { CallTime = Time.time + delay, BoolCallback = callback });
		}

		public static void CancelCall(Action<bool> callback)
		{
			pendingCalls.RemoveAll(call => call.BoolCallback != null && call.BoolCallback.Equals(callback));
		}

		public static void CancelCall(Action callback)
		{
			pendingCalls.RemoveAll(call => call.Callback != null && call.Callback.Equals(callback));
		}

		public static void WaitForEndOfFrame(Action callback)
		{
			Instance.StartCoroutine(CallAtEndOfFrame(callback));
		}

		private static IEnumerator CallAtEndOfFrame(Action callback)
		{
			yield return new WaitForEndOfFrame();

			if (callback != null)
			{
				callback();
			}
		}

		private static void Add(DelayedCall call)
		{
			// The component is made on first use; it checks the calls from the next frame on.
			if (instance == null)
			{
				instance = Instance;
			}

			pendingCalls.Add(call);
		}

		void Update()
		{
			float now = Time.time;
			List<DelayedCall> dueCalls = pendingCalls.FindAll(call => call.CallTime <= now);

			foreach (DelayedCall call in dueCalls)
			{
				// A call cancelled by an earlier callback in this frame is skipped.
				if (!pendingCalls.Remove(call))
				{
					continue;
				}

				if (call.Callback != null)
				{
					call.Callback();
				}
				else if (call.BoolCallback != null)
				{
					call.BoolCallback(false);
				}
			}
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		private static DelayedCallController Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject go = new GameObject("DelayedCallController");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<DelayedCallController>();
				}

				return instance;
			}
		}
	}
}
