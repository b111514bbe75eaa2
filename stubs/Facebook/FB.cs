/*
 * Stand-in for the Facebook SDK's FB: Init logs and calls its completion callback once, at once;
 * nothing else of Facebook is used.
 */
using UnityEngine;

public static class FB
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
	{
		Debug.Log("[Facebook] Init");
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}
}
