/*
 * Stand-in for the Swrve SDK's SwrveSDK: the language comes from the machine's locale; named
 * events, user updates, currency given and purchases are recorded to the log; the global message
 * and custom button listeners are kept (no campaign messages are ever shown here).
 */
using System.Collections.Generic;
using System.Globalization;
using Swrve.Messaging;
using UnityEngine;

namespace Swrve
{
	public class SwrveSDK
	{
		public ISwrveMessageListener GlobalMessageListener;
		public ISwrveCustomButtonListener GlobalCustomButtonListener;

		/// <summary>
		/// The device locale's name, such as "en-US"; "en" when the machine has no locale set.
		/// </summary>
		public string Language
		{
			get
			{
				string name = CultureInfo.CurrentUICulture.Name;
				return string.IsNullOrEmpty(name) ? "en" : name;
			}
		}

		public void NamedEvent(string name, Dictionary<string, string> payload)
		{
			Debug.Log("[Swrve] event " + name + " " + Describe(payload));
		}

		public void UserUpdate(Dictionary<string, string> attributes)
		{
			Debug.Log("[Swrve] user update " + Describe(attributes));
		}

		public void CurrencyGiven(string givenCurrency, double amount)
		{
			Debug.Log("[Swrve] currency given " + amount + " " + givenCurrency);
		}

		public void Purchase(string item, string currency, int cost, int quantity)
		{
			Debug.Log("[Swrve] purchase " + quantity + " x " + item + " for " + cost + " " + currency);
		}

		private static string Describe(Dictionary<string, string> map)
		{
			if (map == null)
			{
				return "{}";
			}
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, string> pair in map)
			{
				parts.Add(pair.Key + "=" + pair.Value);
			}
			return "{" + string.Join(", ", parts) + "}";
		}
	}
}
