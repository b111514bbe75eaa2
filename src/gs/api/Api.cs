/*
 * The gs services made from the game's descriptor: the install's client id, given by the
 * analytics server on first contact and kept in PlayerPrefs (empty until then), and the analytics
 * reporter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace gs.api
{
	public class Api
	{
		private const string CLIENT_ID_KEY = "gs.clientId";

		public readonly analytics.Analytics Analytics;

		public Api(Dictionary<string, object> descriptor)
		{
			Analytics = new analytics.Analytics(this, descriptor);
		}

		public string ClientId
		{
			get
			{
				return PlayerPrefs.GetString(CLIENT_ID_KEY, string.Empty);
			}
			internal set
			{
				PlayerPrefs.SetString(CLIENT_ID_KEY, value);
			}
		}
	}
}
