/*
 * Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
 * Keeps a name and a destroyed flag; compares equal to null once destroyed, as Unity does.
 * Instantiate clones a GameObject hierarchy (or a component's GameObject) through Cloner;
 * Destroy marks for the end of the frame (Player runs it); DontDestroyOnLoad only marks.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;

		string objectName = string.Empty;
		[NonSerialized]
		int instanceId = nextInstanceId++;
		[NonSerialized]
		internal bool destroyed;
		[NonSerialized]
		internal bool dontDestroyOnLoad;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value ?? string.Empty; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other) || (other == null && destroyed);
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
			{
				return IsNull(a) && IsNull(b);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			Player.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			Player.DestroyNow(obj);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// The flag is ignored and no asset check is made, unlike Unity, which refuses to
			// destroy an asset unless allowDestroyingAssets is true.
			DestroyImmediate(obj);
		}

		/// <summary>
		/// Only sets a flag here, where Unity also moves the object into a scene that survives
		/// scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if (!IsNull(target))
			{
				target.dontDestroyOnLoad = true;
			}
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Instantiate(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Instantiate(original, parent, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, true, position, rotation);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Player.SceneObjectsOfType(type))
			{
				return o;
			}
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in Player.SceneObjectsOfType(typeof(T)))
			{
				found.Add((T)o);
			}
			return found.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(Player.SceneObjectsOfType(type)).ToArray();
		}
	}
}
