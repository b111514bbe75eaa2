/*
 * Stand-in for Amazon Mobile Analytics' manager: one instance per app id; recorded events and
 * session pauses and resumes go to the log.
 */
using System.Collections.Generic;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalyticsManager.Event;
using UnityEngine;

namespace Amazon.MobileAnalyticsManager
{
	public class AmazonMobileAnalyticsManager
	{
		private static readonly Dictionary<string, AmazonMobileAnalyticsManager> instances = new Dictionary<string, AmazonMobileAnalyticsManager>();

		public static AmazonMobileAnalyticsManager GetOrCreateInstance(CognitoAWSCredentials credentials, RegionEndpoint region, string appId)
		{
			string key = appId ?? string.Empty;
			AmazonMobileAnalyticsManager manager;
			if (!instances.TryGetValue(key, out manager))
			{
				manager = new AmazonMobileAnalyticsManager();
				instances.Add(key, manager);
				Debug.Log("[AWS Mobile Analytics] session started for app '" + appId + "' in " + region + " (pool " + credentials.IdentityPoolId + ")");
			}
			return manager;
		}

		/// <summary>
		/// Only logs the event in this stub, unlike the AWS SDK, which queues it for delivery to
		/// Mobile Analytics.
		/// </summary>
		public void RecordEvent(AmazonMobileAnalyticsEvent analyticsEvent)
		{
			Debug.Log("[AWS Mobile Analytics] event " + analyticsEvent);
		}

		public void PauseSession()
		{
			Debug.Log("[AWS Mobile Analytics] session paused");
		}

		public void ResumeSession()
		{
			Debug.Log("[AWS Mobile Analytics] session resumed");
		}
	}
}
