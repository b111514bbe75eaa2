/*
 * Gives each distinct baked lightmap texture a stable index in registration order and rebuilds
 * Unity's lightmap array whenever a new one appears. Example: registering A, B, A returns 0, 1, 0
 * and sets the array to [A], then to [A, B].
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core
{
public static class LightmapManager
{
  public const string LOG_CATEGORY = "Lightmap Manager";
  private static Dictionary<Texture2D, int> lightmapIndexMap = new Dictionary<Texture2D, int>();
  private static List<Texture2D> lightmaps = new List<Texture2D>();
  private static int nextLightmapId = 0;

  public static int GetLightmapIndex(Texture2D lightmap)
  {
      int index = 0;
      if (!lightmapIndexMap.TryGetValue(lightmap, out index)) {
        lightmapIndexMap.Add(lightmap, nextLightmapId);
        lightmaps.Add(lightmap);
        index = nextLightmapId;
        ++nextLightmapId;

        Logger.Log(LOG_CATEGORY, "Adding new lightmap " + lightmap.name);

        // refresh map		
        LightmapSettings.lightmapsMode = LightmapsMode.Single;
        LightmapSettings.bakedColorSpace = ColorSpace.Linear;
        LightmapData[] lightmapArray = new LightmapData[nextLightmapId];

        for (int i = 0; i < nextLightmapId; ++i) {
          lightmapArray[i] = new LightmapData();
          lightmapArray[i].lightmapFar = lightmaps[i];
        }
        LightmapSettings.lightmaps = lightmapArray;
      }

      return index;
  }

  public static void Reset()
  {
    // Clears only this class's bookkeeping; LightmapSettings.lightmaps keeps its last array until
    // another new lightmap rebuilds it.
    lightmapIndexMap = new Dictionary<Texture2D, int>();
    lightmaps = new List<Texture2D>();
    nextLightmapId = 0;
  }
}
}
