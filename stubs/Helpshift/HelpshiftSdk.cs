/*
 * Stand-in for the Helpshift SDK: install, the user identifier, breadcrumbs and the FAQ and
 * conversation screens are recorded to the log; there are never any unread notifications.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		private static HelpshiftSdk instance;

		public static HelpshiftSdk getInstance()
		{
			if (instance == null)
			{
				instance = new HelpshiftSdk();
			}
			return instance;
		}

		public void install()
		{
			Debug.Log("[Helpshift] install");
		}

		/// <summary>
		/// No conversation exists here, so the count is 0.
		/// </summary>
		public int getNotificationCount(bool isAsync)
		{
			return 0;
		}

		public void leaveBreadCrumb(string breadCrumb)
		{
			Debug.Log("[Helpshift] breadcrumb: " + breadCrumb);
		}

		public void setUserIdentifier(string identifier)
		{
			Debug.Log("[Helpshift] user identifier: " + identifier);
		}

		public void showFAQs(Dictionary<string, object> configMap)
		{
			Debug.Log("[Helpshift] showFAQs " + Describe(configMap));
		}

		public void showSingleFAQ(string questionPublishId, Dictionary<string, object> configMap)
		{
			Debug.Log("[Helpshift] showSingleFAQ " + questionPublishId + " " + Describe(configMap));
		}

		private static string Describe(Dictionary<string, object> map)
		{
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, object> pair in map)
			{
				object value = pair.Value is Dictionary<string, object> ? Describe((Dictionary<string, object>)pair.Value) : pair.Value;
				if (value is string[])
				{
					value = "[" + string.Join(",", (string[])value) + "]";
				}
				parts.Add(pair.Key + "=" + value);
			}
			return "{" + string.Join(", ", parts) + "}";
		}
	}
}
