/*
 * Holds one unit list's sort and filter choices and tells listeners when they change. Every setter
 * that alters a choice raises the shared changed flag. DispatchChangedEvent then fires
 * SortChangedEvent once for a whole batch of edits and clears the flag, so callers set several
 * values and dispatch once. The in-use, not-in-use and promotion-pip toggles are saved in
 * PlayerPrefs and loaded on first read; the other choices live only in this instance. Sorting
 * keeps separate sort types for PvE and PvP stats, chosen through ActiveUnitStatType, which
 * AvailableUnitStatType can force over to the other mode.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Poker.Shared.DataModel
{

    public class UnitSortData
    {
        private const string IN_USE_KEY     = "dalvero.sort.in_use";
        private const string NOT_IN_USE_KEY = "dalvero.sort.not_in_use";
        private const string SHOW_PROMOTION_PIPS_KEY = "dalvero.sort.show_promotion_pips";

        public enum SortTypes
        {
            Attack,
            Defense,
            Recovery,
            Level,
            HP,
            Cost,
            AttackCounter,
            UpgradeXP,
            Size
        }

        public enum SkillFilters
        {
            All,
            HasSkill,
            AceSkill,
            NoSkill
        }

        public enum SortOrders
        {
            Descending,
            Ascending
        }

        public enum UnitStatTypes
        {
            PvE,
            PvP,
            Both,
            Normal = PvE
        }

        /// <summary>
        /// Affinity groups whose units stay visible. A full set of the four groups added by
        /// InitAffinityFilters means no affinity filtering, which IsFiltering checks by count.
        /// </summary>
        private HashSet<AffinityGroups> affinityFilters = new HashSet<AffinityGroups>();
        private SkillFilters            skillFilter;
        private SortTypes               sortType;
        private SortTypes               pvpSortType;
        private SortOrders              sortOrder;
        private UnitStatTypes           activeUnitStatType;
        private UnitStatTypes           availableUnitStatType;
        /// <summary>
        /// Raised by any setter that changes a value and by Reset. DispatchChangedEvent reads and
        /// clears it, and Changed can also write it directly.
        /// </summary>
        private bool                    changed;
        /// <summary>
        /// Mark whether the matching PlayerPrefs value has been read yet. Until then the backing
        /// bool holds only its initializer, so code must read through the properties rather than
        /// the fields.
        /// </summary>
        private bool                    inUseDataRetrieved;
        private bool                    notInUseDataRetrieved;
        private bool                    showInUseUnits              = true;
        private bool                    showNotInUseUnits           = true;
        private bool                    showOnlyMaxLevelUnits;
        private bool                    showOnlyUnitsWithAllMaterials;
        private bool                    showPromotionPips;
        private bool                    showPromotionPipsDataRetreived;


        /// <summary>
        /// Leaves SortType and PvPSortType at Attack and SortOrder at Descending, the first enum
        /// values, with every affinity group shown.
        /// </summary>
        public UnitSortData()
        {
            InitAffinityFilters();
        }

        /// <summary>
        /// Sets only the PvE sort type; PvPSortType still starts at Attack.
        /// </summary>
        public UnitSortData(SortTypes sortType, SortOrders sortOrder)
        {
            this.sortType = sortType;
            this.sortOrder = sortOrder;
            InitAffinityFilters();
        }

        private void InitAffinityFilters()
        {
            affinityFilters.Add(AffinityGroups.Rock);
            affinityFilters.Add(AffinityGroups.Paper);
            affinityFilters.Add(AffinityGroups.Scissors);
			affinityFilters.Add(AffinityGroups.None);
        }

        public SortTypes SortType
        {
            get
            {
                return sortType;
            }
            set
            {
                if (sortType == value)
                    return;

                sortType = value;
                changed = true;
            }
        }

        public bool ShowInUseUnits
        {
            get
            {
                // PlayerPrefs is read only on the first get. A missing key means true, and any
                // stored nonzero int means true.
                if (!inUseDataRetrieved)
                {
                    if (PlayerPrefs.HasKey(IN_USE_KEY))
                    {
                        showInUseUnits = (PlayerPrefs.GetInt(IN_USE_KEY) == 0) ? false : true;
                    }
                    else
                    {
                        showInUseUnits = true;
                    }

                    inUseDataRetrieved = true;
                }

                return showInUseUnits;
            }
            set
            {
                // An equal value returns before PlayerPrefs is written, so setting the same value
                // again neither saves nor raises changed.
                if (showInUseUnits == value)
                    return;

                showInUseUnits = value;
                PlayerPrefs.SetInt(IN_USE_KEY, (showInUseUnits ? 1 : 0));
                changed = true;
            }
        }

        public bool ShowNotInUseUnits
        {
            get
            {
                if (!notInUseDataRetrieved)
                {
                    if (PlayerPrefs.HasKey(NOT_IN_USE_KEY))
                    {
                        showNotInUseUnits = (PlayerPrefs.GetInt(NOT_IN_USE_KEY) == 0) ? false : true;
                    }
                    else
                    {
                        showNotInUseUnits = true;
                    }

                    notInUseDataRetrieved = true;
                }

                return showNotInUseUnits;
            }
            set
            {
                if (showNotInUseUnits == value)
                    return;

                showNotInUseUnits = value;
                PlayerPrefs.SetInt(NOT_IN_USE_KEY, (showNotInUseUnits ? 1 : 0));
                changed = true;
            }
        }

        public bool ShowOnlyMaxLevelUnits
        {
            get { return showOnlyMaxLevelUnits; }
            // Unlike the saved toggles, this setter and the all-materials one raise changed even
            // when the value is the same, and the choice is not kept between sessions.
            set
            {
                showOnlyMaxLevelUnits = value;
                changed = true;
            }
        }

        public bool ShowOnlyUnitsWithAllMaterials
        {
            get { return showOnlyUnitsWithAllMaterials; }
            set
            {
                showOnlyUnitsWithAllMaterials = value;
                changed = true;
            }
        }

        public bool ShowPromotionPips
        {
            get
            {
                // Uses the same lazy PlayerPrefs load as ShowInUseUnits, but a missing key
                // defaults to false, so pips stay hidden until turned on.
                if (!showPromotionPipsDataRetreived)
                {
                    if (PlayerPrefs.HasKey(SHOW_PROMOTION_PIPS_KEY))
                    {
                        showPromotionPips = (PlayerPrefs.GetInt(SHOW_PROMOTION_PIPS_KEY) == 0) ? false : true;
                    }
                    else
                    {
                        showPromotionPips = false;
                    }

                    showPromotionPipsDataRetreived = true;
                }

                return showPromotionPips;
            }
            set
            {
                if (showPromotionPips == value)
                    return;

                showPromotionPips = value;
                PlayerPrefs.SetInt(SHOW_PROMOTION_PIPS_KEY, (showPromotionPips ? 1 : 0));
                changed = true;
            }
        }

        public SortTypes PvPSortType
        {
            get
            {
                return pvpSortType;
            }
            set
            {
                if (pvpSortType == value)
                    return;

                pvpSortType = value;
                changed = true;
            }
        }

        public SortOrders SortOrder
        {
            get
            {
                return sortOrder;
            }
            set
            {
                if (sortOrder == value)
                    return;

                sortOrder = value;
                changed = true;
            }
        }

        public UnitStatTypes ActiveUnitStatType
        {
            get
            {
                return activeUnitStatType;
            }
            set
            {
                // Both is refused silently, so the active mode is always PvE or PvP and
                // ActiveSortType always has exactly one sort type to pick.
                if (value == UnitStatTypes.Both)
                    return;

                if (activeUnitStatType == value)
                    return;

                activeUnitStatType = value;
                changed = true;
            }
        }

        public SortTypes ActiveSortType
        {
            get
            {
                // The UI edits one property and the active mode decides which field changes. For
                // example, with PvP active, setting HP sets PvPSortType and leaves SortType alone.
                return (ActiveUnitStatType == UnitStatTypes.PvE) ? SortType : PvPSortType;
            }
            set
            {
                if (ActiveUnitStatType == UnitStatTypes.PvE)
                    SortType = value;
                else
                    PvPSortType = value;
            }
        }

        public UnitStatTypes AvailableUnitStatType
        {
            get
            {
                return availableUnitStatType;
            }
            set
            {
                availableUnitStatType = value;
                // After the new availability is stored, an active mode that is no longer allowed
                // flips to the other one. For example, with PvE active and availability set to
                // PvP, IsUnitSortTypeAvailable(PvE) is false, so ActiveUnitStatType becomes PvP
                // and raises changed. Setting the availability by itself does not raise changed.
                if (!IsUnitSortTypeAvailable(activeUnitStatType))
                {
                    ActiveUnitStatType = (activeUnitStatType == UnitStatTypes.PvE) ? UnitStatTypes.PvP : UnitStatTypes.PvE;
                }
            }
        }

        public bool IsUnitSortTypeAvailable(UnitStatTypes unitStatType)
        {
            // True when every mode is allowed or the asked mode is the single allowed one. Asking
            // about Both returns true only when availability is Both.
            return ((availableUnitStatType == UnitStatTypes.Both) || (unitStatType == availableUnitStatType));
        }

        public bool Changed
        {
            get
            {
                return changed;
            }
            set
            {
                changed = value;
            }
        }

        public event Action SortChangedEvent;

        /// <summary>
        /// Fires only when something changed and a listener is attached, then clears the flag
        /// either way. A change made while no listener is attached is dropped, not delivered later.
        /// </summary>
        public void DispatchChangedEvent()
        {
            if (changed && (SortChangedEvent != null))
            {
                SortChangedEvent();
            }

            changed = false;
        }

        /// <summary>
        /// Goes through the property setters for the saved toggles, so their PlayerPrefs values are
        /// rewritten too. sortOrder is written to the field directly, and changed is forced true so
        /// the next dispatch fires even if nothing differed. ActiveUnitStatType,
        /// ShowOnlyMaxLevelUnits and ShowOnlyUnitsWithAllMaterials keep their values.
        /// </summary>
        public void Reset()
        {
            affinityFilters.Clear();
            InitAffinityFilters();
            ShowInUseUnits      = true;
            ShowNotInUseUnits   = true;
            ShowPromotionPips   = false;
            SkillFilter         = SkillFilters.All;
            SortType            = SortTypes.Attack;
            PvPSortType         = SortTypes.Attack;
            sortOrder           = SortOrders.Descending;
            changed             = true;
        }

        public bool ShouldShowAffinity( AffinityGroups affinity )
        {
            return affinityFilters.Contains( affinity );
        }
        
        public void ToggleAffinity( AffinityGroups affinity, bool active )
        {
            // Turning on a group already shown, or off a group already hidden, raises nothing,
            // because the add and remove methods check membership first.
            if (active)
            {
                AddAffinityFilter(affinity);
            }
            else
            {
                RemoveAffinityFilter(affinity);
            }
        }

        public void AddAffinityFilter( AffinityGroups affinity )
        {
            if (affinityFilters.Contains( affinity ))
            {
                return;
            }

            affinityFilters.Add( affinity );
            changed = true;
        }

        public void RemoveAffinityFilter( AffinityGroups affinity )
        {
            if (!affinityFilters.Contains( affinity ))
            {
                return;
            }

            affinityFilters.Remove( affinity );
            changed = true;
        }

        /// <summary>
        /// Only when this is set does IsFiltering count hidden in-use or not-in-use units as
        /// filtering. UsesShowPromotionPipsFlag is not read by this class.
        /// </summary>
        public bool UsesInUseFlag = false;
        public bool UsesShowPromotionPipsFlag = false;
        public SkillFilters SkillFilter
        {
            get
            {
                return skillFilter;
            }
            set
            {
                if (value == skillFilter)
                    return;

                skillFilter = value;
                changed = true;
            }
        }

        public bool IsFiltering
        {
            get
            {
                // True when any choice narrows the list: a skill filter other than All, any of the
                // four affinity groups missing, a hidden use state while UsesInUseFlag is on, or
                // the max-level or all-materials limit. The && short-circuits, so ShowInUseUnits
                // triggers its first PlayerPrefs load here only when UsesInUseFlag is true.
                return( 
                    ( SkillFilter != SkillFilters.All ) 
                    || 
                    ( affinityFilters.Count != 4 )
                    ||
                    ( UsesInUseFlag && !ShowInUseUnits )
                    ||
                    ( UsesInUseFlag && !ShowNotInUseUnits )
                    ||
                    ShowOnlyMaxLevelUnits
                    ||
                    ShowOnlyUnitsWithAllMaterials
                    );
            }
        }
    }
}
