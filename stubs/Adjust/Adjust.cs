/*
 * Stand-in for the Adjust SDK's Adjust: start and the tracked events are recorded to the log. No
 * install attribution exists on this machine, so the attribution callback is never called.
 */
using UnityEngine;

namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
			Debug.Log("[Adjust] start " + adjustConfig);
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			Debug.Log("[Adjust] event " + adjustEvent);
		}
	}
}
