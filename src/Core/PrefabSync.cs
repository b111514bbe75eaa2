/*
 * A component that only exposes one public Transform field, SyncPrefab, for other code to read.
 */
using UnityEngine;

namespace Core
{
    public class PrefabSync : MonoBehaviour 
	{
		public Transform SyncPrefab;
	}
}
