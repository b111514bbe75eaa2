/*
 * Lets a prefab bring its baked lightmap: on Awake the Lightmap texture is registered with
 * LightmapManager, and every renderer under the prefab is pointed at the index it gets.
 */
using UnityEngine;

namespace Core
{
	public class LightmapPrefab : MonoBehaviour
	{
		public Texture2D Lightmap;

		private void Awake()
		{
			if (Lightmap == null)
			{
				return;
			}

			int lightmapIndex = LightmapManager.GetLightmapIndex(Lightmap);
			foreach (Renderer meshRenderer in GetComponentsInChildren<Renderer>())
			{
				meshRenderer.lightmapIndex = lightmapIndex;
			}
		}
	}
}
