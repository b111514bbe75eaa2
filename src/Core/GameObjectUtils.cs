/*
 * Hierarchy helpers: finding a component on a child by its path, gathering components from a
 * whole hierarchy (inactive objects included, optionally skipping some sub-trees), resetting and
 * copying transforms, stretching a RectTransform over a new parent, destroying all children and
 * measuring the bounds of an object's renderers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public static class GameObjectUtils
	{
		/// <summary>
		/// The component on the child at path ('/'-separated names), or null when there is no such
		/// child or it has no such component.
		/// </summary>
		public static T FindChildComponent<T>(this Transform parent, string path) where T : Component
		{
			Transform child = parent.Find(path);

			if (child == null)
			{
				Logger.LogWarning("GameObjectUtils.FindChildComponent - no child " + path + " under " + parent.name);
				return null;
			}

			return child.GetComponent<T>();
		}

		public static T[] GetAllComponentsInChildren<T>(this Transform transform) where T : Component
		{
			return transform.GetComponentsInChildren<T>(true);
		}

		public static T[] GetAllComponentsInChildren<T>(this GameObject gameObject) where T : Component
		{
			return gameObject.GetComponentsInChildren<T>(true);
		}

		public static List<T> GetComponents<T>(GameObject gameObject) where T : Component
		{
			return GetComponents<T>(gameObject, null);
		}

		/// <summary>
		/// The components on the object and all its descendants, parents before children; the
		/// sub-trees of the ignored objects are left out.
		/// </summary>
		public static List<T> GetComponents<T>(GameObject gameObject, List<GameObject> ignoreGameObjects) where T : Component
		{
			List<T> components = new List<T>();
			CollectComponents(gameObject.transform, ignoreGameObjects, components);
			return components;
		}

		private static void CollectComponents<T>(Transform transform, List<GameObject> ignoreGameObjects, List<T> components) where T : Component
		{
			if (ignoreGameObjects != null && ignoreGameObjects.Contains(transform.gameObject))
			{
				return;
			}

			components.AddRange(transform.GetComponents<T>());

			for (int i = 0; i < transform.childCount; i++)
			{
				CollectComponents(transform.GetChild(i), ignoreGameObjects, components);
			}
		}

		public static void ResetTransform(GameObject gameObject)
		{
			Transform transform = gameObject.transform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Puts the object where the source is: same world position and rotation, same local
		/// scale.
		/// </summary>
		public static void CopyTransform(GameObject gameObject, Transform source)
		{
			Transform transform = gameObject.transform;
			transform.position = source.position;
			transform.rotation = source.rotation;
			transform.localScale = source.localScale;
		}

		/// <summary>
		/// Makes child a child of parent, stretched over the whole of it.
		/// </summary>
		public static void ParentStretchRectTransform(RectTransform parent, RectTransform child)
		{
			child.SetParent(parent, false);
			child.anchorMin = Vector2.zero;
			child.anchorMax = Vector2.one;
			child.pivot = new Vector2(0.5f, 0.5f);
			child.offsetMin = Vector2.zero;
			child.offsetMax = Vector2.zero;
		}

		public static void DestroyAllChildren(GameObject gameObject)
		{
			Transform transform = gameObject.transform;

			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				Object.Destroy(transform.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// The bounds enclosing every renderer in the hierarchy; with none, an empty box at the
		/// object's position.
		/// </summary>
		public static Bounds GetObjectBounds(GameObject gameObject)
		{
			Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();

			if (renderers.Length == 0)
			{
				return new Bounds(gameObject.transform.position, Vector3.zero);
			}

			Bounds bounds = renderers[0].bounds;

			for (int i = 1; i < renderers.Length; i++)
			{
				bounds.Encapsulate(renderers[i].bounds);
			}

			return bounds;
		}
	}
}
