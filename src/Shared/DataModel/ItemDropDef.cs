/*
 * Describes one source of an item drop: what drops (a unit or promotion material with its id),
 * where it drops (a mission or gacha location) and how rare it is. Each spreadsheet row fills one
 * instance. LocRarityLevel turns the rarity into display text, and RaritySort orders drops by
 * rarity.
 */
using System;
using Core;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    [Serializable]
    public class ItemDropDef : IJSONInitializable
    {
        [Serializable]
        public enum ItemDropTypeEnum
        {
            Unit,
            PromotionMaterial,
            Unknown,
            None
        };

        [Serializable]
        public enum LocationTypeEnum
        {
            Mission,
            Gacha,
            GachaBox,
            Unknown,
            None
        };

        /// <summary>
        /// Declared from rarest to most common, so the numeric order is the rarity order that
        /// RaritySort relies on.
        /// </summary>
        [Serializable]
        public enum RarityLevelEnum
        {
            UltraRare,
            ExtremelyRare,
            VeryRare,
            Rare,
            Uncommon,
            Common,
            VeryCommon,
            Unknown,
            Random,
            None
        };

        [SerializeField] public ItemDropTypeEnum ItemDropType;
        [SerializeField] public string ItemDropId;

        [SerializeField] public string LocationId;
        [SerializeField] public LocationTypeEnum LocationType;

        [SerializeField] public RarityLevelEnum RarityLevel;

        public void InitFromJSON(JSONObject srcJson)
        {
            // Absent columns default to None rather than Unknown.
            ItemDropType = JSONUtils.Enum(srcJson, "itemdroptype", ItemDropTypeEnum.None);
            ItemDropId = JSONUtils.String(srcJson, "itemdropid", string.Empty);

            LocationId = JSONUtils.String(srcJson, "locationid", string.Empty);
            LocationType = JSONUtils.Enum(srcJson, "locationtype", LocationTypeEnum.None);

            RarityLevel = JSONUtils.Enum(srcJson, "raritylevel", RarityLevelEnum.None);
        }

        /// <summary>
        /// Looks up "drop_tag_" plus the lower-cased rarity name, so VeryRare reads the key
        /// drop_tag_veryrare.
        /// </summary>
        public string LocRarityLevel
        {
            get
            {
                return Localization.Get("drop_tag_" + RarityLevel.ToString().ToLower());
            }
        }

        /// <summary>
        /// Ascending by enum value: UltraRare sorts first, VeryCommon after the other named
        /// rarities, then Unknown, Random and None; equal rarities compare as zero.
        /// </summary>
        public static int RaritySort(ItemDropDef a, ItemDropDef b)
        {
            return a.RarityLevel < b.RarityLevel ? -1 : (a.RarityLevel == b.RarityLevel ? 0 : 1);
        }

        public override string ToString()
        {
            string str = "[ItemDropDef]";
            str += "\nItemDropType: " + ItemDropType.ToString();
            str += "\nItemDropId: " + ItemDropId;

            str += "\nLocationType: " + LocationType.ToString();
            str += "\nLocationId: " + LocationId;

            str += "\nRarityLevel: " + RarityLevel.ToString();
            return str;
        }
    }
}
