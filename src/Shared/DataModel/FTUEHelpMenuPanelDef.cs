/*
 * Describes one page of a help menu, read from its own spreadsheet row; MenuId ties it to the
 * FTUEHelpMenuDef whose Id matches, and Index sets its place among that menu's panels.
 */
using Core;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    [System.Serializable]
    public class FTUEHelpMenuPanelDef : IJSONInitializable
    {
        [SerializeField] public string Id = null;
        [SerializeField] public string MenuId = null;
        [SerializeField] public bool Enabled;
        [SerializeField] public int Index;
        /// <summary>
        /// Asset shown for this page; FTUEHelpMenuDef.PanelAssetKeys collects it when the panel is
        /// enabled.
        /// </summary>
        [SerializeField] public string AssetKey = null;

        public void InitFromJSON(JSONObject srcJson)
        {
            Id = JSONUtils.String(srcJson, "panelid", string.Empty);
            MenuId = JSONUtils.String(srcJson, "menuid", string.Empty);
            Enabled = JSONUtils.Boolean(srcJson, "enabled", false);
            Index = JSONUtils.Integer(srcJson, "index", 0);
            AssetKey = JSONUtils.String(srcJson, "assetkey", string.Empty);
        }

        /// <summary>
        /// Ascending order by Index for List.Sort, returning zero for equal indices; panels with
        /// indices 2, 0, 1 sort to 0, 1, 2.
        /// </summary>
        public static int SortOnIndex(FTUEHelpMenuPanelDef a, FTUEHelpMenuPanelDef b)
        {
            return a.Index < b.Index ? -1 : (a.Index == b.Index ? 0 : 1);
        }

        public override string ToString()
        {
            string str = "[FTUEHelpMenuDef]";
            str += "\nId: " + Id;
            str += "\nMenu Id: " + MenuId;
            str += "\nEnabled: " + Enabled.ToString();
            str += "\nIndex: " + Index.ToString();
            str += "\nAsset Key: " + AssetKey;
            return str;
        }
    }
}
