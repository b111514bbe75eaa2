/*
 * Loads the analytics definitions from the data_analytics text asset into three definition maps
 * and builds one provider object for each active provider. It then sends events, metrics, user
 * attributes and session pause/resume to those providers. Init must run first, because the other
 * methods read the maps it fills; Dispose, which Init also calls first, empties the maps and calls
 * every provider's Dispose. Events from CreateEvent wait in a static queue until ProcessQueue
 * drains it through RecordEvent. RecordEvent sends each event either to one provider or, for
 * Providers.All, to every active provider that has an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Core;
using GameSparks.Core;
using UnityEngine;

namespace Poker.Client.Analytics
{
    /// <summary>
    /// This is the primary interface for integrating Analytics events (both metrics and app state monitoring) into your project. The process for sending events to the Metrics
    /// reporting hub is a relatively straightforward one. Since generally speaking we are using this interface to post in-game event statistics, such as the difficulty level is
    /// successfully completed, the approach to recording said events will be a simple one. 
    /// 
    /// Traditionally this interface is implemented prior to gameplay being defined, but may be implemented post as well as the are only a few required properties that need
    /// to be
    /// added to the game event at time of event tracking record.
    /// 
    ///     1. EventName: name of the tracked game event
    ///     2. Timestamp: the time (in UTC format) that the game event occurred
    ///     3. Key-Value pair: a custom key/value value pair that will be recorded to describe the tracked game event.
    /// </summary>
    public static class AnalyticsManager
    {
        #region Constants and Variables
        /// <summary>
        /// Category string passed to every Core.Logger call in this class, so all analytics log
        /// lines can be filtered together.
        /// </summary>
        public const string LOG_CATEGORY = "Analytics Manager";
        
        // definition maps (loaded from data file)
        private static Dictionary<Providers, AnalyticsProviderDef> providerDefMap;
        /// <summary>
        /// Keyed by the metric id from the data file; Init fills it and Dispose clears it.
        /// </summary>
        private static Dictionary<String, AnalyticsMetricDef> metricDefMap;
        /// <summary>
        /// Keyed by event id; CreateEvent and CreateEconomyEvent can only build events whose id
        /// appears here, and return null otherwise.
        /// </summary>
        private static Dictionary<String, AnalyticsEventDef> eventDefMap;

        // active provider map (singleton providers)
        private static Dictionary<Providers, AnalyticsProvider> providerMap;

        // event queue
        private static Queue<AnalyticsEvent> processQueue = new Queue<AnalyticsEvent>();

        // init flag
        private static bool initialized = false;

        #endregion

        #region Init

        /// <summary>
        /// Rebuilds all state from scratch, so it may be called again to reload. If the asset is
        /// missing, it logs an error and returns with the maps null and initialized false.
        /// CreateEvent then returns null, but the lookup, session and tracking methods read the
        /// maps directly, so they need a completed Init first.
        /// </summary>
        public static void Init()
        {
            // Disposes providers from any earlier Init before they are replaced. processQueue is
            // not touched, so events queued before a re-init are still sent by the next
            // ProcessQueue.
            Dispose();

            // recover analytics definitions
            TextAsset assetsDefinitions = AssetManager.GetObject("data_analytics") as TextAsset;
            if (assetsDefinitions == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate analytics definitions data");
                return;
            }

            // prepare definition maps
            providerDefMap = new Dictionary<Providers, AnalyticsProviderDef>();
            providerMap = new Dictionary<Providers, AnalyticsProvider>();
            metricDefMap = new Dictionary<string, AnalyticsMetricDef>();
            eventDefMap = new Dictionary<string, AnalyticsEventDef>();

            // parse analytics definitions
            JSONObject jsonDefs = new JSONObject(assetsDefinitions.text, -2, false, false);

            // recover provider definitions
            foreach (JSONObject jsonProviderDef in jsonDefs["Providers"].list)
            {
                AnalyticsProviderDef def = new AnalyticsProviderDef(jsonProviderDef);
                // Dictionary.Add throws on a duplicate key, so two entries with the same
                // providerid end Init at this point with initialized still false. Two entries that
                // both fall back to Providers.Unknown count as duplicates too.
                providerDefMap.Add(def.Id, def);
            }
            Core.Logger.Log(LOG_CATEGORY, providerDefMap.Count + " Provider Definitions Loaded");

            // recover metric definitions
            foreach (JSONObject jsonMetricDef in jsonDefs["Metrics"].list)
            {
                AnalyticsMetricDef def = new AnalyticsMetricDef(jsonMetricDef);
                // Same duplicate rule as for providers: two metric entries with the same id, or
                // two that both fall back to an empty id, stop Init here.
                metricDefMap.Add(def.Id, def);
            }
            Core.Logger.Log(LOG_CATEGORY, metricDefMap.Count + " Metric Definitions Loaded");

            // recover event definitions
            foreach (JSONObject jsonEventDef in jsonDefs["Events"].list)
            {
                AnalyticsEventDef def = new AnalyticsEventDef(jsonEventDef);
                // Event ids must be unique in the data file for the same reason; the id stored
                // here is the key that CreateEvent and FindEventDef look up.
                eventDefMap.Add(def.Id, def);
            }
            Core.Logger.Log(LOG_CATEGORY, eventDefMap.Count + " Event Definitions Loaded");

            // init providers
            // AWS Provider
            if (providerDefMap[Providers.AWS].Active)
            {

                // The providerDefMap indexer in the check above throws if the data file has no
                // entry for that provider. So AWS, SWRVE, Adjust and GameAnalytics must all be
                // listed, even when inactive.
                Poker.Client.Analytics.AWS.AWSAnalyticsProvider awsProvider = new Poker.Client.Analytics.AWS.AWSAnalyticsProvider();
                awsProvider.Init();
                providerMap.Add(Providers.AWS, awsProvider);
            }
            // Swrve Provider
            if (providerDefMap[Providers.SWRVE].Active && SwrveComponent.Instance.IsInitialized && Core.RuntimeManager.IsFeatureEnabled("swrveTracking"))
            {
                // Swrve also needs SwrveComponent to be initialized and the "swrveTracking"
                // runtime feature to be on. If either fails, SWRVE can be marked active in the
                // data yet have no provider object, and RecordEvent then logs that the provider is
                // null.
                SwrveAnalyticsProvider swrveProvider = new SwrveAnalyticsProvider();
                swrveProvider.Init();
                providerMap.Add(Providers.SWRVE, swrveProvider);
            }
            // Adjust Provider
            if (providerDefMap[Providers.Adjust].Active)
            {
                AdjustAnalyticsProvider adjust = new AdjustAnalyticsProvider();
                adjust.Init();
                providerMap.Add(Providers.Adjust, adjust);
            }

            // GameAnalytics Provider
            if (providerDefMap[Providers.GameAnalytics].Active)
            {
                GameAnalyticsProvider ga = new GameAnalyticsProvider();
                ga.Init();
                providerMap.Add(Providers.GameAnalytics, ga);
            }

            // Set only after every provider has been built, so an exception anywhere above leaves
            // the manager reporting itself as not initialized.
            initialized = true;
        }

        /// <summary>
        /// Each map is null-checked, so this may run before any Init or twice in a row. Providers
        /// get their own Dispose before the map that holds them is dropped.
        /// </summary>
        public static void Dispose()
        {
            if (providerDefMap != null)
            {
                providerDefMap.Clear();
                providerDefMap = null;
            }

            if (providerMap != null)
            {
                foreach (AnalyticsProvider provider in providerMap.Values)
                {
                    provider.Dispose();
                }

                providerMap.Clear();
                providerMap = null;
            }

            if (metricDefMap != null)
            {
                metricDefMap.Clear();
                metricDefMap = null;
            }

            if (eventDefMap != null)
            {
                eventDefMap.Clear();
                eventDefMap = null;
            }

            initialized = false;
        }

        /// <summary>
        /// True only between a completed Init and the next Dispose; CreateEvent is the only method
        /// here that checks it.
        /// </summary>
        public static bool Initialized
        {
            get { return initialized; }
        }

        #endregion

        #region Definition/Provider Lookup
        
        /// <summary>
        /// Returns null for an id that is not defined. TryGetValue throws on a null key, and the
        /// map itself is null until Init has run.
        /// </summary>
        public static AnalyticsEventDef FindEventDef(String eventId)
        {
            AnalyticsEventDef eventDef = null;
            eventDefMap.TryGetValue(eventId, out eventDef);
            return eventDef;
        }

        /// <summary>
        /// Returns null for a provider that the data file does not list.
        /// </summary>
        public static AnalyticsProviderDef FindProviderDef(Providers providerId)
        {
            AnalyticsProviderDef providerDef = null;
            providerDefMap.TryGetValue(providerId, out providerDef);
            return providerDef;
        }

        /// <summary>
        /// Returns null when the provider's definition is inactive or its Init conditions failed,
        /// even if the data file lists it.
        /// </summary>
        public static AnalyticsProvider FindProvider(Providers providerId)
        {
            AnalyticsProvider provider = null;
            providerMap.TryGetValue(providerId, out provider);
            return provider;
        }

        #endregion

        #region Session Control
        /// <summary>
        /// Only providers that were actually built receive the call, so inactive providers and a
        /// Swrve provider that was skipped are never paused.
        /// </summary>
        public static void PauseSession()
        {
            foreach (AnalyticsProvider provider in providerMap.Values)
            {
                provider.PauseSession();
            }
        }

        /// <summary>
        /// Mirrors PauseSession over the same set of built providers.
        /// </summary>
        public static void ResumeSession()
        {
            foreach (AnalyticsProvider provider in providerMap.Values)
            {
                provider.ResumeSession();
            }
        }
        #endregion

        #region Event Routing

        /// <summary>
        /// Used to create standard contextual events such as in-game upgrades, matches starting/finishing, etc... These events can be queued to be sent over the
        /// next ticks. If you need the event to be sent immediately, that can be requested as well.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="idPostfix"></param>
        /// <param name="queue"></param>
        /// <returns></returns>
        public static AnalyticsEvent CreateEvent(String eventId, String idPostfix = "", bool queue = true)
        {
            // Returns null both before Init and for an unknown id, so callers must check the
            // result. With queue false, the event is not recorded until the caller passes it to
            // RecordEvent.
            if (!initialized)
            {
                return null;
            }

            AnalyticsEventDef eventDef = FindEventDef(eventId);
            if (eventDef == null)
            {
                return null;
            }

            AnalyticsEvent analyticsEvent = new AnalyticsEvent(eventDef, idPostfix);

            // add to tracking queue
            if (queue)
            {
                // Queued events are only sent when ProcessQueue runs, in the order they were
                // created.
                processQueue.Enqueue(analyticsEvent);
            }

            return analyticsEvent;
        }

        /// <summary>
        /// Used to track certain attributes that are game event/session independent. This can include variables that can help paint a picture such as: number of games played, 
        /// gender, age range, user level, etc... This attribute will be sent over all monitoring services.
        /// <para>
        /// Lastly, this event will be sent immediately since it doesn't need to be session dependent.
        /// </para>
        /// </summary>
        /// <param name="attribute"></param>
        /// <param name="value"></param>
        public static void RecordUserAttributes(String attribute, String value)
        {
            // tag user with attributes
            foreach (AnalyticsProvider provider in providerMap.Values)
            {
                // Goes straight to every built provider with no queue and no active check, because
                // providerMap only holds providers that passed Init.
                provider.RecordUserAttribute(attribute, value);
            }
        }

        /// <summary>
        /// Unlike CreateEvent, this never checks initialized and never queues. The caller must hand
        /// the result to RecordEvent, where GameAnalyticsProvider recognises it by type and takes
        /// its economy path.
        /// </summary>
        public static AnalyticsEconomyEvent CreateEconomyEvent(String eventId, double itemPrice, double itemPriceInCents, string formattedPrice, string currency, double itemQuantity, string productId, string transactionId, string base64receipt, string store)
        {
            AnalyticsEventDef eventDef = FindEventDef(eventId);
            if (eventDef == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate analytics event definition with id " + eventId);
                return null;
            }

            AnalyticsEconomyEvent economyEvent = new AnalyticsEconomyEvent(eventDef, itemPrice, itemPriceInCents, formattedPrice, currency, itemQuantity, productId, transactionId, base64receipt, store);

            return economyEvent;
        }

        #endregion

        #region Event Processing

        /// <summary>
        /// Drains first-in first-out until the queue is empty, so events enqueued while a
        /// RecordEvent call is running are sent in the same pass.
        /// </summary>
        public static void ProcessQueue()
        {
            while (processQueue.Count > 0)
            {
                AnalyticsEvent analyticsEvent = processQueue.Dequeue();
                RecordEvent(analyticsEvent);
            }
        }

        /// <summary>
        /// Routes by the provider id in the event's definition: Providers.All reaches every active
        /// provider that has an object, and any other id reaches at most that one provider.
        /// </summary>
        public static void RecordEvent(AnalyticsEvent analyticsEvent)
        {
            Core.Logger.Log(LOG_CATEGORY, "Recording event " + analyticsEvent.ToString());

            // check to see if tracking this event among all providers
            if (analyticsEvent.Def.ProviderId == Providers.All)
            {
                Core.Logger.Log(LOG_CATEGORY, "Recording event " + analyticsEvent.Def.Id + " to all providers");

                // Walks the definitions rather than providerMap, so an inactive definition is
                // skipped even when a provider object exists. An active definition without an
                // object, such as a Swrve provider that was skipped, is also passed over.
                foreach (AnalyticsProviderDef def in providerDefMap.Values)
                {
                    if (!def.Active)
                    {
                        continue;
                    }

                    AnalyticsProvider provider = FindProvider(def.Id);
                    if (provider == null)
                    {
                        continue;
                    }

                    provider.RecordEvent(analyticsEvent);
                }
            }
            else
            {
                AnalyticsProviderDef providerDef = FindProviderDef(analyticsEvent.Def.ProviderId);
                // A provider that is listed but inactive stops here. An id with no definition at
                // all falls through to the providerMap lookup below.
                if (providerDef != null && !providerDef.Active)
                {
                    Core.Logger.Log(LOG_CATEGORY, "Not recording event: " + analyticsEvent.Def.Id + "  because provider def is null or not active.");
                    return;
                }

                AnalyticsProvider provider = null;
                providerMap.TryGetValue(analyticsEvent.Def.ProviderId, out provider);
                if (provider != null)
                {
                    Core.Logger.Log(LOG_CATEGORY, "Recording event " + analyticsEvent.Def.Id + " to provider: " + providerDef.Id);
                    provider.RecordEvent(analyticsEvent);
                }
                else
                {
                    Core.Logger.Log(LOG_CATEGORY, "Not recording event: " + analyticsEvent.Def.Id + "  because provider is null.");
                }
            }
        }
        #endregion

        #region Standard Events

        /// <summary>
        /// This will track to only the provider that is specified or all providers non-specific to an event.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="eventName"></param>
        /// <param name="value"></param>
        public static void TrackEventMetric(Providers provider, string eventName, float value)
        {
            // A named provider that is inactive or was never built is skipped without any log.
            if (provider != Providers.All)
            {
                AnalyticsProvider specificProvider = FindProvider(provider);
                if (specificProvider == null)
                {
                    return;
                }
                specificProvider.TrackEventMetric(eventName, value);
            }
            else
            {
                // Same filter as RecordEvent for Providers.All: the definition must be active and
                // the provider object must exist.
                foreach (AnalyticsProviderDef def in providerDefMap.Values)
                {
                    if (!def.Active)
                    {
                        continue;
                    }

                    AnalyticsProvider analyticsProvider = FindProvider(def.Id);
                    if (analyticsProvider == null)
                    {
                        continue;
                    }

                    analyticsProvider.TrackEventMetric(eventName, value);
                }
            }
            
        }

        /// <summary>
        /// This will track to only the provider that is specified or all providers non-specific to an event.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="eventName"></param>
        /// <param name="eventParams"></param>
        public static void TrackEvent(Providers provider, String eventName, Dictionary<String, String> eventParams = null)
        {
            // Same routing as TrackEventMetric, but passes the parameter dictionary, which may be
            // null, through to each provider unchanged.
            if(provider != Providers.All)
            {
                AnalyticsProvider specificProvider = FindProvider(provider);
                if(specificProvider == null)
                {
                    return;
                }
                specificProvider.TrackEvent(eventName, eventParams);
            }
            else
            {
                foreach (AnalyticsProviderDef def in providerDefMap.Values)
                {
                    if (!def.Active)
                    {
                        continue;
                    }

                    AnalyticsProvider analyticsProvider = FindProvider(def.Id);
                    if(analyticsProvider == null)
                    {
                        continue;
                    }

                    analyticsProvider.TrackEvent(eventName, eventParams);
                }
            }
        }
        #endregion
    }
}
