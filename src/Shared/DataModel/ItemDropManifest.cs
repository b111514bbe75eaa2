/*
 * Loads all item drop rows from the first JSON object of the bundle, accepting the drop report
 * sheet under its name with or without a .csv suffix.
 */
using System;
using System.Collections.Generic;
using Core;

namespace Poker.Shared.DataModel
{
    [Serializable]
    public class ItemDropManifest : BundleObject
    {
        public const string PATH = "Data/ItemDropManifest";
        public ItemDropDef[] ItemDropDefs;

        public override void Init(List<JSONObject> jsonObjects)
        {
            if (jsonObjects[0].HasField("RuntimeDropReport.csv"))
            {
                LoadItems(jsonObjects[0], "RuntimeDropReport.csv", ref ItemDropDefs);
            }
            else
            {
                LoadItems(jsonObjects[0], "RuntimeDropReport", ref ItemDropDefs);
            }
        }
    }
}
