/*
 * Stand-in for the Unity engine: Object.Instantiate. A GameObject (or a component's
 * GameObject) is cloned with its whole hierarchy: every component is made anew and its
 * serialized fields copied (Unity's rules: see Serialization; the stand-in's own components
 * copy all their state), with references to objects inside the clone pointing at the clone's
 * objects. A UnityEvent keeps its persistent listeners (targets and Object arguments remapped),
 * not the run-time ones. The clone is named "<name>(Clone)", then gets Awake/OnEnable like any
 * new active object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class Cloner
	{
		public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			Component component = original as Component;
			if (source == null && component != null)
			{
				source = component.gameObject;
			}
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<object, object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject clone = CloneObject(source, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			clone.name = source.name + "(Clone)";
			Transform t = clone.transform;
			if (parent != null)
			{
				t.AttachInitial(parent, -1);
				if (worldSpace && !position.HasValue)
				{
					t.position = source.transform.position;
					t.rotation = source.transform.rotation;
				}
			}
			else
			{
				Player.AddRoot(clone);
			}
			if (position.HasValue)
			{
				t.position = position.Value;
			}
			if (rotation.HasValue)
			{
				t.rotation = rotation.Value;
			}
			Player.RefreshActive(clone);
			return component == null ? (Object)clone : (Object)map[component];
		}

		static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
		{
			GameObject clone = new GameObject(source.name, source.transform is RectTransform, true);
			clone.assetRoot = false;
			clone.isPlaceholder = source.isPlaceholder;
			clone.absent = source.absent;
			clone.layer = source.layer;
			clone.tag = source.tag;
			if (!source.activeSelf)
			{
				clone.SetActive(false);
			}
			clone.transform.CopyLocal(source.transform);
			if (source.transform is RectTransform)
			{
				((RectTransform)clone.transform).CopyRect((RectTransform)source.transform);
			}
			map[source] = clone;
			map[source.transform] = clone.transform;
			foreach (Component c in source.components)
			{
				// A component marked destroyed is left out of the clone; Unity defers Destroy to
				// the end of the frame and still copies that component until then.
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.owner = clone;
				clone.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
			{
				if (child.destroyed)
				{
					continue;
				}
				GameObject childClone = CloneObject(child.gameObject, map);
				childClone.transform.AttachInitial(clone.transform, -1);
			}
			return clone;
		}

		static bool IsEngineField(FieldInfo f)
		{
			return f.DeclaringType.Assembly == typeof(Object).Assembly;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Serialization.Fields(from.GetType()))
			{
				if (f.IsStatic || f.IsLiteral || f.IsNotSerialized)
				{
					continue;
				}
				if (IsEngineField(f) ? f.IsInitOnly : !Serialization.IsSerialized(f))
				{
					continue;
				}
				f.SetValue(to, Copy(f.GetValue(from), map, 0));
			}
		}

		static object Copy(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
			{
				return null;
			}
			if (value is Object)
			{
				object mapped;
				return map.TryGetValue(value, out mapped) ? mapped : value;
			}
			Type t = value.GetType();
			// A struct is returned as it is, so Object fields inside it still point at the
			// original's objects, where Unity remaps them to the clone's. Past depth 7 a class
			// value is the original's own instance, while Unity copies serializable classes by
			// value.
			if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType || depth > 7)
			{
				return value;
			}
			UnityEventBase unityEvent = value as UnityEventBase;
			if (unityEvent != null)
			{
				UnityEventBase fresh = (UnityEventBase)Activator.CreateInstance(t, true);
				foreach (UnityEventBase.PersistentCall call in unityEvent.persistent)
				{
					fresh.AddPersistent((Object)Copy(call.target, map, depth + 1), call.method, Copy(call.argument, map, depth + 1));
				}
				return fresh;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array result = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					result.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
				}
				return result;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
				{
					list.Add(Copy(item, map, depth + 1));
				}
				return list;
			}
			if (t.IsSerializable && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object copy = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in Serialization.Fields(t))
				{
					if (Serialization.IsSerialized(f))
					{
						// Like Unity's serializer, a list the constructor already made is refilled in place.
						object copied = Copy(f.GetValue(value), map, depth + 1);
						IList made = f.GetValue(copy) as IList;
						if (made != null && copied != null && made.GetType() == copied.GetType() && !made.IsFixedSize)
						{
							made.Clear();
							foreach (object item in (IList)copied)
							{
								made.Add(item);
							}
							continue;
						}
						f.SetValue(copy, copied);
					}
				}
				return copy;
			}
			return value;
		}
	}
}
