/*
 * Stand-in for the Kochava SDK: fired events are recorded to the log.
 */
using UnityEngine;

public static class Kochava
{
	public static void FireEvent(string eventName, string eventData)
	{
		Debug.Log("[Kochava] event " + eventName + " " + eventData);
	}
}
