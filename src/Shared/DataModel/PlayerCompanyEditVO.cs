/*
 * Holds an editable view of the player's companies, inventory and a cloned fortress, and answers
 * what an edit screen needs: which units can be swapped in, consumed for an upgrade, promoted or
 * sold, and whether a swap pushes the deck over its cost limit. Every list query starts from the
 * inventory, removes units with the predicate methods of this class, then passes through
 * SortUnits, which filters by affinity and skill and orders by the chosen stat. Sorting uses
 * shared static state: the active sort settings, an index map for tie-breaks and a cache of PvP
 * counterparts. The settings and index map are valid only during one SortUnits call, while the PvP
 * cache lasts until Dispose. Selling, upgrade scrap slots and promotion materials are tracked as
 * separate selections. The static string helpers turn a sort type into localized values and
 * labels.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Poker.Client;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel {

    public class PlayerCompanyEditVO {

        // ----------------------------------------------------------------------------
        // Local fields
        // ----------------------------------------------------------------------------

        private List<PlayerCompanyVO> companies;
        /// <summary>
        /// Index into companies that ActiveCompanyVO reads without a range check, so it must stay
        /// between 0 and companies.Count - 1.
        /// </summary>
        private int activeCompanyIndex;
        private PlayerInventoryVO inventory;

        /// <summary>
        /// Filter and sort settings used by every list query in this class; each SortUnits call
        /// reads them as they are at that moment.
        /// </summary>
        private UnitSortData sortData = new UnitSortData();

        /// <summary>
        /// Selling mode and its selection; a real change of mode through SetSellingActive empties
        /// sellUnits, so a selection never carries over from one selling session to the next.
        /// </summary>
        private bool isSellingActive = false;
        private PlayerUnitVO.List sellUnits = new PlayerUnitVO.List();

        /// <summary>
        /// Unit being upgraded, the fixed five-slot list of units to consume for it, and one reused
        /// stats object that is refreshed on each read of UpgradeStats.
        /// </summary>
        private PlayerUnitVO selectedUpgradeUnit;
        private PlayerUnitVO.List upgradeScrapUnits;
        private PlayerUnitVO.UpgradeStats upgradeStats = new PlayerUnitVO.UpgradeStats();

        /// <summary>
        /// Unit being promoted and its chosen materials; promotionMaterials is created on the first
        /// read of PromotionMaterials.
        /// </summary>
        private PlayerUnitVO selectedPromotionUnit;
        private PlayerUnitVO.List promotionMaterials;
        private bool promotionPutDeckOverCost = false;

        /// <summary>
        /// Set by SetUnit whenever a deck slot changes and cleared only through the RequiresSync
        /// setter.
        /// </summary>
        private bool requiresSync;
        private bool deckEditingEnabled;

        /// <summary>
        /// Copy of the model's fortress built by ResetFortress; it stays null if the model has
        /// none, which makes every fortress check return false.
        /// </summary>
        private FortressVO playerFortressVO;

        /// <summary>
        /// Static sort state shared by all instances. The index map and currentSortData are filled
        /// at the start of SortUnits and emptied at its end so the static comparers can reach them.
        /// pvpUnitMap caches PvP counterparts across calls until Dispose.
        /// </summary>
        private static Dictionary<PlayerUnitVO, int> currentSortIndexMap = new Dictionary<PlayerUnitVO, int>();
        private static Dictionary<PlayerUnitVO, EnemyUnitVO> pvpUnitMap = new Dictionary<PlayerUnitVO, EnemyUnitVO>();
        private static UnitSortData currentSortData;

        /// <summary>
        /// UnitId values marked as viewed during this edit, each recorded at most once.
        /// </summary>
        private StringList newlyViewedUnits = new StringList();


        // ----------------------------------------------------------------------------
        // Public constructor
        // ----------------------------------------------------------------------------

        public PlayerCompanyEditVO() {

            // The companies list, active index and inventory are taken from PlayerModel once. The
            // index is a copied int, so later changes must go through ActiveCompanyIndex.
            companies = PlayerModel.Instance.Companies;
            activeCompanyIndex = PlayerModel.Instance.ActiveCompanyIndex;
            inventory = PlayerModel.Instance.Inventory;

            // Builds the working fortress copy, so fortress membership checks work from the first
            // query.
            ResetFortress();
        }

        // ----------------------------------------------------------------------------
        // Public Methods
        // ----------------------------------------------------------------------------

        public void Dispose() {
            // Only the static PvP cache is cleared; because it is static, this also empties it for
            // every other instance.
            pvpUnitMap.Clear();
        }

        public void ResetFortress() {

            // need to clone the fortress really
            if (PlayerModel.Instance.FortressVO != null) {
                // If the model has no fortress, the previous copy is kept, which is null on first
                // construction.
                playerFortressVO = new FortressVO(PlayerModel.Instance.FortressVO.FortressDef.Clone ());
                playerFortressVO.GenerateUnitVO();
            }
        }

        public void SetUnit(FaceValues faceValue, string uniqueId) {
            // Marks the edit as needing sync, then writes the slot; the face value's integer is
            // the slot index passed to the deck.
            requiresSync = true;
            ActiveCompanyVO.Deck.SetUnit((int)faceValue, uniqueId);
        }

        public PlayerUnitVO.UpgradeStats UpgradeStats {
            get {
                // Recomputed on every read from the selected unit and all five scrap slots, empty
                // ones included, so callers always see values matching the current slots.
                upgradeStats.Recalculate(selectedUpgradeUnit, UpgradeScrapUnits);
                return upgradeStats;
            }
        }

        public void SetUpgradeUnit(int index, PlayerUnitVO playerUnitVO) {
            // Indices outside the five scrap slots are ignored; reading UpgradeScrapUnits here
            // also creates the slots on first use.
            if (index < 0 || index >= UpgradeScrapUnits.Count) {
                return;
            }

            UpgradeScrapUnits[index] = playerUnitVO;
        }

        public PlayerUnitVO GetUpgradeUnit(int index) {
            // An out-of-range index gives null, the same result as an empty slot.
            if (index < 0 || index >= UpgradeScrapUnits.Count){
                return null;
            }

            return UpgradeScrapUnits[index];
        }

        public bool UpgradeHasReachedMaxLevel {
            get {
                // With no selected unit nothing can be at max, so the answer is false rather than
                // an error.
                if (selectedUpgradeUnit == null) {
                    return false;
                }
                // Compares the level after consuming the current scrap with the definition's
                // MaxLevel; for example, NewLevel 30 against MaxLevel 30 gives true.
                return (UpgradeStats.NewLevel >= selectedUpgradeUnit.PlayerUnitDef.MaxLevel);
            }
        }

        public bool IsInAnyCompanyDeck(PlayerUnitVO playerUnitVO) {
            // A unit counts as in a deck if any company, not just the active one, returns an index
            // other than -1.
            foreach (PlayerCompanyVO vo in companies) {
                if (vo.GetUnitIndex(playerUnitVO) != -1) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first company whose deck holds the unit, or null when none does.
        /// </summary>
        public PlayerCompanyVO GetCompanyDeck(PlayerUnitVO playerUnitVO) {
            foreach(PlayerCompanyVO vo in companies)
            {
                if(vo.GetUnitIndex(playerUnitVO) != -1)
                {
                    return vo;
                }
            }

            return null;
        }

        public bool IsInAnyCompanyOrFortress(PlayerUnitVO playerUnitVO)
        {
            return IsInAnyCompanyDeck(playerUnitVO) || IsUnitInFortress(playerUnitVO);
        }

        public bool IsNotInAnyCompanyOrFortress(PlayerUnitVO playerUnitVO)
        {
            // Negation of IsInAnyCompanyOrFortress, kept as its own method so it can be passed to
            // RemoveAll.
            return (IsInAnyCompanyDeck(playerUnitVO) || IsUnitInFortress(playerUnitVO)) == false;
        }

        public bool CanSell(PlayerUnitVO playerUnitVO) {
            // A unit can be sold only if its definition allows it and it is in neither a company
            // deck nor the working fortress.
            return playerUnitVO.PlayerUnitDef.Sellable && IsInAnyCompanyDeck(playerUnitVO) == false && IsUnitInFortress(playerUnitVO) == false;
        }

        public bool IsUnitInFortress(PlayerUnitVO playerUnitVO) {
            // Checks the copy built by ResetFortress, not the model's fortress; with no copy the
            // answer is false.
            return playerFortressVO != null && playerFortressVO.IsUnitInFortress(playerUnitVO);
        }

        public int GetTotalSellPrice() {
            int total = 0;
            foreach (PlayerUnitVO sellUnitVO in sellUnits) {
                // Each unit is priced from its definition's sell curve, its current level and its
                // tier, so the total equals the sum of GetSellPrice over the selection.
                total += UnitManager.GetSellPrice(sellUnitVO.PlayerUnitDef.SellCurveId, sellUnitVO.Level, sellUnitVO.PlayerUnitDef.Tier);
            }
            return total;
        }

        public int GetSellPrice(PlayerUnitVO playerUnitVO) {
            return UnitManager.GetSellPrice(playerUnitVO.PlayerUnitDef.SellCurveId, playerUnitVO.Level, playerUnitVO.PlayerUnitDef.Tier);
        }

        public PlayerUnitVO.List SellUnits {
            get {
                return sellUnits;
            }
        }

        public StringList SellUnitIds {
            get {
                // Builds a new list of the selected units' Id values in selection order.
                StringList ids = new StringList();
                foreach (PlayerUnitVO vo in sellUnits) {
                    ids.Add(vo.Id);
                }
                return ids;
            }
        }

        public bool IsSellingActive {
            get {
                return isSellingActive;
            }
        }

        public bool IsSelling(PlayerUnitVO playerUnitVO) {
            return sellUnits.Contains(playerUnitVO);
        }

        public bool AddToSellList(PlayerUnitVO playerUnitVO) {

            // Adds the unit only if it is not already selected and reports whether it did; CanSell
            // is not consulted here.
            if (IsSelling(playerUnitVO) == false) {
                sellUnits.Add(playerUnitVO);
                return true;
            }

            return false;
        }

        public void ToggleSellState(PlayerUnitVO playerUnitVO) {

            // Adds the unit if absent and removes it if present; like AddToSellList, it does not
            // check CanSell.
            int index = sellUnits.IndexOf(playerUnitVO);
            if (index == -1) {
                sellUnits.Add(playerUnitVO);
            }
            else {
                sellUnits.RemoveAt(index);
            }
        }

        public void SetSellingActive(bool selling) {
            // Setting the current mode again keeps the selection; only an actual change empties
            // it.
            if (selling == isSellingActive) {
                return;
            }

            sellUnits.Clear();
            isSellingActive = selling;
        }

        public PlayerUnitVO.List GetSwapUnits(PlayerUnitVO currentUnitVO) {

            // Swap candidates are every inventory unit except the current one and units whose
            // definition is not equipable, then filtered and sorted by sortData.
            PlayerUnitVO.List units = inventory.GetAllUnits();
            units.Remove(currentUnitVO);
            units.RemoveAll(IsNotEquipable);
            SortUnits(ref units, sortData);

            return units;
        }

        public PlayerUnitVO.List GetSwapUnits () {
            // Starts from the units the inventory returns for the active deck's
            // GetUnitsInDeck(false) result, not from the whole inventory.
            PlayerUnitVO.List units = inventory.GetUnits(ActiveCompanyVO.GetUnitsInDeck(false));
            units.RemoveAll(IsNotEquipable);
            SortUnits(ref units, sortData);
            return units;
        }

        public PlayerUnitVO.List GetUpgradeUnits(PlayerUnitVO currentUnitVO) {

            // Candidates to consume when upgrading currentUnitVO exclude the unit itself,
            // non-salvageable units and units already placed in a scrap slot.
            PlayerUnitVO.List units = inventory.GetAllUnits();
            units.Remove(currentUnitVO);
            units.RemoveAll(IsNotSalvageable);
            units.RemoveAll(IsAlreadyUsedForUpgrade);
            // The two in-use flags act only when UsesInUseFlag is set. Clearing both
            // ShowInUseUnits and ShowNotInUseUnits removes every unit, because each unit is either
            // in use or not.
            if (sortData.UsesInUseFlag && sortData.ShowInUseUnits == false) {
                units.RemoveAll (IsInAnyCompanyOrFortress);
            }
            if (sortData.UsesInUseFlag && sortData.ShowNotInUseUnits == false) {
                units.RemoveAll (IsNotInAnyCompanyOrFortress);
            }
            SortUnits(ref units, sortData);
            return units;
        }

        public PlayerUnitVO.List GetUpgradeableUnits() {

            // Lists only units below their max level, with the same in-use filtering as the other
            // queries.
            PlayerUnitVO.List units = inventory.GetAllUnits();
            units.RemoveAll (IsAtMaxLevel);
            if (sortData.UsesInUseFlag && sortData.ShowInUseUnits == false) {
                units.RemoveAll (IsInAnyCompanyOrFortress);
            }
            if (sortData.UsesInUseFlag && sortData.ShowNotInUseUnits == false) {
                units.RemoveAll (IsNotInAnyCompanyOrFortress);
            }
            SortUnits(ref units, sortData);
            return units;
        }

        public PlayerUnitVO.List GetPromotableUnits()
        {
            PlayerUnitVO.List units = inventory.GetAllUnits();
            if (sortData.UsesInUseFlag && sortData.ShowInUseUnits == false) {
                units.RemoveAll (IsInAnyCompanyOrFortress);
            }
            if (sortData.UsesInUseFlag && sortData.ShowNotInUseUnits == false) {
                units.RemoveAll (IsNotInAnyCompanyOrFortress);
            }
            // After in-use filtering, units at max tier are dropped. Next, units that are neither
            // at max level nor holding every material are dropped. For example, a level 20 of 30
            // unit with all materials stays, a level 30 of 30 unit missing materials stays, and a
            // level 20 of 30 unit missing one material is removed.
            units.RemoveAll(IsAtMaxTier);
            units.RemoveAll(IsNotAtMaxLevelAndMissingPromoMaterials);
            SortUnits(ref units, sortData);
            return units;
        }

        /// <summary>
        /// Same as GetPromotableUnits without the level and material check, so units still lacking
        /// promotion requirements are listed too.
        /// </summary>
        public PlayerUnitVO.List GetPromotableUnitsMissingPromotionRequirements() {
            PlayerUnitVO.List units = inventory.GetAllUnits();
            if (sortData.UsesInUseFlag && sortData.ShowInUseUnits == false) {
                units.RemoveAll (IsInAnyCompanyOrFortress);
            }
            if (sortData.UsesInUseFlag && sortData.ShowNotInUseUnits == false) {
                units.RemoveAll (IsNotInAnyCompanyOrFortress);
            }

            units.RemoveAll (IsAtMaxTier);
            SortUnits(ref units, sortData);
            return units;
        }

        /// <summary>
        /// Static, so it reads the inventory from PlayerModel directly rather than from this
        /// object's inventory field.
        /// </summary>
        private static bool HasRequiredPromotionMaterials(PlayerUnitVO currentUnitVO) {

            StringIntegerMap requiredMaterialCount = new StringIntegerMap();

            FieldPromotionDef fieldPromotionDef = FieldPromotionManager.GetFieldPromotionDef(currentUnitVO.PlayerUnitDef.PromotionTargetUnitID);
            // Without a field promotion definition for the unit's target id, the unit counts as
            // lacking materials.
            if (fieldPromotionDef == null)
            {
                return false;
            }

            // Counts how many of each material id the recipe names; for example, a list of A, A, B
            // becomes A:2 and B:1.
            foreach(string id in fieldPromotionDef.MaterialList)
            {
                if (requiredMaterialCount.ContainsKey(id) == false) {
                    requiredMaterialCount.Add(id, 1);
                }
                else {
                    requiredMaterialCount[id]++;
                }
            }

            foreach (KeyValuePair<string, int> kvp in requiredMaterialCount) {
                // The inventory must hold at least that many units for each id, so A:2 fails with
                // only one A unit. An empty material list always passes.
                int unitCount = PlayerModel.Instance.Inventory.GetUnits(kvp.Key).Count;
                if (unitCount < kvp.Value) {
                    return false;
                }
            }

            return true;

        }

        public static bool MissingPromotionMaterials(PlayerUnitVO currentUnitVO) {
            return !HasRequiredPromotionMaterials(currentUnitVO);
        }

        public PlayerUnitVO.List GetAllUnitsSorted () {

            PlayerUnitVO.List units = inventory.GetAllUnits();
            if (sortData.UsesInUseFlag && sortData.ShowInUseUnits == false) {
                units.RemoveAll (IsInAnyCompanyOrFortress);
            }
            if (sortData.UsesInUseFlag && sortData.ShowNotInUseUnits == false) {
                units.RemoveAll (IsNotInAnyCompanyOrFortress);

            }
            // The max-level-only view also drops units flagged as promotion materials.
            if (sortData.ShowOnlyMaxLevelUnits) {
                units.RemoveAll(IsNotAtMaxLevel);
                units.RemoveAll(IsPromoMaterial);
            }
            if (sortData.ShowOnlyUnitsWithAllMaterials) {
                // Drops units whose promotion target has no definition or whose required materials
                // are not all in the inventory.
                units.RemoveAll(MissingPromotionMaterials);
            }
            SortUnits (ref units, sortData);
            return units;
        }

        public PlayerUnitVO.List GetFortressSwapUnits (FortressVO fortressVO) {

            // Starts from the inventory units matching the given fortress's PlayerUnitVOList.
            PlayerUnitVO.List units = inventory.GetUnits(fortressVO.PlayerUnitVOList);
            units.RemoveAll(IsNotEquipable);
            SortUnits(ref units, sortData);
            return units;
        }

        /// <summary>
        /// Replaces playerUnits with a new list. It filters first by affinity, then by the skill
        /// filter for the active stat type, orders the result with the PvE or PvP comparer, and
        /// reverses it for Ascending. The statics are set at the start and cleared at the end
        /// because the comparers are static and receive only two units.
        /// </summary>
        private static void SortUnits (ref PlayerUnitVO.List playerUnits, UnitSortData sortData) {

            currentSortData = sortData;
            playerUnits = playerUnits.FindAll(delegate(PlayerUnitVO unit) {
                return sortData.ShouldShowAffinity(unit.UnitDef.AffinityGroup);
            });

            // Records each unit's position after the affinity filter as the tie-break key. Add
            // throws on a repeated unit, so the input must hold each PlayerUnitVO only once.
            for (int i = 0; i < playerUnits.Count; i++) {
                currentSortIndexMap.Add(playerUnits[i], i);
            }

            // PvE keeps units according to SkillFilter and the unit definition's skills; a filter
            // value with no case removes every unit.
            if (sortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvE) {
                playerUnits = playerUnits.FindAll(delegate(PlayerUnitVO unit) {
                    switch (sortData.SkillFilter) {
                        case UnitSortData.SkillFilters.All:
                            return true;
                        case UnitSortData.SkillFilters.AceSkill:
                            return unit.PlayerUnitDef.GetAceSkill() != null;
                        case UnitSortData.SkillFilters.HasSkill:
                            return unit.PlayerUnitDef.HasSkill;
                        case UnitSortData.SkillFilters.NoSkill:
                            return unit.PlayerUnitDef.HasNoSkills;
                    }
                    return false;
                });
                playerUnits.Sort(UnitSorter);
            }
            else {
                // Builds the PvP counterparts up front so the filter and the comparer read cached
                // objects.
                foreach (PlayerUnitVO vo in playerUnits) {
                    GetAndCachePvPUnit(vo);
                }
                // Units with no PvP counterpart are dropped. AceSkill has no case here, so in PvP
                // mode that filter keeps no units.
                playerUnits = playerUnits.FindAll(delegate(PlayerUnitVO unit) {
                    EnemyUnitVO pvpVo = GetAndCachePvPUnit(unit);
                    if (pvpVo == null) {
                        return false;
                    }
                    switch (sortData.SkillFilter) {
                        case UnitSortData.SkillFilters.All:
                            return true;
                        case UnitSortData.SkillFilters.HasSkill:
                            return String.IsNullOrEmpty(pvpVo.Skill) == false;
                        case UnitSortData.SkillFilters.NoSkill:
                            return String.IsNullOrEmpty(pvpVo.Skill) == true;
                    }
                    return false;
                });
                playerUnits.Sort(PvPUnitSorter);
            }

            // The comparers' order is treated as descending; Ascending reverses the whole list,
            // including the order of ties.
            if (sortData.SortOrder == UnitSortData.SortOrders.Ascending) {
                playerUnits.Reverse();
            }

            // Without this clear, the next call's Add would hit keys left over from this call.
            currentSortData = null;
            currentSortIndexMap.Clear();
        }

        /// <summary>
        /// Returns null for a null unit or an empty PvPUnitId and caches nothing. Otherwise it
        /// builds the counterpart from the PvP id and the unit's level on the first request and
        /// reuses it afterwards.
        /// </summary>
        private static EnemyUnitVO GetAndCachePvPUnit (PlayerUnitVO playerUnitVO) {
            EnemyUnitVO vo = null;

            if (playerUnitVO == null) {
                return null;
            }

            if (String.IsNullOrEmpty(playerUnitVO.PlayerUnitDef.PvPUnitId)) {
                return vo;
            }

            if (pvpUnitMap.TryGetValue(playerUnitVO, out vo) == false) {
                vo = new EnemyUnitVO(playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level);
                pvpUnitMap.Add(playerUnitVO, vo);
            }

            return vo;
        }

        /// <summary>
        /// PvE comparer that picks the stat comparison from currentSortData.SortType and falls back
        /// to attack for unlisted types.
        /// </summary>
        private static int UnitSorter (PlayerUnitVO a, PlayerUnitVO b) {
            int res = 0;

            switch(currentSortData.SortType) {
                case UnitSortData.SortTypes.Attack:
                    res = PlayerUnitVO.SortOnAttack(a,b);
                    break;
                case UnitSortData.SortTypes.Defense:
                    res = PlayerUnitVO.SortOnDefense(a,b);
                    break;
                case UnitSortData.SortTypes.Recovery:
                    res = PlayerUnitVO.SortOnRecovery(a,b);
                    break;
                case UnitSortData.SortTypes.Level:
                    res = PlayerUnitVO.SortOnLevel(a,b);
                    break;
                case UnitSortData.SortTypes.HP:
                    res = PlayerUnitVO.SortOnHP(a,b);
                    break;
                case UnitSortData.SortTypes.Cost:
                    res = PlayerUnitVO.SortOnCost(a,b);
                    break;
                case UnitSortData.SortTypes.UpgradeXP:
                    res = PlayerUnitVO.SortOnUpgradeXP(a,b);
                    break;
                default:
                    res = PlayerUnitVO.SortOnAttack(a,b);
                    break;
            }

            // Equal stats fall back to the recorded positions, so the result does not depend on
            // how the sort treats equal keys; for example, positions 3 and 7 give -1.
            if (res == 0) {
                int indexA = currentSortIndexMap[a];
                int indexB = currentSortIndexMap[b];
                return indexA < indexB ? -1 : 1;
            }

            return res;
        }

        /// <summary>
        /// PvP comparer: stats held by the counterpart compare EnemyUnitVO objects, while Level,
        /// Cost and UpgradeXP compare the player units themselves.
        /// </summary>
        private static int PvPUnitSorter (PlayerUnitVO a, PlayerUnitVO b) {
            int res = 0;

            EnemyUnitVO enemyUnitA = GetAndCachePvPUnit(a);
            EnemyUnitVO enemyUnitB = GetAndCachePvPUnit(b);

            switch(currentSortData.PvPSortType) {
                case UnitSortData.SortTypes.Attack:
                    // When either counterpart is null, res comes from ValidateEnemyData instead of
                    // the stat comparison.
                    if (ValidateEnemyData(enemyUnitA, enemyUnitB, out res)) {
                        res = EnemyUnitVO.SortOnAttack(enemyUnitA, enemyUnitB);
                    }
                    break;
                case UnitSortData.SortTypes.Defense:
                    if (ValidateEnemyData(enemyUnitA, enemyUnitB, out res)) {
                        res = EnemyUnitVO.SortOnDefense(enemyUnitA, enemyUnitB);
                    }
                    break;
                case UnitSortData.SortTypes.AttackCounter:
                    if (ValidateEnemyData(enemyUnitA, enemyUnitB, out res)) {
                        res = EnemyUnitVO.SortOnAttackCounter(enemyUnitA, enemyUnitB);
                    }
                    break;
                case UnitSortData.SortTypes.Size:
                    if (ValidateEnemyData(enemyUnitA, enemyUnitB, out res)) {
                        res = EnemyUnitVO.SortOnSize(enemyUnitA, enemyUnitB);
                    }
                    break;
                case UnitSortData.SortTypes.HP:
                    if (ValidateEnemyData(enemyUnitA, enemyUnitB, out res)) {
                        res = EnemyUnitVO.SortOnHP(enemyUnitA, enemyUnitB);
                    }
                    break;
                case UnitSortData.SortTypes.Level:
                    res = PlayerUnitVO.SortOnLevel(a,b);
                    break;
                case UnitSortData.SortTypes.Cost:
                    res = PlayerUnitVO.SortOnCost(a,b);
                    break;
                case UnitSortData.SortTypes.UpgradeXP:
                    res = PlayerUnitVO.SortOnUpgradeXP(a,b);
                    break;
                default:
                    if (ValidateEnemyData(enemyUnitA, enemyUnitB, out res)) {
                        res = EnemyUnitVO.SortOnAttack(enemyUnitA, enemyUnitB);
                    }
                    break;
            }

            if (res == 0) {
                int indexA = currentSortIndexMap[a];
                int indexB = currentSortIndexMap[b];
                return indexA < indexB ? -1 : 1;
            }

            return res;
        }

        /// <summary>
        /// Orders a missing counterpart after a present one. A null with B present gives 1, A
        /// present with B null gives -1, and both null gives 0, which then falls to the index
        /// tie-break. Returns true only when both exist.
        /// </summary>
        private static bool ValidateEnemyData(EnemyUnitVO enemyUnitA, EnemyUnitVO enemyUnitB, out int sortVal) {
            if (enemyUnitA == null && enemyUnitB == null) {
                sortVal =  0;
                return false;
            }

            if (enemyUnitA == null) {
                sortVal =  1;
                return false;
            }

            if (enemyUnitB == null) {
                sortVal =  -1;
                return false;
            }

            sortVal =  0;
            return true;
        }

        /// <summary>
        /// Returns the PvE stat text for the sort type without a label; types with no case give an
        /// empty string.
        /// </summary>
        public static string GetPlayerUnitValueString (PlayerUnitVO playerUnitVO, UnitSortData sortData) {
            switch(sortData.SortType) {
                case UnitSortData.SortTypes.Attack:
                    return playerUnitVO.AttackString;
                case UnitSortData.SortTypes.Defense:
                    return playerUnitVO.DefenseString;
                case UnitSortData.SortTypes.Recovery:
                    return playerUnitVO.RecoveryString;
                case UnitSortData.SortTypes.Level:
                    // Level is shown through the localized percentage pattern, filled with the
                    // current level and the definition's max level.
                    return Localization.Get("percentage", new StringList() { playerUnitVO.LevelString, playerUnitVO.PlayerUnitDef.MaxLevel.ToString() });
                case UnitSortData.SortTypes.HP:
                    return playerUnitVO.HPString;
                case UnitSortData.SortTypes.Cost:
                    return playerUnitVO.CostString;
                case UnitSortData.SortTypes.UpgradeXP:
                    return playerUnitVO.UpgradeXPString;
            }
            return String.Empty;
        }

        public static string GetPvPUnitValueString (PlayerUnitVO playerUnitVO, UnitSortData sortData) {
            // Uses the cached counterpart; stats held by the counterpart show the localized
            // not-applicable text when there is none.
            EnemyUnitVO pvpVO = GetAndCachePvPUnit(playerUnitVO);
            switch(sortData.PvPSortType) {
                case UnitSortData.SortTypes.Attack:
                    if (pvpVO == null) {
                        return Localization.Get("non_applicable_abbrev");
                    }
                    return pvpVO.AttackString;
                case UnitSortData.SortTypes.Defense:
                    if (pvpVO == null) {
                        return Localization.Get("non_applicable_abbrev");
                    }
                    return pvpVO.DefenseString;
                case UnitSortData.SortTypes.HP:
                    if (pvpVO == null) {
                        return Localization.Get("non_applicable_abbrev");
                    }
                    return pvpVO.HPString;
                case UnitSortData.SortTypes.AttackCounter:
                    if (pvpVO == null) {
                        return Localization.Get("non_applicable_abbrev");
                    }
                    return pvpVO.EnemyUnitDef.AttackCounter.ToString();
                case UnitSortData.SortTypes.Size:
                    if (pvpVO == null) {
                        return Localization.Get("non_applicable_abbrev");
                    }
                    return pvpVO.EnemyUnitDef.Width.ToString();
                case UnitSortData.SortTypes.Level:
                    return Localization.Get("percentage", new StringList() { playerUnitVO.LevelString, playerUnitVO.PlayerUnitDef.MaxLevel.ToString() });
                case UnitSortData.SortTypes.Cost:
                    return playerUnitVO.CostString;
                case UnitSortData.SortTypes.UpgradeXP:
                    return playerUnitVO.UpgradeXPString;
            }
            // Sort types with no PvP case, such as Recovery, fall back to the PvE text.
            return GetPlayerUnitValueString(playerUnitVO, sortData);
        }

        /// <summary>
        /// Chooses the PvE or the PvP text from sortData's active stat type.
        /// </summary>
        public static string GetUnitValueString (PlayerUnitVO playerUnitVO, UnitSortData sortData) {
            if (sortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvE) {
                return GetPlayerUnitValueString(playerUnitVO, sortData);
            }
            return GetPvPUnitValueString(playerUnitVO, sortData);
        }

        /// <summary>
        /// Like GetUnitValueString but wraps the value in a localized label; PvP mode is passed to
        /// GetPvPUnitValueStringWithPrefix.
        /// </summary>
        public static string GetPlayerUnitValueStringWithPrefix (PlayerUnitVO playerUnitVO, UnitSortData sortData) {
            if (sortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP) {
                return GetPvPUnitValueStringWithPrefix(playerUnitVO, sortData);
            }

            switch(sortData.SortType) {
                case UnitSortData.SortTypes.Attack:
                    return Localization.Get("attack_label", new StringList() { playerUnitVO.AttackString });
                case UnitSortData.SortTypes.Defense:
                    return Localization.Get("defense_label", new StringList() { playerUnitVO.DefenseString });
                case UnitSortData.SortTypes.Recovery:
                    return Localization.Get("recovery_label", new StringList() { playerUnitVO.RecoveryString });
                case UnitSortData.SortTypes.Level:
                    return Localization.Get("level_label", new StringList() {
                        Localization.Get("percentage", new StringList() { playerUnitVO.LevelString, playerUnitVO.PlayerUnitDef.MaxLevel.ToString() }) });
                case UnitSortData.SortTypes.HP:
                    return Localization.Get("hp_label", new StringList() { playerUnitVO.HPString });
                case UnitSortData.SortTypes.Cost:
                    return Localization.Get("cost_label", new StringList() { playerUnitVO.CostString });
                case UnitSortData.SortTypes.UpgradeXP:
                    return Localization.Get("xp_label", new StringList() { playerUnitVO.UpgradeXPString });
            }
            return String.Empty;
        }

        /// <summary>
        /// Overload that takes the sort type directly and always uses PvE stats, whatever the
        /// active stat type is.
        /// </summary>
        public static string GetPlayerUnitValueStringWithPrefix (PlayerUnitVO playerUnitVO, UnitSortData.SortTypes sortType) {
            switch(sortType) {
                case UnitSortData.SortTypes.Attack:
                    return Localization.Get("attack_label", new StringList() { playerUnitVO.AttackString });
                case UnitSortData.SortTypes.Defense:
                    return Localization.Get("defense_label", new StringList() { playerUnitVO.DefenseString });
                case UnitSortData.SortTypes.Recovery:
                    return Localization.Get("recovery_label", new StringList() { playerUnitVO.RecoveryString });
                case UnitSortData.SortTypes.Level:
                    return Localization.Get("level_label", new StringList() {
                        Localization.Get("percentage", new StringList() { playerUnitVO.LevelString, playerUnitVO.PlayerUnitDef.MaxLevel.ToString() }) });
                case UnitSortData.SortTypes.HP:
                    return Localization.Get("hp_label", new StringList() { playerUnitVO.HPString });
                case UnitSortData.SortTypes.Cost:
                    return Localization.Get("cost_label", new StringList() { playerUnitVO.CostString });
                case UnitSortData.SortTypes.UpgradeXP:
                    return Localization.Get("xp_label", new StringList() { playerUnitVO.UpgradeXPString });
            }
            return String.Empty;
        }

        /// <summary>
        /// Labels PvP values; a missing counterpart still gets its label around the not-applicable
        /// text. Sort types with no case, Recovery included, give an empty string here, unlike
        /// GetPvPUnitValueString.
        /// </summary>
        public static string GetPvPUnitValueStringWithPrefix (PlayerUnitVO playerUnitVO, UnitSortData sortData) {
            EnemyUnitVO pvpVO = GetAndCachePvPUnit(playerUnitVO);
            switch(sortData.PvPSortType) {
                case UnitSortData.SortTypes.Attack:
                    string val = pvpVO != null ? pvpVO.AttackString : Localization.Get("non_applicable_abbrev");
                    return Localization.Get("attack_label", new StringList() { val });
                case UnitSortData.SortTypes.Defense:
                    val = pvpVO != null ? pvpVO.DefenseString : Localization.Get("non_applicable_abbrev");
                    return Localization.Get("defense_label", new StringList() { val });
                case UnitSortData.SortTypes.HP:
                    val = pvpVO != null ? pvpVO.HPString : Localization.Get("non_applicable_abbrev");
                    return Localization.Get("hp_label", new StringList() { val });
                case UnitSortData.SortTypes.AttackCounter:
                    val = pvpVO != null ? pvpVO.EnemyUnitDef.AttackCounter.ToString() : Localization.Get("non_applicable_abbrev");
                    return Localization.Get("turn_label", new StringList() { val });
                case UnitSortData.SortTypes.Size:
                    val = pvpVO != null ? pvpVO.EnemyUnitDef.Width.ToString() : Localization.Get("non_applicable_abbrev");
                    return Localization.Get("size_label", new StringList() { val });
                case UnitSortData.SortTypes.Level:
                    return Localization.Get("level_label", new StringList() {
                        Localization.Get("percentage", new StringList() { playerUnitVO.LevelString, playerUnitVO.PlayerUnitDef.MaxLevel.ToString() }) });
                case UnitSortData.SortTypes.Cost:
                    return Localization.Get("cost_label", new StringList() { playerUnitVO.CostString });
                case UnitSortData.SortTypes.UpgradeXP:
                    return Localization.Get("xp_label", new StringList() { playerUnitVO.UpgradeXPString });
            }
            return String.Empty;
        }

        /// <summary>
        /// Label text alone, fetched with a null argument list; types with no case give an empty
        /// string.
        /// </summary>
        public static string GetSortTypePrefix (UnitSortData.SortTypes sortType) {
            switch(sortType) {
                case UnitSortData.SortTypes.Attack:
                    return Localization.Get("attack_label", (StringList)null);
                case UnitSortData.SortTypes.Defense:
                    return Localization.Get("defense_label", (StringList)null);
                case UnitSortData.SortTypes.Recovery:
                    return Localization.Get("recovery_label", (StringList)null);
                case UnitSortData.SortTypes.Level:
                    return Localization.Get("level_label", (StringList)null);
                case UnitSortData.SortTypes.HP:
                    return Localization.Get("hp_label", (StringList)null);
                case UnitSortData.SortTypes.Cost:
                    return Localization.Get("cost_label", (StringList)null);
                case UnitSortData.SortTypes.AttackCounter:
                    return Localization.Get("turn_label", (StringList)null);
                case UnitSortData.SortTypes.Size:
                    return Localization.Get("size_label", (StringList)null);
                case UnitSortData.SortTypes.UpgradeXP:
                    return Localization.Get("xp_label", (StringList)null);
            }
            return String.Empty;
        }

        /// <summary>
        /// Short localized name for each sort type; values with no case fall back to the XP name.
        /// </summary>
        public static string GetSortTypeString (UnitSortData.SortTypes sortType) {
            switch(sortType) {
                case UnitSortData.SortTypes.Attack:
                    return Localization.Get("atk");
                case UnitSortData.SortTypes.Defense:
                    return Localization.Get("def");
                case UnitSortData.SortTypes.Recovery:
                    return Localization.Get("rcv");
                case UnitSortData.SortTypes.Level:
                    return Localization.Get("lvl");
                case UnitSortData.SortTypes.HP:
                    return Localization.Get("hp");
                case UnitSortData.SortTypes.Cost:
                    return Localization.Get("cost");
                case UnitSortData.SortTypes.AttackCounter:
                    return Localization.Get("turns");
                case UnitSortData.SortTypes.Size:
                    return Localization.Get("size");
                case UnitSortData.SortTypes.UpgradeXP:
                    return Localization.Get("xp");
            }
            return Localization.Get("xp");
        }

        /// <summary>
        /// Values with no case fall back to the descending text.
        /// </summary>
        public static string GetSortOrderString (UnitSortData.SortOrders sortOrder) {
            switch(sortOrder) {
                case UnitSortData.SortOrders.Ascending:
                    return Localization.Get("ascending");
                case UnitSortData.SortOrders.Descending:
                    return Localization.Get("descending");
            }
            return Localization.Get("descending");
        }

        /// <summary>
        /// Active deck cost after swapping the unit in the given slot for the inventory unit with
        /// uniqueUnitId. For example, a deck cost of 50 with an outgoing unit costing 8 and an
        /// incoming one costing 12 gives 54, which is over a limit of 52. The slot must hold a unit
        /// and the id must exist in the inventory, since both definitions are read directly.
        /// </summary>
        public bool WillPutDeckOverCost (FaceValues faceValue, string uniqueUnitId) {
            int deckCost = ActiveCompanyVO.Cost;
            deckCost -= ActiveCompanyVO.GetUnit(faceValue).PlayerUnitDef.Cost;
            deckCost += inventory.GetUnit(uniqueUnitId).PlayerUnitDef.Cost;
            return deckCost > PlayerModel.Instance.DeckCostLimit;
        }

        public bool IsInDeckOrNotSalvageable(PlayerUnitVO playerUnitVO) {
            return IsInAnyCompanyDeck(playerUnitVO) || IsNotSalvageable(playerUnitVO);
        }

        public bool IsNotSalvageable(PlayerUnitVO playerUnitVO) {
            return playerUnitVO.PlayerUnitDef.Salvageable == false;
        }

        /// <summary>
        /// Checked against the five scrap slots; empty slots hold null and never match a unit.
        /// </summary>
        public bool IsAlreadyUsedForUpgrade(PlayerUnitVO playerUnitVO) {
            return UpgradeScrapUnits.Contains(playerUnitVO);
        }

        public static bool IsAtMaxLevel(PlayerUnitVO playerUnitVO) {
            return playerUnitVO.IsMaxLevel;
        }

        public static bool IsNotAtMaxLevel(PlayerUnitVO playerUnitVO) {
            return playerUnitVO.IsMaxLevel == false;
        }

        /// <summary>
        /// Used with RemoveAll, so a unit is kept when it is at max level or holds every promotion
        /// material.
        /// </summary>
        public static bool IsNotAtMaxLevelAndMissingPromoMaterials(PlayerUnitVO playerUnitVO) {
            bool isMaxLevel = playerUnitVO.IsMaxLevel;
            bool existsAllPromoMaterials = HasRequiredPromotionMaterials(playerUnitVO);

            return isMaxLevel == false && existsAllPromoMaterials == false;
        }

        public static bool IsPromoMaterial(PlayerUnitVO playerUnitVO) {
            return playerUnitVO.IsPromoMaterial;
        }

        /// <summary>
        /// Only exact equality with MaxTier counts as max tier.
        /// </summary>
        public static bool IsAtMaxTier(PlayerUnitVO playerUnitVO) {
            return playerUnitVO.PlayerUnitDef.Tier == playerUnitVO.PlayerUnitDef.MaxTier;
        }

        public bool IsNew(PlayerUnitVO playerUnitVO) {
            // The new state is keyed on the definition Id, so every copy of the same definition
            // shares it.
            return inventory.UnitHistoryVO.UnitInfoHasBeenViewed(playerUnitVO.UnitDef.Id) == false;
        }

        public void MarkUnitAsViewed(PlayerUnitVO playerUnitVO) {
            // Acts only the first time a definition is viewed. It records the view in the unit
            // history, refreshes the overlay's manage alerts and remembers the unit's UnitId once
            // for NewlyViewedUnitIds.
            if (inventory.UnitHistoryVO.UnitInfoHasBeenViewed(playerUnitVO.UnitDef.Id) == false) {
                inventory.UnitHistoryVO.MarkUnitInfoViewed(playerUnitVO.UnitDef.Id);
                OverlayUI.Instance.UpdateManageAlerts();

                if (newlyViewedUnits.Contains(playerUnitVO.UnitId) == false) {
                    newlyViewedUnits.Add(playerUnitVO.UnitId);
                }
            }
        }

        /// <summary>
        /// Counts unit instances, not definitions, so two unviewed copies of one definition count
        /// as 2.
        /// </summary>
        public int NewUnitCount {
            get {
                int newCount = 0;
                PlayerUnitVO.List playerUnits = inventory.GetAllUnits();
                foreach(PlayerUnitVO vo in playerUnits) {
                    if (IsNew(vo)) {
                        newCount ++;
                    }
                }
                return newCount;
            }
        }

        public int UnitCount {
            get {
                return inventory.UnitCount;
            }
        }

        public bool IsSalvageable(PlayerUnitVO playerUnitVO) {
            return playerUnitVO.PlayerUnitDef.Salvageable;
        }

        public bool IsNotEquipable(PlayerUnitVO playerUnitVO) {
            return playerUnitVO.PlayerUnitDef.Equipable == false;
        }

        public PlayerUnitVO.List GetAllUnits() {
            return inventory.GetAllUnits();
        }

        public PlayerCompanyVO ActiveCompanyVO {
            get {
                // No range check is made, so an index outside companies throws, unlike GetCompany,
                // which returns null.
                return companies[activeCompanyIndex];
            }
        }

        public PlayerCompanyVO GetCompany(int index) {
            if (index < 0 || index >= companies.Count) {
                return null;
            }
            return companies[index];
        }

        public PlayerInventoryVO Inventory {
            get {
                return inventory;
            }
        }

        public PlayerUnitVO.List Units {
            get {
                return inventory.GetAllUnits();
            }
        }

        public PlayerUnitVO SelectedUpgradeUnit {
            get {
                return selectedUpgradeUnit;
            }
            set {
                selectedUpgradeUnit = value;
            }
        }

        /// <summary>
        /// Lazily creates five slots; if the list has been emptied, it is refilled with five nulls,
        /// so reading through this property always yields five slots.
        /// </summary>
        public PlayerUnitVO.List UpgradeScrapUnits {
            get {
                if (upgradeScrapUnits == null) {
                    upgradeScrapUnits = new PlayerUnitVO.List(5);
                }

                if (upgradeScrapUnits.Count == 0) {
                    for (int i = 0; i < 5; i++){
                        upgradeScrapUnits.Add(null);
                    }
                }
                return upgradeScrapUnits;
            }
        }

        /// <summary>
        /// Ids of filled scrap slots only, in slot order; empty slots are skipped.
        /// </summary>
        public StringList FinalScrapUnitIds {
            get {
                StringList ids = new StringList();
                PlayerUnitVO.List units = UpgradeScrapUnits;
                for (int i = 0; i < units.Count; i++){
                    if (units[i] != null) {
                        ids.Add(units[i].Id);
                    }
                }
                return ids;
            }
        }

        /// <summary>
        /// Reads through UpgradeStats, so checking this also recalculates the stats.
        /// </summary>
        public bool HasSelectedUpgradeUnits {
            get {
                return UpgradeStats.ScrapCount > 0;
            }
        }

        /// <summary>
        /// Empties slots by setting them to null, keeping five entries so slot indices stay valid.
        /// </summary>
        public void ClearUpgradeUnits() {
            for (int i = 0; i < UpgradeScrapUnits.Count; i++) {
                UpgradeScrapUnits[i] = null;
            }
        }

        public PlayerUnitVO SelectedPromotionUnit {
            get {
                return selectedPromotionUnit;
            }
            set {
                selectedPromotionUnit = value;
            }
        }

        /// <summary>
        /// Created on first read with room for five but no entries, unlike the scrap slots, which
        /// start as five nulls.
        /// </summary>
        public PlayerUnitVO.List PromotionMaterials {
            get {
                if (promotionMaterials == null) {
                    promotionMaterials = new PlayerUnitVO.List(5);
                }
                return promotionMaterials;
            }
        }

        /// <summary>
        /// Reads the Id of every entry, so the list must hold no null entries.
        /// </summary>
        public StringList FinalPromotionMaterialIds {
            get {
                StringList ids = new StringList();
                foreach (PlayerUnitVO vo in PromotionMaterials){
                    ids.Add(vo.Id);
                }
                return ids;
            }
        }

        public void ClearPromotionData() {
            selectedPromotionUnit = null;
            PromotionMaterials.Clear();
        }

        public int CompanyCount {
            get {
                return companies.Count;
            }
        }

        /// <summary>
        /// The setter accepts any value, but ActiveCompanyVO relies on it being in range.
        /// </summary>
        public int ActiveCompanyIndex {
            get {
                return activeCompanyIndex;
            }
            set {
                activeCompanyIndex = value;
            }
        }

        public bool RequiresSync {
            get {
                return requiresSync;
            }
            set {
                requiresSync = value;
            }
        }

        public bool DeckEditingEnabled {
            get {
                return deckEditingEnabled;
            }
            set {
                deckEditingEnabled = value;
            }
        }

        public UnitSortData SortData {
            get {
                return sortData;
            }
        }

        public bool PromotionPutDeckOverCost {
            get {
                return promotionPutDeckOverCost;
            }
            set {
                promotionPutDeckOverCost = value;
            }
        }

        public FortressVO PlayerFortressVO {
            get {
                return playerFortressVO;
            }
        }

        /// <summary>
        /// The setter replaces the list, and MarkUnitAsViewed then adds to the new one.
        /// </summary>
        public StringList NewlyViewedUnitIds {
            get {
                return newlyViewedUnits;
            }
            set {
                newlyViewedUnits = value;
            }
        }
    }
}
