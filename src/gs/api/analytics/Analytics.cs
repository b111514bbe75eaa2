/*
 * Reports game events and purchases (MTX) to the analytics server named in the descriptor
 * ("analytics": {"server": ...}). Each report is a JSON object with the game, app version,
 * platform, client id, event name, time and payload. The first report of an install registers
 * it with the server, which gives the client id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace gs.api.analytics
{
	/// <summary>
	/// Values are read from the descriptor once, in the constructor; TrackEvent and TrackMTX both
	/// go through Send and differ only in the report type and whether a callback is told the
	/// result.
	/// </summary>
	public class Analytics
	{
		private readonly Api api;
		private readonly string server;
		private readonly string gameId;
		private readonly string appVersion;
		private readonly string platform;

		public Analytics(Api api, Dictionary<string, object> descriptor)
		{
			this.api = api;
			gameId = GetString(descriptor, "gameId");
			appVersion = GetString(descriptor, "appVersion");
			platform = GetString(descriptor, "platform");

			object analyticsSettings;

			// Without an "analytics" table holding a "server" entry, server stays null or empty
			// and Send drops every report.
			if (descriptor.TryGetValue("analytics", out analyticsSettings) && analyticsSettings is Dictionary<string, object>)
			{
				server = GetString((Dictionary<string, object>)analyticsSettings, "server");
			}
		}

		public void TrackEvent(string eventName, Dictionary<string, object> payload)
		{
			// No callback is passed, so the caller of TrackEvent is not told whether the server
			// accepted the event.
			Send("event", eventName, payload, null);
		}

		public void TrackMTX(string productId, Dictionary<string, object> purchaseData, Action<bool> callback)
		{
			Send("mtx", productId, purchaseData, callback);
		}

		private void Send(string kind, string name, Dictionary<string, object> payload, Action<bool> callback)
		{
			if (string.IsNullOrEmpty(server))
			{
				Debug.LogWarning("gs analytics: no server in the descriptor; " + kind + " " + name + " not sent");

				if (callback != null)
				{
					callback(false);
				}

				return;
			}

			// The first send of an install asks the server for a client id and keeps it in
			// PlayerPrefs; if Register gives an empty id, the next send registers again.
			if (string.IsNullOrEmpty(api.ClientId))
			{
				api.ClientId = GSAnalytics.AnalyticsServer.Register(server, gameId, appVersion, platform);
			}

			JSONObject report = new JSONObject(JSONObject.Type.OBJECT);
			report.AddField("gameId", gameId);
			report.AddField("appVersion", appVersion);
			report.AddField("platform", platform);
			report.AddField("clientId", api.ClientId);
			report.AddField("type", kind);
			report.AddField("name", name);
			// "o" writes the UTC time in ISO 8601 round-trip form, ending in Z.
			report.AddField("ts", DateTime.UtcNow.ToString("o"));
			report.AddField("payload", ToJSON(payload));

			bool accepted = GSAnalytics.AnalyticsServer.Post(server, report.ToString());

			if (callback != null)
			{
				callback(accepted);
			}
		}

		/// <summary>
		/// Payload values keep their JSON kind where they can: true stays a boolean, the int 5 is
		/// added as the double 5, and any other type, decimal included, is sent as its ToString
		/// text; a null payload gives an empty object.
		/// </summary>
		private static JSONObject ToJSON(Dictionary<string, object> payload)
		{
			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

			if (payload == null)
			{
				return json;
			}

			foreach (KeyValuePair<string, object> entry in payload)
			{
				object value = entry.Value;

				if (value is bool)
				{
					json.AddField(entry.Key, (bool)value);
				}
				else if (value is int || value is long || value is float || value is double)
				{
					json.AddField(entry.Key, Convert.ToDouble(value));
				}
				else
				{
					json.AddField(entry.Key, value == null ? null : value.ToString());
				}
			}

			return json;
		}

		private static string GetString(Dictionary<string, object> table, string key)
		{
			object value;
			// A missing key or a null value gives an empty string.
			return table.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
		}
	}
}
