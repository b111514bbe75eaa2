/*
 * Stands in for the analytics server the game's gs descriptor names (its "analytics.server"). It
 * registers installs, giving each a new client id, and records every report posted to it, in
 * order, writing each to the log.
 */
using System;
using System.Collections.Generic;

namespace GSAnalytics
{
	public static class AnalyticsServer
	{
		/// <summary>
		/// The reports received, as posted (JSON text), oldest first.
		/// </summary>
		public static readonly List<string> Reports = new List<string>();

		public static string Register(string server, string gameId, string appVersion, string platform)
		{
			string clientId = Guid.NewGuid().ToString("N");
			UnityEngine.Debug.Log("[analytics " + server + "] registered " + gameId + " " + appVersion + " " + platform + " as " + clientId);
			return clientId;
		}

		public static bool Post(string server, string report)
		{
			Reports.Add(report);
			UnityEngine.Debug.Log("[analytics " + server + "] " + report);
			return true;
		}
	}
}
