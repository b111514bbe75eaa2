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
		static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static MethodInfo Find(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo found;
			if (cache.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
					{
						if (found == null || m.GetParameters().Length == 0)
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

		public static bool Send(object target, string name, object argument)
		{
			MethodInfo method = Find(target.GetType(), name);
			if (method == null)
			{
				return false;
			}
			Invoke(target, method, argument);
			return true;
		}

		public static object Call(object target, string name, object argument)
		{
			MethodInfo method = Find(target.GetType(), name);
			return method == null ? null : Invoke(target, method, argument);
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
