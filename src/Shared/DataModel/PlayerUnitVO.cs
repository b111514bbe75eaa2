/*
 * Models one owned card as an id plus an XP total, with its level, stats text and definition all
 * derived from that XP and the card's unit id. The definition is looked up by unit id on first use
 * and cached until the unit id changes. Static comparers order cards, or groups of cards, by cost,
 * stats, level or upgrade XP. Cards that are not equippable always sort after equippable ones, and
 * ties fall back to affinity and then unit id. The nested UpgradeStats previews an upgrade by
 * raising the card's XP for a moment, reading the new stats, and then taking the XP back off.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.EventManager;
using JSON = Core.JSON.SerializeJSON;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    public sealed class PlayerUnitVO : BaseUnitVO
    {
        #region Public Functions
        public PlayerUnitVO()
        {
        }

        /// <summary>
        /// XP starts at the definition's StartingXP. Reading PlayerUnitDef here resolves the
        /// definition at once, so an unknown unit id throws during construction.
        /// </summary>
        public PlayerUnitVO(string id, string unitId)
            : base(unitId)
        {
            Id = id;
            xp = PlayerUnitDef.StartingXP;
        }

        public PlayerUnitVO(string id, string unitId, int xp)
            : base(unitId)
        {
            Id = id;
            this.xp = xp;
        }

        /// <summary>
        /// Copies only Id, UnitId and xp. The cached definition is not carried over, so the copy
        /// looks it up again on first use.
        /// </summary>
        public PlayerUnitVO Clone()
        {
            return new PlayerUnitVO(Id, UnitId, xp);
        }

		/// <summary>
		/// Accepts any value without bounds. Level and every value derived from it follow the new
		/// XP on their next read.
		/// </summary>
		public void SetXP(int xp)
		{
			this.xp = xp;
		}

		/// <summary>
		/// Levels below 1 are raised to 1. XP is then set to the lowest XP of that level, so Level
		/// reads back at the start of that level with no progress into it.
		/// </summary>
		public void SetLevel(int level)
		{
			int capped = Mathf.Max(level, 1);
			xp = PlayerUnitDef.GetMinXPFromLevel(capped);
		}
        /// <summary>
        /// The cached definition must be cleared before SetLevel runs. SetLevel reads
        /// PlayerUnitDef, and without the clear it would compute XP from the old unit's curve.
        /// </summary>
        public void ChangeUnit(string newUnitId, int level)
        {
            UnitId = newUnitId;
            playerUnitDef = null;
            SetLevel(level);
        }

        /// <summary>
        /// Keeps the current XP, so Level is recomputed from the same XP on the new unit's curve.
        /// </summary>
        public void ChangeUnit(string newUnitId)
        {
            UnitId = newUnitId;
            playerUnitDef = null;
        }

        /// <summary>
        /// Builds a new range on every read, taking the bounds from the level that the current XP
        /// gives.
        /// </summary>
        public RangedAttribute CurrentLevelXPRange
        {
            get { return new RangedAttribute("CurrentLevelXPRange", PlayerUnitDef.GetMinXPFromLevel(Level), PlayerUnitDef.GetMaxXPFromLevel(Level)); }
        }

        /// <summary>
        /// Gives the fraction of the way through the current level. For example, a range of 100 to
        /// 200 with 150 XP returns 0.5. A level whose min and max are equal returns 1 so that it
        /// never divides by zero.
        /// </summary>
        public float GetPercentageOfXPRange()
        {
            RangedAttribute levelXpRange = CurrentLevelXPRange;

            if(levelXpRange.Min == levelXpRange.Max)
            {
                return 1f;
            }

            return (XP - levelXpRange.Min) / (levelXpRange.Max - levelXpRange.Min);
        }
        #endregion

        #region Compare Helper Functions
        /// <summary>
        /// Plain ordinal-style string comparison of unit ids, used as the last tie-breaker by the
        /// other comparers.
        /// </summary>
        public static int SortOnId(PlayerUnitVO a, PlayerUnitVO b)
        {
            return string.Compare(a.unitId, b.unitId);
        }

        /// <summary>
        /// Orders from highest cost to lowest. Equal costs fall back to affinity and then unit id,
        /// so the order stays stable for distinct ids.
        /// </summary>
        public static int SortOnCost(PlayerUnitVO a, PlayerUnitVO b)
        {
            int sortValue;
            if(TrySortEquippable(a, b, out sortValue))
            {
                return sortValue;
            }

            int value =
                a.PlayerUnitDef.Cost > b.PlayerUnitDef.Cost ? -1 :
                a.PlayerUnitDef.Cost == b.PlayerUnitDef.Cost ? SortOnAffinity(a, b) : 1;

            return value != 0 ? value : SortOnId(a, b);
        }

        /// <summary>
        /// Orders by the XP a card would give if used as scrap, highest first. Unlike the other
        /// stat comparers, it does not push non-equippable cards to the end.
        /// </summary>
        public static int SortOnUpgradeXP(PlayerUnitVO a, PlayerUnitVO b)
        {
            int aXP = UnitManager.GetGeneratedXP(a.PlayerUnitDef.SalvageCurveId, a.Level, a.PlayerUnitDef.Tier);
            int bXP = UnitManager.GetGeneratedXP(b.PlayerUnitDef.SalvageCurveId, b.Level, b.PlayerUnitDef.Tier);
            int value =
                aXP > bXP ? -1 :
                aXP == bXP ? SortOnAffinity(a, b) : 1;

            return value != 0 ? value : SortOnId(a, b);
        }

        public static int SortOnAttack(PlayerUnitVO a, PlayerUnitVO b)
        {
            int sortValue;
            if(TrySortEquippable(a, b, out sortValue))
            {
                return sortValue;
            }

            int value = a.Attack > b.Attack ? -1 :
                a.Attack == b.Attack ? SortOnAffinity(a, b) : 1;

            return value != 0 ? value : SortOnId(a, b);
        }

        public static int SortOnLevel(PlayerUnitVO a, PlayerUnitVO b)
        {
            int sortValue;
            if(TrySortEquippable(a, b, out sortValue))
            {
                return sortValue;
            }

            int value = a.Level > b.Level ? -1 :
                a.Level == b.Level ? SortOnAffinity(a, b) : 1;

            return value != 0 ? value : SortOnId(a, b);
        }

        public static int SortOnHP(PlayerUnitVO a, PlayerUnitVO b)
        {
            int sortValue;
            if(TrySortEquippable(a, b, out sortValue))
            {
                return sortValue;
            }

            int value = a.HP > b.HP ? -1 :
                a.HP == b.HP ? SortOnAffinity(a, b) : 1;

            return value != 0 ? value : SortOnId(a, b);
        }

        public static int SortOnDefense(PlayerUnitVO a, PlayerUnitVO b)
        {
            int sortValue;
            if(TrySortEquippable(a, b, out sortValue))
            {
                return sortValue;
            }

            int value = a.Defense > b.Defense ? -1 :
                a.Defense == b.Defense ? SortOnAffinity(a, b) : 1;

            return value != 0 ? value : SortOnId(a, b);
        }

        public static int SortOnRecovery(PlayerUnitVO a, PlayerUnitVO b)
        {
            int sortValue;
            if(TrySortEquippable(a, b, out sortValue))
            {
                return sortValue;
            }

            int value = a.Recovery > b.Recovery ? -1 :
                a.Recovery == b.Recovery ? SortOnAffinity(a, b) : 1;

            return value != 0 ? value : SortOnId(a, b);
        }

        /// <summary>
        /// Sorts in descending order of the affinity group's numeric value. It returns 0 only when
        /// the groups are equal, which lets callers fall through to the unit id.
        /// </summary>
        public static int SortOnAffinity(PlayerUnitVO a, PlayerUnitVO b)
        {
            return (int)a.UnitDef.AffinityGroup > (int)b.UnitDef.AffinityGroup ? -1 :
                a.UnitDef.AffinityGroup == b.UnitDef.AffinityGroup ? 0 : 1;
        }

        /// <summary>
        /// Returns true when equippability alone decides the order. Non-equippable cards always go
        /// after equippable ones, and two non-equippable cards are ordered by affinity and then id.
        /// It returns false only when both cards are equippable, so the caller goes on to compare
        /// the stat.
        /// </summary>
        private static bool TrySortEquippable(PlayerUnitVO a, PlayerUnitVO b, out int sortValue)
        {
            if(!a.PlayerUnitDef.Equipable && !b.PlayerUnitDef.Equipable)
            {
                sortValue = SortOnAffinity(a, b);
                sortValue = sortValue != 0 ? sortValue : SortOnId(a, b);
                return true;
            }

            if(!a.PlayerUnitDef.Equipable)
            {
                sortValue = 1;
                return true;
            }
            else if(!b.PlayerUnitDef.Equipable)
            {
                sortValue = -1;
                return true;
            }

            sortValue = 0;
            return false;
        }

        /// <summary>
        /// Empty lists always sort last. Otherwise only each list's first card is compared, so the
        /// result stands for the whole group only if that first card is representative.
        /// </summary>
        public static int SortListsOnCost(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            return SortOnCost(a[0], b[0]);
        }

        public static int SortListsOnAttack(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            return SortOnAttack(a[0], b[0]);
        }

        public static int SortListsOnLevel(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            return SortOnLevel(a[0], b[0]);
        }

        public static int SortListsOnHP(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            return SortOnHP(a[0], b[0]);
        }

        public static int SortListsOnDefense(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            return SortOnDefense(a[0], b[0]);
        }

        public static int SortListsOnRecovery(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            return SortOnRecovery(a[0], b[0]);
        }

        public static int SortListsOnUpgradeXP(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            return SortOnUpgradeXP(a[0], b[0]);
        }

        // Parses through the unit list and places the units into lists based on AffinityGroup.
        // The end result of this call is a list of PlayerUnitVO.List.  Each item in the resulting
        // list is a list of PlayerUnitVO's that share an affinity.
        public static List<PlayerUnitVO.List> SplitByAffinity(PlayerUnitVO.List units)
        {
            Dictionary<AffinityGroups, PlayerUnitVO.List> unitDictionary = new Dictionary<AffinityGroups, PlayerUnitVO.List>();

            foreach(PlayerUnitVO unit in units)
            {
                PlayerUnitVO.List unitList;
                if(unitDictionary.TryGetValue(unit.UnitDef.AffinityGroup, out unitList))
                {
                    unitList.Add(unit);
                }
                else
                {
                    unitDictionary.Add(unit.UnitDef.AffinityGroup, new PlayerUnitVO.List() { unit });
                }
            }

            // The groups keep the order in which units appeared in the input, and an empty input
            // returns an empty list.
            List<PlayerUnitVO.List> unitListList = new List<PlayerUnitVO.List>();
            foreach(AffinityGroups key in unitDictionary.Keys)
            {
                unitListList.Add(unitDictionary[key]);
            }

            // Sort based on affinity
            unitListList.Sort(SortListsOnAffinity);

            return unitListList;
        }

        /// <summary>
        /// Unlike SortOnAffinity, this sorts the groups in ascending affinity value. Empty lists go
        /// last.
        /// </summary>
        private static int SortListsOnAffinity(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            return (int)a[0].UnitDef.AffinityGroup < (int)b[0].UnitDef.AffinityGroup ? -1 :
                  a[0].UnitDef.AffinityGroup == b[0].UnitDef.AffinityGroup ? 0 : 1;
        }


        /// <summary>
        /// Works like SplitByAffinity but is keyed by the UnitClass string. Each group keeps the
        /// input order, and the groups are then put in string order by class.
        /// </summary>
        public static List<PlayerUnitVO.List> SplitByClass(PlayerUnitVO.List units)
        {
            //Create a Dictionary of lists keyed by UnitClass
            var unitDictionary = new Dictionary<string, PlayerUnitVO.List>();

            foreach(PlayerUnitVO unit in units)
            {
                PlayerUnitVO.List unitList;
                if(unitDictionary.TryGetValue(unit.UnitDef.UnitClass, out unitList))
                {
                    unitList.Add(unit);
                }
                else
                {
                    unitDictionary.Add(unit.UnitDef.UnitClass, new PlayerUnitVO.List() { unit });
                }
            }

            //Turn the Dictionary into a List of Lists
            var unitListList = new List<PlayerUnitVO.List>();
            foreach(string key in unitDictionary.Keys)
            {
                unitListList.Add(unitDictionary[key]);
            }

            // Sort based on Class
            unitListList.Sort(SortListsOnClass);

            return unitListList;
        }

        private static int SortListsOnClass(PlayerUnitVO.List a, PlayerUnitVO.List b)
        {
            if(a.Count == 0)
                return 1;

            if(b.Count == 0)
                return -1;

            // string.CompareTo is culture-sensitive, so the order of the groups can depend on the
            // current culture.
            return (a[0].UnitDef.UnitClass.CompareTo(b[0].UnitDef.UnitClass));
        }
        #endregion

        #region String Properties
        /// <summary>
        /// Cards that are not equippable show the localized "not applicable" abbreviation instead
        /// of a stat. The same rule applies to the other stat strings below.
        /// </summary>
        public override string AttackString
        {
            get { return PlayerUnitDef.Equipable ? base.AttackString : Localization.Get("non_applicable_abbrev"); }
        }

        public override string DefenseString
        {
            get { return PlayerUnitDef.Equipable ? base.DefenseString : Localization.Get("non_applicable_abbrev"); }
        }

        public override string RecoveryString
        {
            get { return PlayerUnitDef.Equipable ? base.RecoveryString : Localization.Get("non_applicable_abbrev"); }
        }

        public override string HPString
        {
            get { return PlayerUnitDef.Equipable ? base.HPString : Localization.Get("non_applicable_abbrev"); }
        }

        public string CostString
        {
            get { return PlayerUnitDef.Equipable ? PlayerUnitDef.Cost.ToString() : Localization.Get("non_applicable_abbrev"); }
        }

        public string UpgradeXPString
        {
            get { return UnitManager.GetGeneratedXP(PlayerUnitDef.SalvageCurveId, Level, PlayerUnitDef.Tier).ToString(); }
        }

        /// <summary>
        /// Every stat is added with 0 as its second value. The critical-hit entries come from
        /// GameSettings, with 0.01 and 2 passed as the default arguments. The affinity boost is
        /// fixed at 1.
        /// </summary>
        public BattleStatContainer CreateBattleStatContainer()
        {
            BattleStatContainer container = new BattleStatContainer();

            container.AddBattleStat("ATK", (float)Attack, 0f);
            container.AddBattleStat("HP", (float)HP, 0f);
            container.AddBattleStat("DEF", (float)Defense, 0f);
            container.AddBattleStat("RCV", (float)Recovery, 0f);
            container.AddBattleStat("CRIT_CHANCE",
                GameSettings.GetFloat("CriticalHit", "base_percentage", 0.01f), 0f);
            container.AddBattleStat("CRIT_DAMAGE",
                GameSettings.GetFloat("CriticalHit", "critical_hit_multiplier", 2f), 0f);
            container.AddBattleStat("AFFINITY_BOOST_MULTIPLIER", 1f, 0f);
            return container;
        }
        #endregion

        #region Properties
        public int XP
        {
            get { return xp; }
        }

        public string XPString
        {
            get { return XP.ToString(); }
        }

        /// <summary>
        /// Caps the displayed XP at the level's max, so 250 XP in a 100 to 200 range shows as 200
        /// of 200.
        /// </summary>
        public string XPPercentageString
        {
            get
            {
                string xpText = Math.Min(xp, (int)CurrentLevelXPRange.Max).ToString();

                return Localization.Get("percentage",
                    new StringList() { xpText, CurrentLevelXPRange.Max.ToString() });
            }
        }

        [JSON]
        public readonly string Id;

        /// <summary>
        /// Recomputed from XP on every read and never cached. UpgradeStats depends on this when it
        /// adjusts XP and reads the level again.
        /// </summary>
        public override int Level
        {
            get { return PlayerUnitDef.GetLevelFromXP(XP); }
        }

        [JSON]
        private int xp;

        public override BaseUnitDef UnitDef
        {
            get { return PlayerUnitDef; }
        }

        /// <summary>
        /// Ultra-rare and extremely-rare ids share one cue. Any rarity id not listed, including
        /// common, falls to the default cue.
        /// </summary>
        public string RevealAudioQueue
        {
            get
            {
                switch (this.PlayerUnitDef.RarityNameId)
                {
                case "rid_promo_ultrarare":
                case "rid_hero_ultrarare":
                    return "ID_CARD_REVEAL_ULTRA_RARE";
                case "rid_hero_extremelyrare":
                case "rid_promo_extremelyrare":
                    return "ID_CARD_REVEAL_ULTRA_RARE";
                case "rid_hero_veryrare":
                case "rid_promo_veryrare":
                    return "ID_CARD_REVEAL_VERY_RARE";
                case "rid_hero_rare":
                case "rid_promo_rare":
                    return "ID_CARD_REVEAL_RARE";
                case "rid_promo_common":
                case "rid_hero_common":
                default:
                    return "ID_CARD_REVEAL";
                }
            }
        }

        /// <summary>
        /// Resolves the definition lazily and caches it. When the lookup fails it throws and leaves
        /// the cache null, so the next read tries the lookup again.
        /// </summary>
        public PlayerUnitDef PlayerUnitDef
        {
            get
            {
                if (playerUnitDef == null)
                {
                    playerUnitDef = UnitManager.GetPlayerUnitDef(UnitId);

                    if (playerUnitDef == null)
                    {
                        throw new Exception("PlayerUnitDef is null: " +  UnitId);
                    }
                }

                return playerUnitDef;
            }
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            return string.Format("[PlayerUnitModel: UnitId={0}]", UnitId);
        }
        #endregion

        #region Moved from PlayerUnitModel

        private PlayerUnitDef playerUnitDef;

        /// <summary>
        /// The id "uEmpty" marks a placeholder card rather than an owned one.
        /// </summary>
        public bool IsEmpty
        {
            get { return Id == "uEmpty";}
        }

        public bool IsMaxLevel
        {
            // Requires an exact match with MaxLevel, so a level above MaxLevel does not count as
            // max.
            get { return Level == PlayerUnitDef.MaxLevel; }
        }

        /// <summary>
        /// Finds the promotion for this card's PromotionTargetUnitID and returns false if none
        /// exists. It then counts how many of each card id the material list requires; the list [a,
        /// a, b] gives a:2 and b:1. The result is true only if the inventory holds at least that
        /// many units of every id.
        /// </summary>
        public bool HasAllRequiredPromoMaterials
        {
            get
            {
                FieldPromotionDef fieldPromotionDef = FieldPromotionManager.GetFieldPromotionDef(PlayerUnitDef.PromotionTargetUnitID);
                if (fieldPromotionDef == null)
                {
                    return false;
                }
                StringIntegerMap cardsInHand = new StringIntegerMap();
                for(int i=0; i < fieldPromotionDef.MaterialList.Count; i++)
                {
                    string requiredCardID = fieldPromotionDef.MaterialList[i];
                    if(!cardsInHand.ContainsKey(requiredCardID))
                    {
                        cardsInHand.Add(requiredCardID, 1);
                    }
                    else
                    {
                        cardsInHand[requiredCardID]++;
                    }
                }

                foreach(string key in cardsInHand.Keys)
                {
                    PlayerUnitVO.List cardUnits = PlayerModel.Instance.Inventory.GetUnits(key);
                    int unitCount = cardUnits.Count;
                    if (unitCount < cardsInHand[key])
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool IsReadyToPromote
        {
            get
            {
                return HasAllRequiredPromoMaterials && IsMaxLevel;
            }
        }

        /// <summary>
        /// Compares the class in lowercase, so "Promotion" and "PROMOTION" both match.
        /// </summary>
        public bool IsPromoMaterial
        {
            get { return UnitDef.UnitClass.ToLower() == "promotion"; }
        }

        public class List : System.Collections.Generic.List<PlayerUnitVO>
        {

            public List()
            {
            }

            // Summary:
            //     Initializes a new instance of the System.Collections.Generic.List<T> class that
            //     is empty and has the specified initial capacity.
            //
            // Parameters:
            //   capacity:
            //     The number of elements that the new list can initially store.
            //
            // Exceptions:
            //   System.ArgumentOutOfRangeException:
            //     capacity is less than 0.
            public List(int capacity) : base(capacity) { }
            //
            // Summary:
            //     Initializes a new instance of the System.Collections.Generic.List<T> class that
            //     contains elements copied from the specified collection and has sufficient capacity
            //     to accommodate the number of elements copied.
            //
            // Parameters:
            //   collection:
            //     The collection whose elements are copied to the new list.
            //
            // Exceptions:
            //   System.ArgumentNullException:
            //     collection is null.
            public List(IEnumerable<PlayerUnitVO> other) : base(other) { }

            /// <summary>
            /// Hides the base FindAll so that callers get this list type back. The result list is
            /// sized to the source count up front, and matches keep their source order.
            /// </summary>
            public PlayerUnitVO.List FindAll(Predicate<PlayerUnitVO> match)
            {
                PlayerUnitVO.List found = new PlayerUnitVO.List(this.Count);

                for(int i = 0; i < this.Count; i++)
                {
                    if(match(this[i]))
                    {
                        found.Add(this[i]);
                    }
                }
                return found;
            }
        }
        #endregion

        #region Upgrade Stats
        /// <summary>
        /// Filled in by Recalculate as a preview. The fields describe the result of feeding the
        /// given scrap cards into the target card, without changing either.
        /// </summary>
        public class UpgradeStats
        {
            public int BaseXPDelta;
            public int TotalXPDelta;
            public int AffinityXPBonus;
            public int AttackDelta;
            public int DefenseDelta;
            public int HPDelta;
            public int RecoveryDelta;
            public int NewLevel;
            public int Cost;
            public int ScrapCount;
            public float UpgradeMultiplier = 0.05f;
            public string UpgradeTextId = "Great!";

            /// <summary>
            /// Null entries in the scrap list are skipped and are not counted in ScrapCount.
            /// </summary>
            public void Recalculate(PlayerUnitVO upgradeUnit, PlayerUnitVO.List upgradeScrapUnits)
            {
                float baseXPDelta = 0f;
                float calculatedAffinityBonus = 0f;
                ScrapCount = 0;

                foreach(PlayerUnitVO scrapUnit in upgradeScrapUnits)
                {
                    if (scrapUnit == null)
                        continue;

                    // A scrap card earns the bonus only when the target has an affinity other than
                    // None and the scrap's affinity matches it.
                    float affinityXPScrapBonus = (upgradeUnit.UnitDef.AffinityGroup != AffinityGroups.None && scrapUnit.UnitDef.AffinityGroup == upgradeUnit.UnitDef.AffinityGroup) ?
                        GameSettings.GetFloat("UnitManagement", "unit_upgrade_affinity_bonus_percentage", 0f) : 0f;
                    float generatedXP = UnitManager.GetGeneratedXP(scrapUnit.PlayerUnitDef.SalvageCurveId, scrapUnit.Level, scrapUnit.PlayerUnitDef.Tier);
                    calculatedAffinityBonus += (generatedXP * affinityXPScrapBonus);
                    baseXPDelta += generatedXP;
                    ++ScrapCount;
                }

                // Both totals are rounded up separately. For example, scrap worth 100 (matching)
                // and 50 (not matching) with a 0.2 bonus give BaseXPDelta 150, AffinityXPBonus 20
                // and TotalXPDelta 170.
                BaseXPDelta = Mathf.CeilToInt(baseXPDelta);
                AffinityXPBonus = Mathf.CeilToInt(calculatedAffinityBonus);
                TotalXPDelta = BaseXPDelta + AffinityXPBonus;

                // Uses the level before the upgrade. For example, level 5 with 2 scrap cards and a
                // multiplier of 100 costs 1000.
                Cost = upgradeUnit.Level * ScrapCount * GameSettings.GetInt("UnitManagement", "unit_upgrade_cost_multiplier", 100);

                float oldAttack = upgradeUnit.Attack;
                float oldDefense = upgradeUnit.Defense;
                float oldHP = upgradeUnit.HP;
                float oldRecovery = upgradeUnit.Recovery;

                // XP is raised only long enough to read the stats at the new level. It is restored
                // below, so the target card ends unchanged.
                upgradeUnit.xp += TotalXPDelta;

                float attackDelta = upgradeUnit.Attack - oldAttack;
                // Changes within 0.0001 of zero count as 0, and anything else is rounded up, so a
                // change of 2.3 becomes 3.
                AttackDelta = MathUtils.IsEqual(attackDelta, 0f, 0.0001f) ? 0 : Mathf.CeilToInt(attackDelta);

                attackDelta = upgradeUnit.Defense - oldDefense;
                DefenseDelta = MathUtils.IsEqual(attackDelta, 0f, 0.0001f) ? 0 : Mathf.CeilToInt(attackDelta);

                attackDelta = upgradeUnit.HP - oldHP;
                HPDelta = MathUtils.IsEqual(attackDelta, 0f, 0.0001f) ? 0 : Mathf.CeilToInt(attackDelta);

                attackDelta = upgradeUnit.Recovery - oldRecovery;
                RecoveryDelta = MathUtils.IsEqual(attackDelta, 0f, 0.0001f) ? 0 : Mathf.CeilToInt(attackDelta);

                NewLevel = upgradeUnit.Level; // Level is automatically recalculated based on the xp total

                // Must undo exactly the amount added above. Any return added between these two
                // steps would leave the card's XP raised.
                upgradeUnit.xp -= TotalXPDelta;
            }
        }
        #endregion
    }
}
