/*
 * Holds one item definition loaded from JSON: its ID, its type string and its display text IDs.
 * Bundle entries refer to items by Id, and Bundle's totals compare Type against strings such as
 * the two type constants here.
 */
using System;
using Core;
using Core.JSON;

namespace Poker.Shared.DataModel
{
	public class Item
	{
        private const string LOG_CATEGORY = "Item";

        public const string ITEM_TYPE_PREMIUM_CURRENCY = "PremiumCurrency";
        public const string ITEM_TYPE_INITIAL_CHIP_DELTA = "InitialChipDelta";

        [SerializeJSON("id")]
        public string Id;

        [SerializeJSON("type")]
        public string Type;

        [SerializeJSON("displaynameid")]
        public readonly string DisplayNameId;

        [SerializeJSON("displaydescriptionid")]
        public readonly string DisplayDescriptionId;

        public Item()
        {
        }
        
        // Functions

        public static Item Deserialize(JSONObject json)
        {
            try
            {
                Item ret = new Item();
                JSONSerializer.Deserialize(json, ret);
                return ret;
            }
            catch (Exception ex)
            {
                Logger.LogError(LOG_CATEGORY, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Prints every field; nothing is resolved or looked up.
        /// </summary>
        public override string ToString()
        {
            string ret = "[Item]";
            ret += "\nId: " + Id;
            ret += "\nType: " + Type;
            ret += "\nDisplayNameId: " + DisplayNameId;
            ret += "\nDisplayDescriptionId: " + DisplayDescriptionId;
            return ret;
        }
	}
}
