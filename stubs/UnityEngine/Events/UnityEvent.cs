/*
 * Stand-in for the Unity engine: UnityEngine.Events, the UI's events. A UnityEvent keeps the
 * listeners added at run time and calls them in order on Invoke (persistent listeners set in
 * the editor do not exist here).
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	public enum UnityEventCallState
	{
		Off = 0,
		EditorAndRuntime = 1,
		RuntimeOnly = 2
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized]
		internal readonly List<Delegate> listeners = new List<Delegate>();

		internal void Add(Delegate listener)
		{
			if (listener != null)
			{
				listeners.Add(listener);
			}
		}

		internal void Remove(Delegate listener)
		{
			int index = listeners.LastIndexOf(listener);
			if (index >= 0)
			{
				listeners.RemoveAt(index);
			}
		}

		internal Delegate[] Snapshot()
		{
			return listeners.ToArray();
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		public int GetPersistentEventCount()
		{
			return 0;
		}

		public string GetPersistentMethodName(int index)
		{
			return string.Empty;
		}

		public void SetPersistentListenerState(int index, UnityEventCallState state)
		{
		}

		internal int ListenerCount
		{
			get { return listeners.Count; }
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			Remove(call);
		}

		public void Invoke()
		{
			foreach (Delegate d in Snapshot())
			{
				((UnityAction)d)();
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			Remove(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Snapshot())
			{
				((UnityAction<T0>)d)(arg0);
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call)
		{
			Add(call);
		}

		public void RemoveListener(UnityAction<T0, T1> call)
		{
			Remove(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate d in Snapshot())
			{
				((UnityAction<T0, T1>)d)(arg0, arg1);
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call)
		{
			Add(call);
		}

		public void RemoveListener(UnityAction<T0, T1, T2> call)
		{
			Remove(call);
		}

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			foreach (Delegate d in Snapshot())
			{
				((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
			}
		}
	}
}
