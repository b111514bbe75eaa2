/*
 * Holds one unit key and its portrait, small portrait and full art asset ids. The JSON constructor
 * defaults any missing field to an empty string.
 */
using System;
using Core;
using JSON = Core.JSON.SerializeJSON;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    [Serializable]
    public class UnitAssetDef
    {
        public string Key;
        public string PortraitAssetId;
        public string PortraitSmallAssetId;
        public string FullAssetId;

        public UnitAssetDef()
        {

        }

        public UnitAssetDef(JSONObject jsonObject)
        {
            Key = JSONUtils.String(jsonObject, "unitassetkey", string.Empty);
            PortraitAssetId = JSONUtils.String(jsonObject, "portraitassetid", string.Empty);
            PortraitSmallAssetId = JSONUtils.String(jsonObject, "portraitsmallassetid", string.Empty);
            FullAssetId = JSONUtils.String(jsonObject, "fullassetid", string.Empty);
        }

        public override string ToString()
        {
            // The output leaves out PortraitSmallAssetId.
            return "Unit Asset Def: '" + Key + ", portrait: " + PortraitAssetId + ", full: " + FullAssetId;
        }
    }
}
