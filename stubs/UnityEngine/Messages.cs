/*
 * Stand-in for the Unity engine: how Unity calls a script's messages (Awake, Update,
 * OnApplicationPause, SendMessage targets, Invoke targets) by name, whatever their access,
 * looking through the base classes. An exception thrown inside is logged, as Unity does.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string, int, int), MethodInfo> cache = new Dictionary<(Type, string, int, int), MethodInfo>();

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static MethodInfo Find(Type type, string name, int minParameters, int maxParameters)
		{
			(Type, string, int, int) key = (type, name, minParameters, maxParameters);
			MethodInfo found;
			if (cache.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					int count = m.GetParameters().Length;
					if (m.Name == name && count >= minParameters && count <= maxParameters && !m.ContainsGenericParameters)
					{
						if (found == null || count == 0)
						{
							found = m;
						}
					}
				}
				if (found != null)
				{
					break;
				}
			}
			cache[key] = found;
			return found;
		}

		/// <summary>
		/// A message with no argument (Awake, Update, an Invoke target ...) calls only a method
		/// without parameters; with an argument (OnApplicationPause) only one with a parameter.
		/// </summary>
		public static bool Send(object target, string name, object argument)
		{
			MethodInfo method = argument == null ? Find(target.GetType(), name, 0, 0) : Find(target.GetType(), name, 1, 1);
			if (method == null)
			{
				return false;
			}
			Invoke(target, method, argument);
			return true;
		}

		/// <summary>
		/// SendMessage and StartCoroutine(name, value): a method with or without the parameter;
		/// false when there is none.
		/// </summary>
		public static bool Deliver(object target, string name, object argument, out object result)
		{
			MethodInfo method = Find(target.GetType(), name, 0, 1);
			result = method == null ? null : Invoke(target, method, argument);
			return method != null;
		}

		/// <summary>
		/// Start, which may be a coroutine: its result.
		/// </summary>
		public static object Call(object target, string name)
		{
			MethodInfo method = Find(target.GetType(), name, 0, 0);
			return method == null ? null : Invoke(target, method, null);
		}

		static object Invoke(object target, MethodInfo method, object argument)
		{
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = parameters.Length == 0 ? null : new object[] { argument ?? (parameters[0].HasDefaultValue ? parameters[0].DefaultValue : null) };
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
				return null;
			}
		}
	}
}
