/*
 * Stand-in for the Swrve SDK's SwrveSDK: the language comes from the machine's locale; named
 * events, user updates, currency given and purchases are recorded to the log. It also stands in
 * for Swrve's campaign server: the in-app messages are those of swrve-campaigns.json in the run
 * folder, and a named event shows the first whose trigger it is (one message at a time), as an
 * object under the SwrveComponent with its text and its buttons. A button's tap does what the
 * SDK does: a custom button hands its action to the global custom button listener; every button
 * then dismisses the message, telling the global message listener.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Swrve.Messaging;
using UnityEngine;
using UnityEngine.UI;

namespace Swrve
{
	public class SwrveSDK
	{
		public ISwrveMessageListener GlobalMessageListener;
		public ISwrveCustomButtonListener GlobalCustomButtonListener;

		/// <summary>
		/// The message shown, or null.
		/// </summary>
		private GameObject message;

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
			ShowMessageForEvent(name);
		}

		/// <summary>
		/// A message of swrve-campaigns.json, {"messages": [{"name", "trigger" (an event name),
		/// "text", "buttons": [{"name", "type" ("custom", the default, or "dismiss"), "action"}]}]}.
		/// </summary>
		private void ShowMessageForEvent(string eventName)
		{
			string path = Path.Combine(Player.RunFolder, "swrve-campaigns.json");
			if (message != null || !File.Exists(path))
			{
				return;
			}
			JObject campaign = ((JArray)JObject.Parse(File.ReadAllText(path))["messages"]).OfType<JObject>().FirstOrDefault(m => (string)m["trigger"] == eventName);
			if (campaign == null)
			{
				return;
			}
			Debug.Log("[Swrve] showing message " + campaign["name"]);
			SwrveMessageFormat format = new SwrveMessageFormat();
			message = new GameObject("SwrveMessage");
			message.transform.SetParent(SwrveComponent.Instance.transform, false);
			GameObject text = new GameObject("Text", typeof(Text));
			text.transform.SetParent(message.transform, false);
			text.GetComponent<Text>().text = (string)campaign["text"];
			foreach (JObject definition in campaign["buttons"] ?? new JArray())
			{
				string name = (string)definition["name"];
				bool custom = (string)definition["type"] != "dismiss";
				string action = (string)definition["action"] ?? string.Empty;
				GameObject button = new GameObject(name, typeof(Button), typeof(Text));
				button.transform.SetParent(message.transform, false);
				button.GetComponent<Text>().text = name;
				button.GetComponent<Button>().onClick.AddListener(() => PressButton(format, name, custom, action));
			}
			if (GlobalMessageListener != null)
			{
				GlobalMessageListener.OnShow(format);
			}
		}

		private void PressButton(SwrveMessageFormat format, string name, bool custom, string action)
		{
			Debug.Log("[Swrve] message button " + name + (custom ? " action \"" + action + "\"" : " dismiss"));
			if (custom && GlobalCustomButtonListener != null)
			{
				GlobalCustomButtonListener.OnAction(action);
			}
			Object.Destroy(message);
			message = null;
			if (GlobalMessageListener != null)
			{
				GlobalMessageListener.OnDismiss(format);
			}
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
