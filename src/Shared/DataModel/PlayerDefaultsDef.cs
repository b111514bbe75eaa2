/*
 * Reads the player's starting values from a server JSON object. The first element of its
 * "Defaults" array supplies the currencies, XP and inventory limit, which are stored as strings
 * and parsed to integers, with a fallback when parsing fails. The deck count is read directly as
 * an integer. Every other top-level key is treated as a company definition, and only those that
 * report IsValid are kept in AvailablePlayerCompanies.
 */
using Core;
using Poker.Shared.DataModel;
using System.Collections.Generic;

namespace Poker.Shared.DataModel
{
    public class PlayerDefaultsDef
    {
        public readonly int SoftCurrency;
        public readonly int HardCurrency;
        public readonly int SocialCurrency;
        public readonly int XP;
        public readonly int InventoryLimit;
        public readonly int DeckCount;
        public readonly List<PlayerCompanyDef> AvailablePlayerCompanies = new List<PlayerCompanyDef>();
        public static string LOG_CATEGORY = "Player Defaults";

        public PlayerDefaultsDef(JSONObject data)
        {
            // The "Defaults" field must be present with at least one element; only the first
            // element is read.
            JSONObject defaultData = data.GetField("Defaults").list[0];

            // A failed TryParse already sets the out value to 0; the else branch sets the same
            // value explicitly.
            if (int.TryParse(JSONUtils.GetString(defaultData, "softcurrency", "0"), out SoftCurrency))
            {
            }
            else
            {
                SoftCurrency = 0;
            }

            if (int.TryParse(JSONUtils.GetString(defaultData, "hardcurrency", "0"), out HardCurrency))
            {
            }
            else
            {
                HardCurrency = 0;
            }

            if (int.TryParse(JSONUtils.GetString(defaultData, "socialcurrency", "0"), out SocialCurrency))
            {
            }
            else
            {
                SocialCurrency = 0;
            }

            if (int.TryParse(JSONUtils.GetString(defaultData, "xp", "0"), out XP))
            {
            }
            else
            {
                XP = 0;
            }

            // Unlike the other fields, the fallback here is 40, both when the key is missing and
            // when its text does not parse, e.g. "abc" gives 40.
            if (int.TryParse(JSONUtils.GetString(defaultData, "inventorylimit", "40"), out InventoryLimit))
            {
            }
            else
            {
                InventoryLimit = 40;
            }

            // Read as an integer rather than parsed from a string, with 5 used when the key is
            // missing.
            DeckCount = JSONUtils.Integer(defaultData, "playerdeckcount", 5);

            foreach (string key in data.keys)
            {
                if (key != "Defaults")
                {
                    JSONObject defData = data.GetField(key);

                    PlayerCompanyDef companyDef = new PlayerCompanyDef(key, defData);

                    // Definitions that fail IsValid are dropped without notice.
                    if (companyDef.IsValid())
                    {
                        AvailablePlayerCompanies.Add(companyDef);
                    }
                }
            }
        }
    }
}
