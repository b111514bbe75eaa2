/*
 * Sends definition-based events on to GA.API. Economy events go to GA.API.Business with their
 * currency and the price in cents as a whole number. Every other event becomes one Design call per
 * attribute and one per metric, with ids built by FormatEventId. Init, Dispose, user attributes,
 * sessions and TrackEvent do nothing, while TrackEventMetric passes its name and value straight
 * through.
 */
using System;
using System.Collections.Generic;

using Core;

namespace Poker.Client.Analytics
{
    public class GameAnalyticsProvider : AnalyticsProvider
    {
        public const String LOG_CATEGORY = "GameAnalytics Analytics Provider";

        public GameAnalyticsProvider()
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
            // if this is an economy event, use the more official GA support.  The event type field in the attributes will be ignored.
            // Event Type in dashboard will be Economy and then PaymentSales.
            if (analyticsEvent is AnalyticsEconomyEvent)
            {
                AnalyticsEconomyEvent economyEvent = analyticsEvent as AnalyticsEconomyEvent;
                Core.Logger.Log(LOG_CATEGORY, "Logging GameAnalytics economy event " + economyEvent.ToString());

                // The double-to-int cast truncates, so 99.0 becomes 99 and 199.6 becomes 199. The
                // definition id is the event id here; the postfix is not used.
                GA.API.Business.NewEvent(analyticsEvent.Def.Id, economyEvent.Currency, (int)economyEvent.ItemPriceInCents); // pass XX.XX in amount as int (.99 cents )
            }
            else //just do a normal Design/Events GA Record.
            {
                //GameAnalytics allows for 3 levels of event categorization through the Event ID. For instance, if we want different levels the players can achieve, we 
                // collect it in a fashin like GameState-Region1-Level3 and when we accumulate enougb of them to join the previous, we could create a new event that looks like
                // GameState-Region1-Level3-Success and another one called GameState-Region1-Level3-Failure. On our GameAnalytics UI, we would see how many times players
                // have partcipated in level 3 (first level) of stage 1 (second level of categorization) of the game (the top level of events) and how many of those attempts
                // were successful versus unsuccessful.

                // if no attributes and no metrics, just log a warning
                if (analyticsEvent.Attributes.Count == 0 && analyticsEvent.Metrics.Count == 0)
                {
                    // An event with neither attributes nor metrics still reaches both loops below,
                    // which do nothing, so this warning is its only output.
                    Core.Logger.LogWarning(LOG_CATEGORY, "Unable to log event " + analyticsEvent.Def.Id + ". No attributes or metrics located");
                }

                foreach (KeyValuePair<String, String> attribute in analyticsEvent.Attributes)
                {
                    // Attr key is a 3rd level sub categorization of the event based on attribute (list of values in UI).
                    string eventID = FormatEventId(analyticsEvent) + ":" + attribute.Key + ":" + attribute.Value;
                    // One call per attribute. For example, definition id "gameplay.bet" with
                    // postfix "high" and attribute result=win gives
                    // "gameplay.bet:high:result:win".
                    GA.API.Design.NewEvent(eventID);
                    Core.Logger.Log(LOG_CATEGORY, "Logging GameAnalytics event " + eventID);
                }

                // metrics are sent in a slightly different manner according to GameAnalytics documentation
                foreach (KeyValuePair<String, Double> metric in analyticsEvent.Metrics)
                {
                    // The metric key is not part of the id. Every metric of one event goes under
                    // the same id, for example "gameplay.bet:high", and is told apart only by its
                    // value.
                    string eventid = FormatEventId(analyticsEvent);

                    GA.API.Design.NewEvent(eventid, (float)metric.Value);
                    Core.Logger.Log(LOG_CATEGORY, "Logging GameAnalytics metric " + eventid);
                }
            }
        }

        public override void RecordUserAttribute(String attribute, String value)
        {
            // note GA does not support tagging user's with attributes.
        }

        public override void PauseSession()
        {
            //Not used
        }

        public override void ResumeSession()
        {
            //Not used
        }

        public override void TrackEventMetric(string eventName, float metric)
        {
            // The name is sent as given, without FormatEventId, so no postfix or colon levels are
            // added.
            GA.API.Design.NewEvent(eventName, (float)metric);
        }

        public override void TrackEvent(string eventName, Dictionary<String, String> eventParams)
        {
            //Not used
        }

        #region Utility Methods
        //method to handle the first event_id key.  Can have an optinal id postfix
        private String FormatEventId(AnalyticsEvent analyticsEvent)
        {
            // Colons separate the levels. A null or empty postfix leaves the id unchanged, for
            // example "gameplay.bet" stays "gameplay.bet", while postfix "high" gives
            // "gameplay.bet:high".
            string eventid = analyticsEvent.Def.Id;
            if (!String.IsNullOrEmpty(analyticsEvent.IdPostfix))// if we have a postfix
            {
                eventid = eventid + ":" + analyticsEvent.IdPostfix;
            }

            return eventid;
        }
        #endregion Utility methods
    }
}
