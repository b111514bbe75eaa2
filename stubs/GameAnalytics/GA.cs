/*
 * Stand-in for the GameAnalytics SDK's GA: design and business events sent through GA.API are
 * recorded to the log.
 */
using UnityEngine;

public static class GA
{
	public static readonly GA_API API = new GA_API();

	public class GA_API
	{
		public readonly GA_Design Design = new GA_Design();
		public readonly GA_Business Business = new GA_Business();
	}

	public class GA_Design
	{
		public void NewEvent(string eventName)
		{
			Debug.Log("[GameAnalytics] design " + eventName);
		}

		public void NewEvent(string eventName, float eventValue)
		{
			Debug.Log("[GameAnalytics] design " + eventName + " = " + eventValue);
		}
	}

	public class GA_Business
	{
		public void NewEvent(string eventName, string currency, int amount)
		{
			Debug.Log("[GameAnalytics] business " + eventName + " " + amount + " " + currency);
		}
	}
}
