/*
 * Holds an intro type id and the asset key of its effect action, read from a data object.
 */
using System;
using Core;
using JSON = Core.JSON.SerializeJSON;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    [Serializable]
    public class UnitIntroTypeDef
    {
        public const string LOG_CATEGORY = "Unit Intro Type Def";

        [SerializeField]
        public string Id;
        [SerializeField]
        public string FXActionAssetKey;

        public UnitIntroTypeDef()
        {

        }

        public UnitIntroTypeDef(JSONObject json)
        {
            Id = JSONUtils.String(json, "id", String.Empty);
            // An empty id is only logged, and the object is still built with an empty Id.
            if (String.IsNullOrEmpty(Id))
            {
                Core.Logger.LogError("ID was null or empty!");
            }
            FXActionAssetKey = JSONUtils.String(json, "fxactionassetkey", String.Empty);
        }
    }
}
