/*
 * Stand-in for the Unity engine: filling an object's serialized fields from JSON by field
 * name, the way JsonUtility.FromJsonOverwrite does (used for `.asset.json` ScriptableObjects).
 * Object references are not read; a list already in the field is refilled in place, as Unity
 * does; enums take their number or their name. A value that does not fit its field is logged and
 * left out.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class JsonFields
	{
		public static void Fill(object target, JObject json)
		{
			foreach (FieldInfo f in Serialization.Fields(target.GetType()))
			{
				JToken token;
				if (!Serialization.IsSerialized(f) || !json.TryGetValue(f.Name, out token))
				{
					continue;
				}
				object value;
				try
				{
					if (Read(token, f.FieldType, f.GetValue(target), out value))
					{
						f.SetValue(target, value);
					}
				}
				catch (Exception e)
				{
					Debug.LogError("Can't read " + target.GetType().Name + "." + f.Name + " from " + token.Path + ": " + e.Message);
				}
			}
			ISerializationCallbackReceiver receiver = target as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnAfterDeserialize();
			}
		}

		static bool Read(JToken token, Type type, object existing, out object value)
		{
			value = null;
			if (typeof(Object).IsAssignableFrom(type))
			{
				return false;
			}
			if (token.Type == JTokenType.Null)
			{
				return !type.IsValueType;
			}
			if (type.IsEnum)
			{
				value = token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
				return true;
			}
			if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
			{
				value = token.ToObject(type);
				return true;
			}
			if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				JArray array = token as JArray;
				if (array == null)
				{
					return false;
				}
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				foreach (JToken item in array)
				{
					object v;
					list.Add(Read(item, element, null, out v) ? v : (element.IsValueType ? Activator.CreateInstance(element) : null));
				}
				IList existingList = existing as IList;
				if (!type.IsArray && existingList != null)
				{
					existingList.Clear();
					foreach (object item in list)
					{
						existingList.Add(item);
					}
					value = existingList;
				}
				else if (type.IsArray)
				{
					Array result = Array.CreateInstance(element, list.Count);
					list.CopyTo(result, 0);
					value = result;
				}
				else
				{
					value = list;
				}
				return true;
			}
			JObject obj = token as JObject;
			if (obj == null || !Serialization.IsSerializableType(type, false))
			{
				return false;
			}
			// Like Unity's reader, a class with no parameterless constructor is made without one.
			object target = existing ?? (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type));
			Fill(target, obj);
			value = target;
			return true;
		}
	}
}
