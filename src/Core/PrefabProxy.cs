/*
 * Stands in a prefab for another one: UpdatePrefab instantiates Prefab under this object (once;
 * later calls keep the instance) and PrefabInstance gives that instance's transform.
 */
using UnityEngine;

namespace Core
{
	public class PrefabProxy : MonoBehaviour
	{
		public GameObject Prefab;

		private Transform prefabInstance;

		public Transform PrefabInstance
		{
			get { return prefabInstance; }
		}

		public void UpdatePrefab()
		{
			if (prefabInstance != null || Prefab == null)
			{
				return;
			}

			GameObject instance = (GameObject)Object.Instantiate(Prefab);
			instance.name = Prefab.name;
			prefabInstance = instance.transform;
			prefabInstance.SetParent(transform, false);
		}
	}
}
