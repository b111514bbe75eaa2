/*
 * Keeps running totals of each currency received and spent, keyed by the currency enum's string
 * name so the map can be stored as JSON. After deserialization, an empty map is seeded with
 * entries for IAP, Premium, Soft, PvP and Social. TrackReceived and TrackSpent add to a total,
 * send the new cumulative total to Swrve as a user attribute when the SDK is initialized and the
 * "swrveTracking" feature is on, and then ask the server API to save the tracker. All reads and
 * writes go through FindTrackingItem, which creates any missing entry, so even a getter can add a
 * currency to the map. IsBuyer and IsWhale both derive spender status from the IAP received total.
 */
using Core;
using Core.JSON;
using System.Collections.Generic;

namespace Poker.Shared.DataModel
{
    public sealed class PlayerCurrencyTracker : IJSONDeserializable
    {
        /// <summary>
        /// Holds one currency's lifetime totals, and its three fields are what gets written to
        /// JSON.
        /// </summary>
        public sealed class PlayerCurrencyTrackingItem
        {
            [SerializeJSON]
            public PlayerModel.CurrencyTypes Currency;
            [SerializeJSON]
            public float TotalReceived;
            [SerializeJSON]
            public float TotalSpent;

            public PlayerCurrencyTrackingItem()
            {

            }
            public PlayerCurrencyTrackingItem(PlayerModel.CurrencyTypes currency)
            {
                Currency = currency;
            }
        }

        // Data:
        [SerializeJSON]
        private Dictionary<string, PlayerCurrencyTrackingItem> items = new Dictionary<string, PlayerCurrencyTrackingItem>();

        // Constructors:
        public PlayerCurrencyTracker()
        {

        }

        public void OnPostDeserialize()
        {
            // Seeding happens only when nothing was loaded, so saved data with even one entry gets
            // no other currencies here; FindTrackingItem adds those later on first use.
            if (items.Count == 0)
            {
                items.Add( PlayerModel.CurrencyTypes.IAP.ToString(), new PlayerCurrencyTrackingItem(PlayerModel.CurrencyTypes.IAP));
                items.Add(PlayerModel.CurrencyTypes.Premium.ToString(), new PlayerCurrencyTrackingItem(PlayerModel.CurrencyTypes.Premium));
                items.Add(PlayerModel.CurrencyTypes.Soft.ToString(), new PlayerCurrencyTrackingItem(PlayerModel.CurrencyTypes.Soft));
                items.Add(PlayerModel.CurrencyTypes.PvP.ToString(), new PlayerCurrencyTrackingItem(PlayerModel.CurrencyTypes.PvP));
                items.Add(PlayerModel.CurrencyTypes.Social.ToString(), new PlayerCurrencyTrackingItem(PlayerModel.CurrencyTypes.Social));
                // DO NOT add Trick currency.
            }
        }

        // Methods:
        public void TrackReceived(PlayerModel.CurrencyTypes currency, float amount)
        {
            PlayerCurrencyTrackingItem trackingItem = FindTrackingItem(currency);
            // The amount is added as given, so receiving 50 after an earlier 20 leaves
            // TotalReceived at 70.
            trackingItem.TotalReceived += amount;

            // Send to Swrve.
            if (SwrveComponent.Instance.IsInitialized && RuntimeManager.IsFeatureEnabled("swrveTracking"))
            {
                // The attribute carries the cumulative total rather than this call's amount, e.g.
                // key "Economy.TotalReceived.Soft" with value "70".
                Dictionary<string, string> attributes = new Dictionary<string, string>() {
                    { "Economy.TotalReceived."+currency.ToString(), trackingItem.TotalReceived.ToString()}
                };

                SwrveComponent.Instance.SDK.UserUpdate(attributes);
            }

            // Update the server.
            Poker.Client.API.PlayerCurrencyTrackerAPI.Instance.SaveCurrencyTracker(null, null);
        }

        public void TrackSpent(PlayerModel.CurrencyTypes currency, float amount)
        {
            PlayerCurrencyTrackingItem trackingItem = FindTrackingItem(currency);
            // Mirrors TrackReceived but adds to TotalSpent, and the Swrve key uses the
            // "Economy.TotalSpent." prefix instead.
            trackingItem.TotalSpent += amount;

            // Send to Swrve.
            if (SwrveComponent.Instance.IsInitialized && RuntimeManager.IsFeatureEnabled("swrveTracking"))
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>() {
                    { "Economy.TotalSpent."+currency.ToString(), trackingItem.TotalSpent.ToString()}
                };

                SwrveComponent.Instance.SDK.UserUpdate(attributes);
            }

            // Update the server.
            Poker.Client.API.PlayerCurrencyTrackerAPI.Instance.SaveCurrencyTracker(null, null);
        }

        private PlayerCurrencyTrackingItem FindTrackingItem(PlayerModel.CurrencyTypes currency)
        {
            PlayerCurrencyTrackingItem item = null;

            // The key is currency.ToString(), the same form the seeding step uses, so seeded and
            // lazily created entries share one key space.
            if (!items.TryGetValue(currency.ToString(), out item))
            {
                item = new PlayerCurrencyTrackingItem(currency);
                items.Add(currency.ToString(), item);
            }

            return item;
        }

        public float GetReceived(PlayerModel.CurrencyTypes currency)
        {
            PlayerCurrencyTrackingItem trackingItem = FindTrackingItem(currency);
            return trackingItem.TotalReceived;
        }

        public float GetSpent(PlayerModel.CurrencyTypes currency)
        {
            PlayerCurrencyTrackingItem trackingItem = FindTrackingItem(currency);
            return trackingItem.TotalSpent;
        }

        // Properties:
        public bool IsBuyer
        {
            get
            {
                PlayerCurrencyTrackingItem trackingItem = FindTrackingItem(PlayerModel.CurrencyTypes.IAP);
                // Any IAP amount above zero counts, so a single purchase is enough.
                return (trackingItem.TotalReceived > 0.0f) ? true : false;
            }
        }

        public bool IsWhale
        {
            get
            {
                PlayerCurrencyTrackingItem trackingItem = FindTrackingItem(PlayerModel.CurrencyTypes.IAP);
                // The threshold comes from the "General" / "buyer_threshold" setting, defaulting
                // to 100; the comparison is strict, so exactly 100 received does not count under
                // the default.
                return (trackingItem.TotalReceived > GameSettings.GetFloat("General", "buyer_threshold", 100.0f)) ? true : false;
            }
        }
    }

}
