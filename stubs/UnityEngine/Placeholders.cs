/*
 * Stand-in for the Unity engine: the placeholder objects that stand for the prefabs that are
 * not written. An object of a placeholder (a prefab from Resources or an asset bundle that has
 * no file, its clones and the children made on it) makes a missing child when Transform.Find
 * asks for one and adds a component when GetComponent<T>() finds none; a component added to
 * it gets each serialized reference field (a GameObject or Component type, left null) filled
 * with a placeholder child named after the field (of the stand-in's own components, only a
 * scroll rect's content and viewport and an input field's text are such fields). A field of
 * one of the game's own component types takes that component from the object or its parents
 * when one is there (a widget's reference to the screen that holds it). Arrays and lists stay
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		const int MaxDepth = 6;
		const int Budget = 2000;
		static readonly Queue<KeyValuePair<Component, int>> queue = new Queue<KeyValuePair<Component, int>>();
		static readonly List<MonoBehaviour> deferred = new List<MonoBehaviour>();
		static bool running;
		static int currentDepth;
		static int budget;

		/// <summary>
		/// The component a placeholder adds for a type: the type itself, or for the engine's
		/// abstract UI and physics bases a plain kind of them (an Image for a Graphic, a unit
		/// BoxCollider for a Collider ...).
		/// </summary>
		public static Type Concrete(Type type)
		{
			if (type == typeof(UI.Graphic) || type == typeof(UI.MaskableGraphic))
			{
				return typeof(UI.Image);
			}
			if (type == typeof(UI.LayoutGroup) || type == typeof(UI.HorizontalOrVerticalLayoutGroup))
			{
				return typeof(UI.VerticalLayoutGroup);
			}
			if (type == typeof(Collider))
			{
				return typeof(BoxCollider);
			}
			if (type == typeof(EventSystems.BaseRaycaster))
			{
				return typeof(UI.GraphicRaycaster);
			}
			if (type == typeof(UI.BaseMeshEffect))
			{
				return typeof(UI.Shadow);
			}
			return type;
		}

		public static GameObject MakePrefab(string name)
		{
			GameObject go = new GameObject(name, true, true);
			go.isPlaceholder = true;
			return go;
		}

		public static Transform MakeChild(Transform parent, string name)
		{
			GameObject go = new GameObject(name, true, true);
			go.assetRoot = false;
			go.isPlaceholder = true;
			go.transform.AttachInitial(parent, -1);
			return go.transform;
		}

		/// <summary>
		/// Fills a new component's reference fields, and those of the components this adds in
		/// turn, breadth first (at most MaxDepth levels and Budget objects from one component).
		/// The scripts added on the way get Awake and OnEnable once all are filled, the deepest
		/// first, the component that started it last (by its caller).
		/// </summary>
		public static void FillReferences(Component component)
		{
			queue.Enqueue(new KeyValuePair<Component, int>(component, running ? currentDepth + 1 : 0));
			if (running)
			{
				return;
			}
			running = true;
			budget = Budget;
			try
			{
				while (queue.Count > 0)
				{
					KeyValuePair<Component, int> next = queue.Dequeue();
					currentDepth = next.Value;
					if (next.Value < MaxDepth && budget > 0 && next.Key != null && next.Key.transform != null)
					{
						FillOne(next.Key);
					}
				}
			}
			finally
			{
				queue.Clear();
				running = false;
			}
			MonoBehaviour[] added = deferred.ToArray();
			deferred.Clear();
			for (int i = added.Length - 1; i >= 0; i--)
			{
				if (added[i] != null)
				{
					Player.RefreshBehaviour(added[i]);
				}
			}
		}

		/// <summary>
		/// True while references are being filled: the scripts added meanwhile wait for Defer.
		/// </summary>
		public static bool Filling
		{
			get { return running; }
		}

		public static void Defer(MonoBehaviour behaviour)
		{
			deferred.Add(behaviour);
		}

		static Component FindInAncestors(Transform from, Type type)
		{
			for (Transform t = from; t != null; t = t.parent)
			{
				foreach (Component c in t.gameObject.components)
				{
					if (type.IsInstanceOfType(c) && !c.destroyed)
					{
						return c;
					}
				}
			}
			return null;
		}

		static void FillOne(Component component)
		{
			foreach (FieldInfo f in Serialization.Fields(component.GetType()))
			{
				bool engineField = f.DeclaringType.Assembly == typeof(Object).Assembly;
				if (!Serialization.IsSerialized(f) || (engineField && f.GetCustomAttribute(typeof(SerializeField)) == null))
				{
					continue;
				}
				Type ft = f.FieldType;
				bool isGameObject = ft == typeof(GameObject);
				if (!isGameObject && !typeof(Component).IsAssignableFrom(ft))
				{
					continue;
				}
				if (f.GetValue(component) as Object != null)
				{
					continue;
				}
				object value = null;
				if (!isGameObject && ft.Assembly != typeof(Object).Assembly)
				{
					value = FindInAncestors(component.transform, ft);
				}
				if (value == null)
				{
					if (!isGameObject && !typeof(Transform).IsAssignableFrom(ft) && !Player.CanAdd(Concrete(ft)))
					{
						continue;
					}
					if (budget-- <= 0)
					{
						return;
					}
					Transform child = component.transform.Find(f.Name);
					if (child == null)
					{
						continue;
					}
					if (isGameObject)
					{
						value = child.gameObject;
					}
					else if (typeof(Transform).IsAssignableFrom(ft))
					{
						value = ft == typeof(RectTransform) ? Player.EnsureRectTransform(child.gameObject) : child;
					}
					else
					{
						value = child.gameObject.GetComponent(ft);
					}
				}
				if (value != null && ft.IsInstanceOfType(value))
				{
					f.SetValue(component, value);
				}
			}
		}
	}
}
