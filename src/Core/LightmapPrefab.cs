/*
 * Lets a prefab bring its baked lightmap: on Awake the Lightmap texture is registered with
 * LightmapManager, which adds it to the scene's lightmaps the first time it is seen.
 */
using UnityEngine;

namespace Core
{
	public class LightmapPrefab : MonoBehaviour
	{
		public Texture2D Lightmap;

		private void Awake()
		{
			if (Lightmap != null)
			{
				LightmapManager.GetLightmapIndex(Lightmap);
			}
		}
	}
}
