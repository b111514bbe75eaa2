/*
 * Stand-in for NGUI's NGUITools: FindCameraForLayer finds the scene camera that draws a layer.
 */
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// The first active camera whose culling mask holds the layer, or null when none does.
	/// </summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (Camera camera in Object.FindObjectsOfType<Camera>())
		{
			if ((camera.cullingMask & mask) != 0)
			{
				return camera;
			}
		}
		return null;
	}
}
