/*
 * Collects GameEvent objects in a static list and sends them all in one pass when Flush runs, then
 * empties the list. LANVANIA-named events go to gs.GS analytics, and every event goes to Swrve's
 * NamedEvent when Swrve is initialized and "swrveTracking" is on. The Record methods create and
 * queue an event, and the Immediate variants flush straight away, which also sends everything
 * queued before them. RecordIAP skips the queue and passes a purchase record built from the
 * bundle's Android data to TrackMTX.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Core;
using Poker.Shared;
using Poker.Client.GameStates;
using UnityEngine;

using GameSparks.Core;

namespace Poker.Client.Analytics
{
    public static class GameEventTracker
    {
        private static List<GameEvent> queuedGameEvents = new List<GameEvent>();
        /// <summary>
        /// Exposed only through SharedEventPayloadInput; nothing in this class reads it when
        /// building or sending events.
        /// </summary>
        private static Dictionary<string, string> sharedEventPayloadInput = new Dictionary<string, string>();

        /// <summary>
        /// Each event is checked against both destinations on its own, so it may go to gs.GS, to
        /// Swrve, to both or to neither.
        /// </summary>
        public static void Flush()
        {
            foreach(GameEvent ge in queuedGameEvents)
            {
                //Track LANVANIA Events
                if (ge.IsLANVANIATaxonomy)
                {
                    gs.GS.Api.Analytics.TrackEvent(ge.EventName, ge.EventPayload);

                    // Payload logging runs only in the editor or in development builds. Null
                    // values are left out of the log line but stay in the payload that was sent.
                    if (UnityEngine.Application.isEditor || UnityEngine.Debug.isDebugBuild)
                    {
                        StringBuilder sb = new StringBuilder();
                        if (ge.EventPayload != null && ge.EventPayload.Count > 0)
                        {
                            foreach (KeyValuePair<string, object> payload in ge.EventPayload)
                            {
                                if (payload.Value != null)
                                {
                                    sb.Append("Key:" + payload.Key + " Value:" + payload.Value.ToString() + ",");
                                }
                            }
                        }
                        Core.Logger.Log("GS_GAME_EVENT", ge.EventName + " Payload:(" + sb + ")");
                    }
                }

                //Track swrve Events
                if (SwrveComponent.Instance.IsInitialized)
                {
                    // The continue only skips the Swrve step for this event; the gs.GS send above
                    // has already happened.
                    if (!Core.RuntimeManager.IsFeatureEnabled("swrveTracking"))
                    {
                        continue;
                    }

                    Dictionary<string, string> SwrveParams = new Dictionary<string, string>();
                    // Values are turned into strings with ToString, and keys with null values are
                    // dropped, because the Swrve call takes string parameters.
                    foreach (KeyValuePair<string, object> payload in ge.EventPayload)
                    {
                        if (payload.Value == null)
                        {
                            continue;
                        }
                        SwrveParams.Add(payload.Key, payload.Value.ToString());
                    }

                    SwrveComponent.Instance.SDK.NamedEvent(ge.EventName, SwrveParams);
                }
            }

            // Runs only after the loop ends. If a send throws partway through, the list is kept,
            // and the next Flush sends the already-sent events again.
            queuedGameEvents.Clear();
        }

        /// <summary>
        /// Every public Record method goes through here, so every event is queued before it can be
        /// flushed.
        /// </summary>
        private static GameEvent CreateGameEvent(string eventName)
        {
            GameEvent gameEvent = new GameEvent(eventName);
            queuedGameEvents.Add(gameEvent);
            return gameEvent;
        }

        /// <summary>
        /// A null or empty payloadName means no payload. A null payloadValue is stored, but both
        /// the debug log and the Swrve step skip it.
        /// </summary>
        public static GameEvent RecordGameEvent(string gameEvent, string payloadName = null, string payloadValue = null)
        {
            GameEvent ge = CreateGameEvent(gameEvent);

            if(!string.IsNullOrEmpty(payloadName))
            {
                ge.AddPayload(payloadName, payloadValue);
            }

            return ge;
        }

        /// <summary>
        /// Pairs with an empty key or an empty value are dropped. For example,
        /// {"level":"3","mode":""} keeps only level=3.
        /// </summary>
        public static GameEvent RecordGameEventMultiPayload(string gameEvent, Dictionary<string, string> payloadData = null)
        {
            GameEvent ge = CreateGameEvent(gameEvent);

            if (payloadData != null)
            {
                foreach (KeyValuePair<string, string> kvp in payloadData)
                {
                    if (string.IsNullOrEmpty(kvp.Key) || string.IsNullOrEmpty(kvp.Value))
                    {
                        continue;
                    }

                    ge.AddPayload(kvp.Key, kvp.Value);
                }
            }
            return ge;
        }

        /// <summary>
        /// Flushes the whole queue, not just this event, so it also sends anything queued earlier
        /// through RecordGameEvent.
        /// </summary>
        public static void RecordGameEventImmediate(string gameEvent, string payloadName = null, string payloadValue = null)
        {
            GameEvent ge = CreateGameEvent(gameEvent);

            if (!string.IsNullOrEmpty(payloadName))
            {
                ge.AddPayload(payloadName, payloadValue);
            }

            Flush();
        }

        /// <summary>
        /// Same key/value filtering as RecordGameEventMultiPayload, followed by a flush of the
        /// whole queue.
        /// </summary>
        public static void RecordGameEventImmediateMultiPayload(string gameEvent, Dictionary<string, string> payloadData = null)
        {
            GameEvent ge = CreateGameEvent(gameEvent);

            if (payloadData != null)
            {
                foreach (KeyValuePair<string, string> kvp in payloadData)
                {
                    if (string.IsNullOrEmpty(kvp.Key) || string.IsNullOrEmpty(kvp.Value))
                    {
                        continue;
                    }

                    ge.AddPayload(kvp.Key, kvp.Value);
                }
            }

            Flush();
        }

        /// <summary>
        /// Logs an error and sends nothing if the bundle id is not known to ItemManager.
        /// </summary>
        public static void RecordIAP(string bundleId, int quantity, string transactionId, string purchaseToken)
        {
            Bundle gb = ItemManager.FindBundle(bundleId);
            if (gb == null)
            {
                Debug.LogError("Unable to locate bundle with ID " + bundleId);
                return;
            }

            Dictionary<string, object> purchaseData = new Dictionary<string, object>();

            // purchase token and transaction id are now available with google IAP PURCHASE_RESULT_COMPLETE message.
            purchaseData.Add("market_id", "GO");
            purchaseData.Add("store_transaction_id", transactionId);
            purchaseData.Add("quantity", quantity.ToString());
            // The bundle's cents string is parsed and divided by 100, so "199" becomes 1.99.
            // float.Parse throws on text that is not numeric.
            purchaseData.Add("price", float.Parse(gb.AndroidCostInCents)/100f);
            if (string.IsNullOrEmpty(purchaseToken))
            {
                // An empty or null token is replaced with "PURCHASED", so response_code always has
                // a value.
                purchaseToken = "PURCHASED";
            }
            purchaseData.Add("response_code", purchaseToken);
            purchaseData.Add("productId", gb.AndroidProductId);

            // send to server
            string product_id = gb.AndroidProductId;

            // The debug log names the GameSparks product id, while TrackMTX below receives the
            // Android product id.
            if (UnityEngine.Application.isEditor || UnityEngine.Debug.isDebugBuild)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, object> kvp in purchaseData)
                {
                    sb.Append("Key:" + kvp.Key + " Value:" + kvp.Value.ToString() + ",");
                }
                UnityEngine.Debug.Log("Game MTX Event: ProductID:" + gb.GSProductID + " Payload:(" + sb + ")");
            }

            // Sent at once with no queue and no Flush; the third argument is passed as null.
            gs.GS.Api.Analytics.TrackMTX(product_id, purchaseData, null);
        }

        /// <summary>
        /// The setter replaces the whole dictionary, so references taken earlier from the getter no
        /// longer see later writes.
        /// </summary>
        public static Dictionary<string, string> SharedEventPayloadInput
        {
            get { return sharedEventPayloadInput; }
            set { sharedEventPayloadInput = value; }
        }
    }
}
