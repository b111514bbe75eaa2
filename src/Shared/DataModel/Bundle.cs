/*
 * Describes a store bundle loaded from JSON: per-store product IDs and price strings, display and
 * availability flags, and the list of items it grants. Deserialize fills the attributed fields,
 * then rewrites the iOS product ID for non-production environments. The BundleItems list is not
 * read from JSON and has to be filled afterwards through AddItems. The query methods walk that
 * list, resolving each entry's Item through ItemManager, to pick out or total quantities by item
 * type or by base/bonus kind, and PrioritySort orders bundles by ascending Priority.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.JSON;

namespace Poker.Shared.DataModel
{
	public class Bundle
	{
        private const string LOG_CATEGORY = "Bundle";

        [SerializeJSON("id")]
        public readonly string Id;

        [SerializeJSON("shortcode")]
        public readonly string ShortCode;

        [SerializeJSON("iosproductid")]
        public string iOSProductId;

        /// <summary>
        /// Prices are kept as the strings received; nothing in this class parses them into numbers.
        /// </summary>
        [SerializeJSON("ioscost")]
        public string iOSCostInCents;

        [SerializeJSON("androidproductid")]
        public string AndroidProductId;

        [SerializeJSON("androidcost")]
        public string AndroidCostInCents;

        [SerializeJSON("gsproductid")]
        public string GSProductID;

        [SerializeJSON("samsungproductid")]
        public string SamsungProductId;

        [SerializeJSON("samsungcost")]
        public string SamsungCostInCents;

        [SerializeJSON("amazonproductid")]
        public string AmazonProductId;

        [SerializeJSON("amazoncost")]
        public string AmazonCostInCents;

        [SerializeJSON("active")]
        public readonly bool Active;

        [SerializeJSON("priority")]
        public readonly int Priority;

        [SerializeJSON("type")]
        public readonly string Type;

        [SerializeJSON("displaynameid")]
        public readonly string DisplayNameId;

        [SerializeJSON("displaydescriptionid")]
        public readonly string DisplayDescriptionId;

        [SerializeJSON("imagepath")]
        public readonly string ImagePath;

        [SerializeJSON("showinstore")]
        public readonly bool ShowInStore;

        [SerializeJSON("onetimeonly")]
        public readonly bool OneTimeOnly;

        [SerializeJSON("durable")]
        public readonly bool Durable;

        [SerializeJSON("nonsalebundleid")]
        public readonly string NonSaleBundleId;

        [SerializeJSON("bundlepurchasedependencies")]
        public readonly string BundlePurchaseDependencies;

        /// <summary>
        /// Has no JSON attribute, so Deserialize leaves it empty; AddItems appends entries, and
        /// calling it twice with the same list adds them twice.
        /// </summary>
        public List<BundleItem> BundleItems = new List<BundleItem>();

        /// <summary>
        /// Starts empty and changes only through the FormattedPrice setter; nothing here derives it
        /// from the cost fields.
        /// </summary>
        private string formattedPrice = string.Empty;

        public const string TYPE_NORMAL = "normal";
        public const string TYPE_ONE_TIME = "one-time";
        public const string TYPE_STARTER_PACK = "starter";

        public Bundle()
        {
        }

        /// <summary>
        /// Returns null instead of throwing when deserialization fails, after logging the exception
        /// message, so callers must check the result.
        /// </summary>
        public static Bundle Deserialize(JSONObject json)
        {
            try
            {
                Bundle ret = new Bundle();
                JSONSerializer.Deserialize(json, ret);

                // Only the iOS product ID gets an environment suffix; the Android, Samsung, Amazon
                // and GS IDs are kept as loaded.
                string debugSuffix = string.Empty;
                switch (Core.Environment.Instance.CurrentEnvironment)
                {
                    case Core.Environment.Environments.Local:
                        debugSuffix = "";
                        break;
                    case Core.Environment.Environments.Dev:
                        debugSuffix = "Dev";
                        break;
                    case Core.Environment.Environments.QA:
                        debugSuffix = "QA";
                        break;
                    case Core.Environment.Environments.Staging:
                        debugSuffix = "Stage";
                        break;
                    case Core.Environment.Environments.Prod:
                        debugSuffix = "";
                        break;
                }

                // Example: iOSProductId "pack1" becomes "pack1_Dev" in Dev, "pack1_QA" in QA and
                // "pack1_Stage" in Staging, while Prod keeps "pack1".
                if (Core.Environment.Instance.CurrentEnvironment != Core.Environment.Environments.Prod)
                {
                    ret.iOSProductId = ret.iOSProductId + "_" + debugSuffix;
                } 

                return ret;
            }
            catch (Exception ex)
            {
                Core.Logger.LogError(LOG_CATEGORY, ex.Message);
            }

            return null;
        }

        public void AddItems(List<BundleItem> bundleItems)
        {
            BundleItems.AddRange(bundleItems);
        }

        public string FormattedPrice
        {
            get { return formattedPrice; }
            set { formattedPrice = value; }
        }

        /// <summary>
        /// Each entry's Item is looked up through ItemManager on every iteration, so this assumes
        /// every ItemId resolves to a loaded Item; a new list is returned on each call.
        /// </summary>
        public List<BundleItem> GetAllItemsByItemType(string itemType)
        {
            List<BundleItem> ret = new List<BundleItem>();

            foreach (BundleItem item in BundleItems)
            {
                if (item.Item.Type == itemType)
                    ret.Add(item);
            }

            return ret;
        }

        /// <summary>
        /// Example: a base entry of 100 and a bonus entry of 20, both for items of type
        /// PremiumCurrency, give 120 for that type.
        /// </summary>
        public int GetTotalQuantityByItemType(string itemType)
        {
            int total = 0;

            foreach (BundleItem item in BundleItems)
            {
                if (item.Item.Type == itemType)
                    total += item.Quantity;
            }

            return total;
        }

        /// <summary>
        /// Unlike the item-type totals, this reads the base/bonus kind stored on each entry and
        /// needs no ItemManager lookup; with the example above, Bonus gives 20 and Base gives 100.
        /// </summary>
        public int GetTotalQuantityByBundleItemType(BundleItem.BundleItemTypes bundleItemType)
        {
            int total = 0;

            foreach (BundleItem item in BundleItems)
            {
                if (item.BundleItemType == bundleItemType)
                    total += item.Quantity;
            }

            return total;
        }

        /// <summary>
        /// Comparison for List.Sort: a lower Priority sorts first, so priorities 1, 5, 3 are
        /// ordered 1, 3, 5.
        /// </summary>
        public static int PrioritySort(Bundle a, Bundle b)
        {
            if (a.Priority < b.Priority)
                return -1;
            else if (a.Priority == b.Priority)
                return 0;
            return 1;
        }

        /// <summary>
        /// Lists the bundle's entries after its own fields; the Samsung, Amazon and GS IDs and
        /// prices are not printed.
        /// </summary>
        public override string ToString()
        {
            string ret = "[Bundle]";
            ret += "\nId: " + Id;
            ret += "\niOSProductId: " + iOSProductId;
            ret += "\niOSCostInCents: " + iOSCostInCents;
            ret += "\nAndroidProductId: " + AndroidProductId;
            ret += "\nAndroidCostInCents: " + AndroidCostInCents;
            ret += "\nActive: " + Active.ToString();
            ret += "\nShowInStore: " + ShowInStore.ToString();
            ret += "\nOneTimeOnly: " + OneTimeOnly.ToString();
            ret += "\nDurable: " + Durable.ToString();
            ret += "\nNonSaleBundleId: " + NonSaleBundleId;
            ret += "\nBundlePurchaseDependencies: " + BundlePurchaseDependencies;
            ret += "\nPriority: " + Priority.ToString();
            ret += "\nType: " + Type;
            ret += "\nDisplayNameId: " + DisplayNameId;
            ret += "\nDisplayDescriptionId: " + DisplayDescriptionId;
            ret += "\nImage Path: " + ImagePath;

            foreach (BundleItem bundleItem in BundleItems)
            {
                ret += "\n" + bundleItem.ToString();
            }

            return ret;
        }

        /// <summary>
        /// One line of a bundle: an item ID and a quantity, plus whether that quantity counts as a
        /// base or a bonus amount.
        /// </summary>
        public class BundleItem
        {
            private const string LOG_CATEGORY = "Bundle Item";

            [SerializeJSON("bundleid")]
            public readonly string BundleId;

            [SerializeJSON("itemid")]
            public readonly string ItemId;

            [SerializeJSON("quantity")]
            public readonly int Quantity;

            [SerializeJSON("displaybonuspercentage")]
            public readonly string DisplayBonusPercentage;

            private BundleItemTypes bundleItemType;

            public BundleItem()
            {

            }

            /// <summary>
            /// The base/bonus kind is a private field with no JSON attribute, so it is read
            /// separately from the "type" key and falls back to Base when that key is absent;
            /// failures are logged and yield null.
            /// </summary>
            public static BundleItem Deserialize(JSONObject json)
            {
                try
                {
                    BundleItem ret = new BundleItem();
                    JSONSerializer.Deserialize(json, ret);

                    ret.bundleItemType = JSONUtils.Enum<BundleItemTypes>(json, "type", BundleItemTypes.Base);

                    return ret;
                }
                catch (Exception ex)
                {
                    Logger.LogError(LOG_CATEGORY, ex.Message);
                }

                return null;
            }

            /// <summary>
            /// Resolved through ItemManager on every access rather than stored, so it reflects
            /// whatever the manager holds at call time.
            /// </summary>
            public Item Item
            {
                get
                {
                    return Shared.Managers.ItemManager.FindItem(ItemId);
                }
            }

            public BundleItemTypes BundleItemType
            {
                get { return bundleItemType; }
            }

            public override string ToString()
            {
                string ret = "[BundleItem]";
                ret += "\nBundle Id: " + BundleId;
                ret += "\nItem Id: " + ItemId;
                ret += "\nQuantity: " + Quantity.ToString();
                ret += "\nDisplay Bonus Percentage: " + DisplayBonusPercentage;
                ret += "\nBundle Item Type: " + bundleItemType.ToString();
                return ret;
            }

            public enum BundleItemTypes
            {
                Base,
                Bonus
            }
        }
	}
}
