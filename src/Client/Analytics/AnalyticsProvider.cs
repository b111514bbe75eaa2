/*
 * Defines what every analytics backend implements so that AnalyticsManager can drive them all the
 * same way. Init and Dispose bracket the provider's life, RecordEvent takes definition-based
 * events, and the other methods take user attributes, session pause/resume, and named events or
 * metrics. An implementation may leave any of them empty.
 */
using System;
using System.Collections.Generic;

namespace Poker.Client.Analytics
{
    public abstract class AnalyticsProvider
    {
        public abstract void Init();
        public abstract void Dispose();

        /// <summary>
        /// This method will take the contents of a metric event and log that event to the target server that we use
        /// for metric event coalescing.
        /// </summary>
        /// <param name="analyticsEvent"></param>
        public abstract void RecordEvent(AnalyticsEvent analyticsEvent);
        public abstract void RecordUserAttribute(String attribute, String value);
        public abstract void PauseSession();
        public abstract void ResumeSession();
        public abstract void TrackEventMetric(string eventName, float metric);
        public abstract void TrackEvent(string eventName, Dictionary<String, String> eventParams);
    }
}
