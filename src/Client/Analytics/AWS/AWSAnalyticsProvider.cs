/*
 * Forwards the game's analytics events to Amazon Mobile Analytics, using Cognito credentials in
 * the US East 1 region and the app ID set on the Analytics component. Init must run first; until
 * it has, RecordEvent, PauseSession and ResumeSession only log an error and return. Economy events
 * become monetization events built from their price fields, and every other event becomes a custom
 * event carrying its attributes and metrics. The remaining overrides do nothing for this provider.
 */
using System;
using System.Collections.Generic;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalyticsManager.Event;
using UnityEngine;

namespace Poker.Client.Analytics.AWS
{
    public class AWSAnalyticsProvider : AnalyticsProvider
    {
        public const String LOG_CATEGORY = "AWS Analytics Registration";

        private Amazon.MobileAnalyticsManager.AmazonMobileAnalyticsManager analyticsManager;
        private Amazon.CognitoIdentity.CognitoAWSCredentials cognitoProvider;

        public AWSAnalyticsProvider()
        {

        }

        public override void Init()
        {
            // Read from the Analytics MonoBehaviour, so its Start must have set Analytics.Instance
            // before Init runs, or this line throws a NullReferenceException.
            string appID = Analytics.Instance.AppID;

            cognitoProvider =
                   new CognitoAWSCredentials(
                       "YOUR_COGNITO_IDENTITY_POOL_ID", // Identity Pool ID
                       Amazon.RegionEndpoint.USEast1  // Region
                   );

            analyticsManager = Amazon.MobileAnalyticsManager.AmazonMobileAnalyticsManager.GetOrCreateInstance(
                 cognitoProvider,
                 Amazon.RegionEndpoint.USEast1,
                 appID);
        }

        public override void Dispose()
        {

        }

        public override void RecordEvent(Client.Analytics.AnalyticsEvent analyticsEvent)
        {
            if (analyticsManager == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Please initialize analytics manager first");
                return;
            }

            // Economy events skip the generic branch, so any attributes or metrics added to them
            // are not sent to AWS.
            if (analyticsEvent is AnalyticsEconomyEvent)
            {
                AnalyticsEconomyEvent econEvent = analyticsEvent as AnalyticsEconomyEvent;

                // Fields are copied one by one: FormattedPrice feeds ItemPriceFormatted and
                // ItemQuantity feeds Quantity, while ItemPriceInCents and Receipt are not used.
                AmazonMobileAnalyticsMonetizationEvent moneyEvent = new AmazonMobileAnalyticsMonetizationEvent();
                moneyEvent.Currency = econEvent.Currency;
                moneyEvent.ItemPrice = econEvent.ItemPrice;
                moneyEvent.ItemPriceFormatted = econEvent.FormattedPrice;
                moneyEvent.ProductId = econEvent.ProductId;
                moneyEvent.Quantity = econEvent.ItemQuantity;
                moneyEvent.Store = econEvent.Store;
                moneyEvent.TransactionId = econEvent.TransactionId;

                analyticsManager.RecordEvent(moneyEvent);

                Core.Logger.Log(LOG_CATEGORY, "Recording economy event " + analyticsEvent.Def.Id + " via AWS mobile analytics");
            }
            else
            {
                // The AWS event type is the category name, not the event Id, so all events of one
                // category share a type and differ only by attributes; the Id appears only in the
                // log line.
                AmazonMobileAnalyticsEvent awsEvent = new AmazonMobileAnalyticsEvent(analyticsEvent.Def.Category.ToString());

                foreach (KeyValuePair<String, String> pair in analyticsEvent.Attributes)
                {
                    awsEvent.AddAttribute(pair.Key, pair.Value);
                }

                // Metrics stay numeric here, unlike in AnalyticsEvent.Aggregate, which turns them
                // into strings.
                foreach (KeyValuePair<String, double> pair in analyticsEvent.Metrics)
                {
                    awsEvent.AddMetric(pair.Key, pair.Value);
                }

                analyticsManager.RecordEvent(awsEvent);

                Core.Logger.Log(LOG_CATEGORY, "Recording event " + analyticsEvent.Def.Id + " via AWS mobile analytics");
            }
        }

        public override void RecordUserAttribute(String attribute, String value)
        {
        }

        public override void PauseSession()
        {
            if (analyticsManager == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Please initialize analytics manager first");
                return;
            }

            analyticsManager.PauseSession();

            Core.Logger.Log(LOG_CATEGORY, "Pausing AWS analytics provider");
        }

        public override void TrackEventMetric(string eventName, float metric)
        {
        }
        public override void TrackEvent(string eventName, Dictionary<string, string> eventParams)
        {
        }

        public override void ResumeSession()
        {
            if (analyticsManager == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Please initialize analytics manager first");
                return;
            }

            analyticsManager.ResumeSession();

            Core.Logger.Log(LOG_CATEGORY, "Resuming AWS analytics provider");
        }
    }
}
