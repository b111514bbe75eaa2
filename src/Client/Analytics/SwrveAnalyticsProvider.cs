/*
 * Sends the game's analytics events and user attributes to Swrve and starts Adjust for install
 * attribution. Init attaches Swrve's message and button listeners and enables push events, then
 * starts Adjust with the key chosen for the current environment. When Adjust reports an
 * attribution, the callback joins its fields into one referrer string and stores it on the Swrve
 * user profile. RecordEvent turns event definition ids into Swrve event names, while TrackEvent
 * and TrackEventMetric pass the caller's names through unchanged.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace Poker.Client.Analytics
{
	public class SwrveAnalyticsProvider : AnalyticsProvider
	{
		//--- Constructors ---
        public SwrveAnalyticsProvider() : base()
        {
        }

        public override void Init()
        {
			SwrveComponent.Instance.SDK.GlobalMessageListener = new SwrveCustomMessageListener();
			SwrveComponent.Instance.SDK.GlobalCustomButtonListener = new SwrveDeepLinker();
			// Only the event named custom_event is placed in Swrve's push notification event set.
			SwrveComponent.Instance.Config.PushNotificationEvents = new HashSet<string>() { "custom_event" };
            SwrveComponent.Instance.Config.PushNotificationEnabled = true;
            // The Adjust app key and Adjust environment come from looking up the current
            // environment in AdjustAppKeys, so each environment needs its own entry there.
            Core.Environment.AdjustSetting adjustSetting = Core.Environment.AdjustAppKeys[Core.Environment.Instance.CurrentEnvironment];
            com.adjust.sdk.AdjustConfig adjustConfig = new com.adjust.sdk.AdjustConfig( adjustSetting.AppKey, adjustSetting.Environment );
            adjustConfig.setLogLevel( com.adjust.sdk.AdjustLogLevel.Info );
            // The callback is set on the config before Adjust.start reads that config, so the
            // started session reports attribution changes to it.
            adjustConfig.setAttributionChangedDelegate(attributionChangedDelegate, "Adjust");
            com.adjust.sdk.Adjust.start( adjustConfig );
        }

        private void attributionChangedDelegate(com.adjust.sdk.AdjustAttribution attribution)
        {
            string tracker_token = attribution.trackerToken;
            string tracker_name = attribution.trackerName;
            string network = attribution.network;
            string campaign = attribution.campaign;
            string adgroup = attribution.adgroup;
            string creative = attribution.creative;

            // Every missing or empty field becomes unknown, so the string always has six
            // dot-separated parts. Example: tracker token abc with nothing else set gives
            // token_abc.name_unknown.network_unknown.cmpn_unknown.adgrp_unknown.crt_unknown,
            // stored under swrve.referrer_id.
            string referrerString = "token_"+(string.IsNullOrEmpty(tracker_token) ? "unknown" : tracker_token) + ".name_"
                +(string.IsNullOrEmpty(tracker_name) ? "unknown" : tracker_name) + ".network_"
                +(string.IsNullOrEmpty(network) ? "unknown" : network) + ".cmpn_"
                +(string.IsNullOrEmpty(campaign) ? "unknown" : campaign) + ".adgrp_"
                +(string.IsNullOrEmpty(adgroup) ? "unknown" : adgroup) + ".crt_"
                +(string.IsNullOrEmpty(creative) ? "unknown" : creative);

            UnityEngine.Debug.Log("attribution data : " + referrerString);

            Dictionary<string, string> referrerData = new Dictionary<string, string>();
            referrerData.Add("swrve.referrer_id", referrerString);
            SwrveComponent.Instance.SDK.UserUpdate(referrerData);
        }

        public override void Dispose()
        {
        }

        public override void RecordEvent(AnalyticsEvent analyticsEvent)
        {
            if (analyticsEvent is Poker.Client.Analytics.AnalyticsEconomyEvent)
            {
                // Swrve doesn't have an equivalent to this
                AnalyticsEconomyEvent economyEvent = analyticsEvent as AnalyticsEconomyEvent;
            }
            else
            {
                // The Swrve name is the definition id with colons turned into dots and lowered,
                // then the postfix appended. For example, id LF:START with postfix _x becomes
                // lf.start_x.
                string swrveEventName = analyticsEvent.Def.Id;
                swrveEventName = swrveEventName.Replace(':', '.');
                swrveEventName = swrveEventName.ToLower();

                // Add any event id postfix here
                swrveEventName += analyticsEvent.IdPostfix;

                SwrveComponent.Instance.SDK.NamedEvent(swrveEventName, analyticsEvent.Attributes);

                Logger.Log("Sending named event '" + swrveEventName + "' to SWRVE");
            }
        }

        public override void RecordUserAttribute(string attribute, string value)
        {
            Dictionary<string, string> profileProperty = new Dictionary<string, string>();

            profileProperty.Add(attribute, value);

            // Each call sends one attribute, wrapped in a single-entry dictionary for UserUpdate.
            SwrveComponent.Instance.SDK.UserUpdate(profileProperty);
        }

        public override void PauseSession()
        {   
        }

        public override void ResumeSession()
        {
        }

        public override void TrackEventMetric(string eventName, float metric)
        {
            // The cast to int drops the fraction toward zero, so 3.9 is sent as 3 and -2.7 as -2.
            SwrveComponent.Instance.SDK.NamedEvent(eventName, new Dictionary<string, string> { { "metric", ((int)metric).ToString() } });
        }

        public override void TrackEvent(string eventName, Dictionary<string, string> eventParams)
        {
            //Send the event to Swrve
            SwrveComponent.Instance.SDK.NamedEvent(eventName, eventParams);
        }
    }
}
