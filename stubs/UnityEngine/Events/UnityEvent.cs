/*
 * Stand-in for the Unity engine: UnityEngine.Events, the UI's events. A UnityEvent keeps its
 * persistent listeners (a target object and a method name, which a prefab's data sets: see
 * Resources) and the listeners added at run time; Invoke calls the persistent ones, then the
 * others, in order. A persistent method that takes one parameter gets the event's argument, or
 * the one argument (an int, a string or an Object) its listener carries, as Unity's persistent
 * calls do. Instantiate copies the persistent listeners (their targets and Object arguments
 * inside the clone remapped), not the run-time ones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized]
		internal readonly List<Delegate> listeners = new List<Delegate>();
		internal readonly List<PersistentCall> persistent = new List<PersistentCall>();

		internal class PersistentCall
		{
			public Object target;
			public string method;
			public object argument;
		}

		internal void AddPersistent(Object target, string methodName, object argument = null)
		{
			persistent.Add(new PersistentCall { target = target, method = methodName, argument = argument });
		}

		internal void InvokePersistent(object[] args)
		{
			foreach (PersistentCall call in persistent.ToArray())
			{
				if (call.target == null)
				{
					continue;
				}
				object[] callArgs = call.argument == null ? args : new object[] { call.argument };
				MethodInfo method = FindMethod(call.target.GetType(), call.method, callArgs.Length);
				if (method == null)
				{
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				if (call.argument != null && !parameters[0].ParameterType.IsInstanceOfType(call.argument))
				{
					callArgs = new object[] { Convert.ChangeType(call.argument, parameters[0].ParameterType) };
				}
				try
				{
					method.Invoke(call.target, parameters.Length == 0 ? null : callArgs);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				}
			}
		}

		internal static MethodInfo FindMethod(Type type, string name, int argumentCount)
		{
			MethodInfo none = null;
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.ContainsGenericParameters)
					{
						continue;
					}
					int count = m.GetParameters().Length;
					if (count == argumentCount && argumentCount > 0)
					{
						return m;
					}
					if (count == 0 && none == null)
					{
						none = m;
					}
				}
			}
			return none;
		}

		internal void Add(Delegate listener)
		{
			if (listener != null)
			{
				listeners.Add(listener);
			}
		}

		internal void Remove(Delegate listener)
		{
			// Only the last listener equal to the given delegate is removed, so one added twice
			// stays registered once after a single RemoveListener. Unity's RemoveListener removes
			// every runtime call that matches the delegate's target and method.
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
			InvokePersistent(new object[0]);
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
			InvokePersistent(new object[] { arg0 });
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
			InvokePersistent(new object[] { arg0, arg1 });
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
			InvokePersistent(new object[] { arg0, arg1, arg2 });
			foreach (Delegate d in Snapshot())
			{
				((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
			}
		}
	}
}
