/*
 * Stand-in for the Unity engine: which fields Unity serializes (public or [SerializeField],
 * not static, readonly or [NonSerialized], of a serializable type) and the blank values a new
 * component's serialized fields start with (empty strings, arrays and lists, new
 * [Serializable] objects, as Unity gives scene objects). Cloner and JsonUtility use the same
 * rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialization
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 7;

		public static IEnumerable<FieldInfo> Fields(Type type)
		{
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			foreach (Type t in chain)
			{
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					yield return f;
				}
			}
		}

		public static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
			{
				return false;
			}
			if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null)
			{
				return false;
			}
			return IsSerializableType(f.FieldType, true);
		}

		public static bool IsSerializableType(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
			{
				return true;
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
			}
			if (t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t))
			{
				return false;
			}
			if (t.IsGenericType && !typeof(Events.UnityEventBase).IsAssignableFrom(t))
			{
				return false;
			}
			return t.IsSerializable || (t.IsValueType && t.Namespace == "UnityEngine");
		}

		public static void InitFields(object target)
		{
			InitFields(target, 0);
		}

		static void InitFields(object target, int depth)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				if (!IsSerialized(f) || f.GetValue(target) != null)
				{
					continue;
				}
				object blank = Blank(f.FieldType, depth);
				if (blank != null)
				{
					f.SetValue(target, blank);
				}
			}
		}

		static object Blank(Type t, int depth)
		{
			if (t == typeof(string))
			{
				return string.Empty;
			}
			if (t.IsArray)
			{
				return Array.CreateInstance(t.GetElementType(), 0);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(t);
			}
			if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || depth >= MaxDepth)
			{
				return null;
			}
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				return null;
			}
			object value = Activator.CreateInstance(t, true);
			InitFields(value, depth + 1);
			return value;
		}
	}
}
