/*
 * Stand-in for the Unity engine: UnityEngine.GameObject.
 * Holds its components (the Transform first), its active flag, layer and tag. SetActive and
 * AddComponent run the lifecycle through Player. An object made from a placeholder prefab
 * (see Resources) adds the component a GetComponent<T>() asks for when it has none.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		bool activeFlag = true;
		internal bool assetRoot;
		internal bool isPlaceholder;
		/// <summary>Component types its prefab data says it lacks: a placeholder doesn't make these.</summary>
		internal List<Type> absent;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, null)
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = false;
			if (components != null)
			{
				foreach (Type t in components)
				{
					rect |= typeof(RectTransform).IsAssignableFrom(t) || Player.NeedsRectTransform(t);
				}
			}
			SetTransform(rect ? new RectTransform() : new Transform());
			Player.AddRoot(this);
			if (components != null)
			{
				foreach (Type t in components)
				{
					if (!typeof(Transform).IsAssignableFrom(t))
					{
						AddComponent(t);
					}
				}
			}
		}

		internal GameObject(string name, bool rect, bool asset)
		{
			this.name = name;
			assetRoot = asset;
			SetTransform(rect ? new RectTransform() : new Transform());
			if (!asset)
			{
				Player.AddRoot(this);
			}
		}

		internal void SetTransform(Transform t)
		{
			t.owner = this;
			if (components.Count > 0 && components[0] is Transform)
			{
				components[0] = t;
			}
			else
			{
				components.Insert(0, t);
			}
			transformComponent = t;
		}

		internal bool isAsset
		{
			get
			{
				Transform t = transformComponent;
				while (t.parent != null)
				{
					t = t.parent;
				}
				return t.gameObject.assetRoot;
			}
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is accepted in this stub; Unity rejects a layer outside 0 to 31 with an error.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// In this stub any string can be set and compared; Unity throws when an undefined tag is
		/// assigned and reports an error when CompareTag is given one.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public bool activeSelf
		{
			get { return activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!activeFlag || destroyed || isAsset)
				{
					return false;
				}
				Transform parent = transformComponent.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		[Obsolete]
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (activeFlag == value || destroyed)
			{
				return;
			}
			activeFlag = value;
			Player.RefreshActive(this);
			UI.LayoutGroup.ChildChanged(transform.parent);
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Player.AddComponent(this, componentType, true);
		}

		Component Find(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(Type type)
		{
			Component found = Find(type);
			if (found == null && isPlaceholder && Player.CanAdd(Placeholders.Concrete(type)) && (absent == null || !absent.Exists(a => a.IsAssignableFrom(type))))
			{
				found = AddComponent(Placeholders.Concrete(type));
			}
			return found;
		}

		public T GetComponent<T>()
		{
			object found = GetComponent(typeof(T));
			return found == null ? default(T) : (T)found;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
			{
				if (c.GetType().Name == type && !c.destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					found.Add(c);
				}
			}
			return found.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			Collect(found, false, true);
			return found.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			Collect(results, false, true);
		}

		internal void Collect<T>(List<T> found, bool children, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !isAsset)
			{
				return;
			}
			foreach (Component c in components.ToArray())
			{
				if (c is T && !c.destroyed)
				{
					found.Add((T)(object)c);
				}
			}
			if (children)
			{
				foreach (Transform child in transformComponent.children.ToArray())
				{
					child.gameObject.Collect(found, true, includeInactive);
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(found, true, includeInactive);
			if (found.Count == 0 && isPlaceholder && Player.CanAdd(Placeholders.Concrete(typeof(T))))
			{
				return GetComponent<T>();
			}
			return found.Count > 0 ? found[0] : default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			Collect(found, true, false);
			foreach (Component c in found)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return isPlaceholder ? GetComponent(type) : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(found, true, includeInactive);
			return found.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			Collect(results, true, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			// In this stub the walk up the parents takes components from inactive objects too;
			// Unity's GetComponentInParent without includeInactive returns components only from
			// active GameObjects.
			for (Transform t = transformComponent; t != null; t = t.parent)
			{
				T found = t.gameObject.GetComponentNoAdd<T>();
				if (found != null)
				{
					return found;
				}
			}
			return isPlaceholder ? GetComponent<T>() : default(T);
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			for (Transform t = transformComponent; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					t.gameObject.Collect(found, false, true);
				}
			}
			return found.ToArray();
		}

		internal T GetComponentNoAdd<T>()
		{
			object found = Find(typeof(T));
			return found == null ? default(T) : (T)found;
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour)
				{
					object result;
					received |= Messages.Deliver(c, methodName, value, out result);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		/// <summary>
		/// In this stub options is ignored, so a message with no receiver is never logged; Unity
		/// logs an error for it under RequireReceiver.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>())
			{
				object result;
				Messages.Deliver(b, methodName, parameter, out result);
			}
		}

		public static GameObject Find(string name)
		{
			return Player.FindInScene(name);
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
