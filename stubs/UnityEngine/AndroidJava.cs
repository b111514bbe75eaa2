/*
 * Stand-in for the Unity engine: AndroidJavaObject and AndroidJavaClass with no Java behind
 * them. Static fields and calls answer plainly: Build.VERSION.SDK_INT is 24, an object-typed
 * answer is another such stand-in object (so chains of calls go through), anything else is
 * the type's default; void calls do nothing, but for the game's push plugin's register, which
 * answers with a registration id.
 */
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		internal string ClassName
		{
			get { return className; }
		}

		static T Answer<T>(string owner, string member)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(owner + "." + member);
			}
			if (typeof(T) == typeof(AndroidJavaClass))
			{
				return (T)(object)new AndroidJavaClass(owner + "." + member);
			}
			if (owner == "android.os.Build$VERSION" && member == "SDK_INT" && typeof(T) == typeof(int))
			{
				return (T)(object)24;
			}
			if (typeof(T) == typeof(string))
			{
				return (T)(object)string.Empty;
			}
			return default(T);
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Answer<T>(className, methodName);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			// The game's push plugin registers the device at once and answers the object it names
			// with a registration id, as the plugin's UnitySendMessage would.
			if (className == "com.dalvero.android.gcm.DALVEROGcmPlugin" && methodName == "register")
			{
				GameObject.Find((string)args[1]).SendMessage("OnRegistrationSuccess", "gcm-" + SystemInfo.deviceUniqueIdentifier);
			}
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Answer<T>(className, methodName);
		}

		public T Get<T>(string fieldName)
		{
			return Answer<T>(className, fieldName);
		}

		public void Set<T>(string fieldName, T val)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>(className, fieldName);
		}

		public void SetStatic<T>(string fieldName, T val)
		{
		}

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
