/*
 * Queues callbacks until an internet connection has been verified, then runs them all once.
 * WaitForConnection answers at once from a cached Online result that is less than a second old.
 * Otherwise it registers the callback and, if no check is running, subscribes OnStatusChanged to
 * the InternetReachabilityVerifier and restarts it. A failure raises NoConnectionFoundEvent but
 * keeps both the subscription and the queue, so queued callbacks run only when a later
 * verification succeeds. A success unsubscribes, stamps the time and flushes the queue.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core
{
    public static class NetworkConnectionManager
    {
        public const string LOG_CATEGORY = "Network Connection Manager";

        /// <summary>
        /// Interval in seconds before we check if the device is online or not.
        /// </summary>
        private const float PERFORM_CHECK_INTERVAL_SECONDS = 1.0f;
        
        /// <summary>
        /// Time of the last successful verification; together with lastKnownStatus it forms the
        /// one-second cache that WaitForConnection reads.
        /// </summary>
        private static float lastVerifiedTimestamp = 0.0f;
        private static Status lastKnownStatus = Status.Offline;
        /// <summary>
        /// True from the moment OnStatusChanged is subscribed until a NetVerified result arrives;
        /// it keeps repeated waits from subscribing the handler twice or restarting a check that is
        /// already running.
        /// </summary>
        private static bool performingCheck = false;
        /// <summary>
        /// Pending callbacks. Duplicates are skipped by delegate equality, so the same method on
        /// the same target runs once per flush.
        /// </summary>
        private static List<System.Action> connectedCallbacks = new List<System.Action>();

        public enum Status
        {
            Offline,
            Online
        }

        public static event System.Action NoConnectionFoundEvent;

        public static void WaitForConnection(System.Action connectedCallback)
        {
            // Without a verifier in the scene the callback is dropped after logging and never
            // runs.
            if (InternetReachabilityVerifier.Instance == null)
            {
                Debug.LogError("Missing InternetReachabilityVerifier object from scene.");
                return;
            }

            if (connectedCallback == null) { return; }

            // Example: verified Online at 10.0s and asked at 10.6s gives 0.6 < 1.0, so the
            // callback runs synchronously; asked at 11.2s, a new check starts instead.
            if (lastKnownStatus == Status.Online && Time.time - lastVerifiedTimestamp < PERFORM_CHECK_INTERVAL_SECONDS)
            {
                connectedCallback();
                return;
            }

            if (!connectedCallbacks.Contains(connectedCallback))
            {
                connectedCallbacks.Add(connectedCallback);
            }

            if (performingCheck)
            {
                return;
            }

            performingCheck = true;

            InternetReachabilityVerifier.Instance.statusChangedDelegate += OnStatusChanged;

            // The status is reset to PendingVerification before Restart, and OnStatusChanged
            // ignores that value, so only the result of this new check is acted on.
            InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.PendingVerification;
            InternetReachabilityVerifier.Instance.Restart();
        }

        private static void OnStatusChanged(InternetReachabilityVerifier.Status newStatus)
        {
            if (newStatus == InternetReachabilityVerifier.Status.PendingVerification)
            {
                return;
            }

            // A failure leaves performingCheck true and the handler subscribed, so later results
            // from the verifier keep arriving here and each failure raises the event again.
            if (newStatus == InternetReachabilityVerifier.Status.NotPingable ||
                newStatus == InternetReachabilityVerifier.Status.Error ||
                newStatus == InternetReachabilityVerifier.Status.Mismatch)
            {
                lastKnownStatus = Status.Offline;
                
                if (NoConnectionFoundEvent != null)
                {
                    NoConnectionFoundEvent();
                }
            }
            else if (newStatus == InternetReachabilityVerifier.Status.NetVerified)
            {
                InternetReachabilityVerifier.Instance.statusChangedDelegate -= OnStatusChanged;

                performingCheck = false;
                lastVerifiedTimestamp = Time.fixedTime;
                lastKnownStatus = Status.Online;
                CallCallbacks();
            }
        }

        private static void CallCallbacks()
        {
            // The list is copied and cleared before the loop so that a callback calling
            // WaitForConnection again queues into the fresh list instead of changing the one being
            // iterated.
            var callbacksToCall = new List<System.Action>(connectedCallbacks);
            connectedCallbacks.Clear();
            for (int i = 0; i < callbacksToCall.Count; i++)
            {
                callbacksToCall[i]();
            }
        }

        public static Status LastKnownStatus
        {
            get { return lastKnownStatus; }
        }
    }
}
