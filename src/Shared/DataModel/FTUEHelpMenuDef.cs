/*
 * Describes one help menu: its id, where in the game it appears, its title string and the panels
 * it shows. InitFromJSON reads only the menu's own row. Panels is attached afterwards by
 * FTUEManifest, already sorted by panel Index, and PanelAssetKeys derives the asset list from it.
 */
using Core;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    [System.Serializable]
    public class FTUEHelpMenuDef : IJSONInitializable
    {
        public enum Locations
        {
            Battle,
            DeckManagement,
            FortressManagement,
            Promotion,
            Sell,
            Upgrade
        }

        [SerializeField] public string Id = null;
        [SerializeField] public bool Enabled;
        [SerializeField] public Locations Location;
        [SerializeField] public string TitleStringId = null;
        /// <summary>
        /// Holds disabled panels too; InitFromJSON leaves it unset.
        /// </summary>
        [SerializeField] public FTUEHelpMenuPanelDef[] Panels;

        /// <summary>
        /// Builds a new list on every read, keeping Panels order and skipping disabled panels, so
        /// the result can be shorter than Panels.
        /// </summary>
        public StringList PanelAssetKeys
        {
            get
            {
                StringList result = new StringList();
                foreach (FTUEHelpMenuPanelDef panelDef in Panels)
                {
                    if (panelDef.Enabled)
                    {
                        result.Add(panelDef.AssetKey);
                    }
                }
                return result;
            }
        }

        public void InitFromJSON(JSONObject srcJson)
        {
            Id = JSONUtils.String(srcJson, "menuid", string.Empty);
            Enabled = JSONUtils.Boolean(srcJson, "enabled", false);
            // Battle is the default passed in when the location column is absent.
            Location = JSONUtils.Enum(srcJson, "location", Locations.Battle);
            TitleStringId = JSONUtils.String(srcJson, "titlestringid", string.Empty);
        }

        public override string ToString()
        {
            string str = "[FTUEHelpMenuDef]";
            str += "\nId: " + Id;
            str += "\nEnabled: " + Enabled.ToString();
            str += "\nLocation: " + Location.ToString();
            str += "\nPanels:";
            foreach (FTUEHelpMenuPanelDef panelDef in Panels)
            {
                str += panelDef.ToString();
            }
            return str;
        }
    }
}
