/*
 * Sends analytics events to Adjust, which identifies each event by a token taken from the event
 * definition for the current environment. Events without a token are logged as errors and dropped,
 * and economy events also carry revenue. Session, attribute and metric calls do nothing here.
 */
using com.adjust.sdk;
using System;
using System.Collections.Generic;

namespace Poker.Client.Analytics
{
    public class AdjustAnalyticsProvider : AnalyticsProvider
    {
        public const String LOG_CATEGORY = "Adjust Analytics Provider";

        public AdjustAnalyticsProvider()
        {
        }

        public override void Init()
        {
        }

        public override void Dispose()
        {
        }

        public override void RecordEvent(AnalyticsEvent analyticsEvent)
        {
            // Only QA, Staging and Prod get token maps, so in Local or Dev this lookup returns an
            // empty string. A provider missing from an existing map returns null. Both cases stop
            // at the check below.
            string token = analyticsEvent.Def.GetProviderToken(Core.Environment.Instance.CurrentEnvironment,
                Providers.Adjust);

            if (string.IsNullOrEmpty(token))
            {
                Core.Logger.LogError(LOG_CATEGORY, "No token located for Adjust event " + analyticsEvent.Def.Id);
                return;
            }

            AdjustEvent adjustEvent = new AdjustEvent(token);

			if (analyticsEvent is AnalyticsEconomyEvent)
			{
				AnalyticsEconomyEvent econEvent = analyticsEvent as AnalyticsEconomyEvent;
				// Revenue uses ItemPrice in the event's currency, not ItemPriceInCents.
				adjustEvent.setRevenue(econEvent.ItemPrice, econEvent.Currency);

				Core.Logger.Log(LOG_CATEGORY, "Logging Adjust economy event " + econEvent.ToString() + " with token " + token);
			}
			else
			{
				Core.Logger.Log(LOG_CATEGORY, "Logging Adjust event " + analyticsEvent.ToString() + " with token " + token);
			}

            Adjust.trackEvent(adjustEvent);
        }

        public override void RecordUserAttribute(String attribute, String value)
        {
        }

        public override void PauseSession()
        {
        }

        public override void ResumeSession()
        {
        }

        public override void TrackEventMetric(string eventName, float metric)
        {
        }

        public override void TrackEvent(string eventName, Dictionary<string, string> eventParams)
        {
        }
    }
}
