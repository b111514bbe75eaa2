/*
 * Stand-in for the Unity engine: UnityEngine.ScriptableObject, a data asset. CreateInstance
 * makes one with its serialized fields blank and calls Awake and OnEnable on it, as Unity does.
 */
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serialization.InitFields(so);
			Messages.Send(so, "Awake", null);
			Messages.Send(so, "OnEnable", null);
			return so;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			Type type = Resources.FindType(className);
			return type == null ? null : CreateInstance(type);
		}
	}
}
