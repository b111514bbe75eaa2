/*
 * Stand-in for the Unity engine: the placeholder objects that stand for the prefabs that are
 * not written. An object of a placeholder (a prefab from Resources or an asset bundle that has
 * no file, its clones and the children made on it) makes a missing child when Transform.Find
 * asks for one and adds a component when GetComponent<T>() finds none; a component added to
 * it gets each serialized reference field (a GameObject or Component type, left null) filled
 * with a placeholder child named after the field (of the stand-in's own components, only a
 * scroll rect's content and viewport and an input field's text are such fields). Arrays and
 * lists stay empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Placeholders
	{
		const int MaxDepth = 8;
		static readonly List<Type> filling = new List<Type>();

		/// <summary>
		/// The component a placeholder adds for a type: the type itself, or for the engine's
		/// abstract UI and physics bases a plain kind of them (an Image for a Graphic ...).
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

		public static void FillReferences(Component component)
		{
			Type type = component.GetType();
			if (filling.Count >= MaxDepth || filling.Contains(type) || component.transform == null)
			{
				return;
			}
			filling.Add(type);
			try
			{
				foreach (FieldInfo f in Serialization.Fields(type))
				{
					if (!Serialization.IsSerialized(f) || (f.DeclaringType.Assembly == typeof(Object).Assembly && f.GetCustomAttribute(typeof(SerializeField)) == null))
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
					if (!isGameObject && !typeof(Transform).IsAssignableFrom(ft) && (!Player.CanAdd(Concrete(ft)) || filling.Contains(ft)))
					{
						continue;
					}
					Transform child = component.transform.Find(f.Name);
					if (child == null)
					{
						continue;
					}
					object value;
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
					if (value != null && ft.IsInstanceOfType(value))
					{
						f.SetValue(component, value);
					}
				}
			}
			finally
			{
				filling.Remove(type);
			}
		}
	}
}
