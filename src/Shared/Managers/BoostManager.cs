/*
 * Loads boost definitions from a JSON text asset, builds boost instances by reflection from a
 * fixed id-to-class table, and tracks which boosts are active and how often each definition has
 * been used. A boost moves through CreateBoost and then ActivateBoost. It ends with
 * DeactivateBoost or, for cancelable boosts, with ConfirmUseCancelableBoost, which charges chips
 * and records the use. All state is static and shared, so Init (which calls Dispose first) must
 * run before any lookup. Every activation turns BoostsEnabled off until a deactivation turns it
 * back on, and the recorded use counts drive the cost and use-limit queries.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

using UnityEngine;

using Core;
using Core.JSON;
using Logger = Core.Logger;

using Poker.Client.GameStates.Battle;
using Poker.Shared.DataModel;

namespace Poker.Shared.Managers {
    public static class BoostManager {
        //--------------------------------------------------------------------

        public delegate void BoostsEnabledChangedHandler(bool enabled);

        public delegate void ActivatedHandler(Boost boost);

        public delegate void DeactivatedHandler(Boost boost);

        //--------------------------------------------------------------------

        public static event BoostsEnabledChangedHandler BoostsEnabledChanged;

        /// <summary>
        /// Raised when a boost's use is committed. Non-cancelable boosts raise it at activation and
        /// cancelable ones at confirmation.
        /// </summary>
        public static event ActivatedHandler Activated;

        /// <summary>
        /// Raised on every successful DeactivateBoost, whether or not the boost's use was ever
        /// committed.
        /// </summary>
        public static event DeactivatedHandler Deactivated;

        //--------------------------------------------------------------------

        private static Dictionary<string, BoostDef> boostDefMap = new Dictionary<string, BoostDef>();
        /// <summary>
        /// Maps a definition id to the Boost subclass that CreateBoost instantiates. Only Init
        /// fills it, so an id missing here can be neither created nor validated.
        /// </summary>
        private static Dictionary<string, Type> boostTypeMap = new Dictionary<string, Type>();
        /// <summary>
        /// Use record per definition. An entry is created on first activation and removed only by
        /// ClearBoostHistory or Dispose.
        /// </summary>
        private static Dictionary<BoostDef, BoostHistory> boostHistoryMap = new Dictionary<BoostDef, BoostHistory>();

        private static List<BoostDef> availableBoostDefs = new List<BoostDef>();
        /// <summary>
        /// Boosts currently between ActivateBoost and DeactivateBoost. Membership is checked with
        /// List.Contains.
        /// </summary>
        private static List<Boost> activeBoosts = new List<Boost>();

        private static string LOG_CATEGORY = "Boost Manager";

        private static bool boostsEnabled = true;

        //--------------------------------------------------------------------

        public static void Init(UnityEngine.Object data) {
            // Dispose empties the type table first, so calling Init again does not hit
            // duplicate-key errors on the Add calls below.
            Dispose();
            TextAsset textAsset = data as TextAsset;

            if (textAsset == null) {
                Logger.LogError(LOG_CATEGORY, "Unable to load boost json source data");
                return;
            }

            JSONObject json = new JSONObject(textAsset.text);

            boostTypeMap.Add("charge", typeof(ChargeBoost));
            boostTypeMap.Add("hold", typeof(HoldBoost));
            boostTypeMap.Add("redeal", typeof(RedealBoost));
            boostTypeMap.Add("reflop", typeof(ReflopBoost));

            // Every definition goes into boostDefMap, and a repeated Id in the JSON makes
            // Dictionary.Add throw, which stops loading. Only definitions flagged Available are
            // offered through AvailableBoostDefs.
            foreach (JSONObject jobject in json["Boosts"].list) {
                BoostDef boostDef = new BoostDef(jobject);
                boostDefMap.Add(boostDef.Id, boostDef);

                if (boostDef.Available) {
                    availableBoostDefs.Add(boostDef);
                }
            }

            // Sorted ascending by Order. List.Sort is not stable, so definitions with equal Order
            // may end up in either order.
            availableBoostDefs.Sort(new System.Comparison<BoostDef>(SortBoostDefs));
        }

        //--------------------------------------------------------------------

        public static Boost CreateBoost(string boostDefId, params System.Object[] constructorParams) {
            Logger.Log(LOG_CATEGORY, "Attempting to create boost " + boostDefId);
            BoostDef boostDef = null;

            if (!boostDefMap.TryGetValue(boostDefId, out boostDef)) {
                Logger.LogError(LOG_CATEGORY, "Unable to locate boost definition " + boostDefId);
                return null;
            }

            Type classType = null;

            if (!boostTypeMap.TryGetValue(boostDef.Id, out classType)) {
                Logger.LogError(LOG_CATEGORY, "Unable to locate boost type for boost definition " + boostDef.Id);
                return null;
            }

            // The definition is always prepended as the first constructor argument, so
            // CreateBoost("hold", x) calls new HoldBoost(boostDef, x). A null params array passes
            // only the definition, and Activator throws if no constructor matches the argument
            // types.
            List<System.Object> extendedConstructorParams = new List<System.Object>();

            extendedConstructorParams.Add(boostDef);

            if (constructorParams != null) {
                extendedConstructorParams.AddRange(constructorParams);
            }

            Boost result = Activator.CreateInstance(classType, extendedConstructorParams.ToArray()) as Boost;

            if (result == null) {
                Logger.LogError(LOG_CATEGORY, "Unable to create boost " + classType.Name);
                return null;
            }

            Logger.Log(LOG_CATEGORY, "Successfully create boost");

            return result;
        }

        //--------------------------------------------------------------------

        private static int SortBoostDefs(BoostDef a, BoostDef b) {
            // Example: Order 2 against Order 5 gives -1, so the Order 2 definition sorts first.
            return (a.Order < b.Order ? -1 : ((a.Order == b.Order) ? 0 : 1));
        }

        //--------------------------------------------------------------------

        public static bool BoostsEnabled {
            get {
                return boostsEnabled;
            }

            // The event fires on every assignment, even when the value does not change.
            set {
                boostsEnabled = value;

                if (BoostsEnabledChanged != null) {
                    BoostsEnabledChanged(value);
                }
            }
        }

        //--------------------------------------------------------------------

        public static List<BoostDef> AvailableBoostDefs {
            get {
                return availableBoostDefs;
            }
        }

        //--------------------------------------------------------------------

        public static bool ActivateBoost(Boost boost) {
            // A boost object that is already active is rejected without calling Activate a second
            // time.
            if (activeBoosts.Contains(boost)) {
                Logger.LogWarning(LOG_CATEGORY, "Boost " + boost.ToString() + " is already activated");
                return false;
            }

            // Activate runs before the boost is added to the active list and before any history is
            // touched.
            boost.Activate();
            activeBoosts.Add(boost);

            if (boostHistoryMap == null) {
                boostHistoryMap = new Dictionary<BoostDef, BoostHistory>();
            }

            // Initializes a boost history if this is the first use of said boost, or the boost history was deleted prior to use.
            if (!boostHistoryMap.ContainsKey(boost.BoostDef)) {
                boostHistoryMap.Add(boost.BoostDef, new BoostHistory(boost.BoostDef));
            }

            // Cancelable boosts are only tentatively active here. Their use is not counted and
            // Activated is not raised until ConfirmUseCancelableBoost.
            if (!boost.BoostDef.IsCancelable) {
                boostHistoryMap[boost.BoostDef].MarkUsed();

                // Handle alert to appliers
                if (Activated != null) {
                    Activated(boost);
                }
            }

            // Any activation disables boosts globally. They stay off until DeactivateBoost is
            // called with shouldEnableBoosts true, or until Dispose resets the flag.
            BoostsEnabled = false;
            return true;
        }

        //--------------------------------------------------------------------

        public static bool DeactivateBoost(Boost boost, bool shouldEnableBoosts) {
            // Deactivating a boost that is not in the active list does nothing and returns false.
            if (!activeBoosts.Contains(boost)) {
                Logger.LogWarning(LOG_CATEGORY, "Boost " + boost.ToString() + " is not active");
                return false;
            }

            boost.Deactivate();
            activeBoosts.Remove(boost);

            // Handle alert to appliers
            if (Deactivated != null) {
                Deactivated(boost);
            }

            // Passing false leaves boosts disabled after this boost ends.
            if (shouldEnableBoosts) {
                BoostsEnabled = true;
            }

            return true;
        }

        //--------------------------------------------------------------------

        public static void ConfirmUseCancelableBoost(Boost boost) {
            // Handle boost confirmation
            if (boost.BoostDef.IsCancelable) {
                // Does nothing for non-cancelable boosts, whose use ActivateBoost already
                // recorded. The history entry indexed below exists only after ActivateBoost for
                // this definition, so calling this first, or after ClearBoostHistory, throws
                // KeyNotFoundException. The cost is read before MarkUsed so the charge matches the
                // current use count: after one earlier use it is GetCost(1). The chips come from
                // the live battle model, so BattleController.Instance must exist.
                int cost = GetBoostCost(boost.BoostDef);
                BattleController.Instance.BattleModel.PokerModel.ChipCount -= cost;
                boostHistoryMap[boost.BoostDef].MarkUsed();

                // Handle alert to appliers
                if (Activated != null) {
                    Activated(boost);
                }
            }
        }

        //--------------------------------------------------------------------
        
        public static BoostHistory FindBoostHistory(BoostDef boostDef) {
            if (boostHistoryMap == null) {
                return null;
            }

            BoostHistory result = null;
            // TryGetValue leaves result null when the definition has no history.
            boostHistoryMap.TryGetValue(boostDef, out result);
            return result;
        }

        //--------------------------------------------------------------------

        public static int GetBoostCost(BoostDef boostDef) {
            // With a history, the cost depends on the use count through BoostDef.GetCost. Without
            // one, the first price Costs[0] is returned, so Costs must hold at least one value.
            BoostHistory boostHistory = FindBoostHistory(boostDef); 

            if (boostHistory != null) {
                return boostDef.GetCost(boostHistory.UseCount);
            }

            // Returns the cheapest cost
            return boostDef.Costs[0];
        }

        //--------------------------------------------------------------------

        public static int GetBoostCount(BoostDef boostDef) {
            // A definition that has never been activated reports zero uses.
            BoostHistory boostHistory = FindBoostHistory(boostDef);

            if (boostHistory != null) {
                return boostHistory.UseCount;
            }

            return 0;
        }

        //--------------------------------------------------------------------

        public static bool CheckBoostUseCount(BoostDef boostDef) {
            // Example: Uses 3 with UseCount 3 gives false, while a definition that was never used
            // always passes.
            BoostHistory boostHistory = FindBoostHistory(boostDef);

            if (boostHistory == null) {
                return true;
            } else {
                return (boostDef.Uses > boostHistory.UseCount);
            }
        }

        //--------------------------------------------------------------------

        public static void ClearBoostHistory() {
            // Resets use counts, so costs and use limits start over. Active boosts and loaded
            // definitions are kept.
            boostHistoryMap.Clear();
        }

        //--------------------------------------------------------------------

        public static BoostDef FindBoostDef(string boostDefId) {
            BoostDef result = null;

            // An unknown id logs a warning and returns null.
            if (!boostDefMap.TryGetValue(boostDefId, out result)) {
                Logger.LogWarning(LOG_CATEGORY, "Unable to locate a boost def with id " + boostDefId);
                return null;
            }

            return result;
        }

        //--------------------------------------------------------------------

        public static bool Validate(string boostDefId) {
            // Returns true when there is nothing to check: an unknown id, no registered class, or
            // no public static Validator on that class. Only an existing validator can reject a
            // definition.
            BoostDef boostDef = FindBoostDef(boostDefId);

            if (boostDef == null) {
                Logger.LogError(LOG_CATEGORY, "No boost definition found for id " + boostDefId);
                return true;
            }

            Type classType = null;

            if (!boostTypeMap.TryGetValue(boostDefId, out classType)) {
                return true;
            }

            MethodInfo validatorMethod = classType.GetMethod("Validator", BindingFlags.Public | BindingFlags.Static);

            if (validatorMethod == null) {
                Logger.LogWarning(LOG_CATEGORY, "No avaliable validator on boost type " + classType.Name);
                return true;
            }

            // Validator receives the definition as its only argument, and its result is unboxed to
            // bool. Any exception it throws arrives wrapped in TargetInvocationException.
            return (bool)validatorMethod.Invoke(null, new System.Object[] { boostDef });
        }

        //--------------------------------------------------------------------

        public static void Dispose() {
            // Event subscribers are kept. boostsEnabled is reset through the field, so
            // BoostsEnabledChanged is not raised.
            activeBoosts.Clear();
            boostDefMap.Clear();
            boostTypeMap.Clear();
            boostHistoryMap.Clear();
            availableBoostDefs.Clear();

            boostsEnabled = true;
        }
    }
}
