/*
 * Gives every AnalyticsProvider member an empty body, so an instance accepts all calls and records
 * nothing. AnalyticsManager.Init never constructs this class, so it never appears in the provider
 * map.
 */
using System;
using System.Collections.Generic;

using Core;

namespace Poker.Client.Analytics
{
    //DEPRECATED Not used.  Migrated analytics to data-driven updates and LANVANIA analytics taxonomy.
    public class GSAnalyticsProvider : AnalyticsProvider
    {
        public GSAnalyticsProvider()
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
        }

        public override void RecordUserAttribute(String attribute, String value)
        {
        }

        public override void TrackEventMetric(string eventName, float metric)
        {
        }

        public override void TrackEvent(string eventName, Dictionary<String, String> eventParams)
        {
        }

        public override void PauseSession()
        {
        }

        public override void ResumeSession()
        {
        }

    }
}
