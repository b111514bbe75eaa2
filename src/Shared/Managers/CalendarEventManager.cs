/*
 * Loads timed events and their effects from a JSON text asset, attaches each effect to its event,
 * and answers mission-set and gacha queries from those effects. Effects sit under fixed JSON
 * category keys. Each key maps to an effect class that is created by reflection and filled by
 * JSONSerializer. The effect classes' static Get lookups supply the effect for a mission set or
 * gacha id, and the owning event's IsAvailable decides whether it counts. Init must run first, and
 * it clears the previous load only after the new asset is found.
 */
using System;
using System.Collections.Generic;
using Core.JSON;
using Poker.Shared.DataModel;
using Core;

namespace Poker.Shared.Managers {
    public static class CalendarEventManager {
        private const string LOG_CATEGORY = "Calendar Event Manager";

        /// <summary>
        /// Each string is both the JSON field name for an effect category and its key in
        /// calendarEventEffectClassMap, so changing one changes which JSON field is read.
        /// </summary>
        public const string MISSION_SET_AVAILABILITY = "Mission Set Availability Effects";
        public const string MISSION_SET_ENERGY_COST = "Mission Set Energy Cost Effects";
        public const string MISSION_SET_COIN_YIELD = "Mission Set Coin Yield Effects";
        public const string MISSION_SET_XP_YIELD = "Mission Set XP Yield Effects";
        public const string MISSION_SET_UNIT_SPAWN_CHANCE = "Mission Set Unit Spawn Chance Effects";
        public const string GACHA_EVENT = "Gacha Event Effects";

        /// <summary>
        /// Event definitions by id. The first definition seen for an id wins.
        /// </summary>
        private static Dictionary<string, CalendarEventDef> eventMap = new Dictionary<string, CalendarEventDef>();
        /// <summary>
        /// Reverse link from each effect instance to the event it was attached to.
        /// </summary>
        private static Dictionary<BaseCalendarEventEffect, CalendarEventDef> effectToEventMap = new Dictionary<BaseCalendarEventEffect, CalendarEventDef>();
        /// <summary>
        /// Category name to effect class. It is null until Init builds it, and Dispose sets it back
        /// to null.
        /// </summary>
        private static Dictionary<string, Type> calendarEventEffectClassMap = null;

        public static void Init(UnityEngine.Object data) {
            UnityEngine.TextAsset textAsset = data as UnityEngine.TextAsset;

            // This return happens before Dispose, so a missing asset leaves the previous events
            // and effects in place.
            if (textAsset == null) {
                Logger.LogError(LOG_CATEGORY, "Unable to locate JSON");
                return;
            }

            JSONObject json = new JSONObject(textAsset.text);

            if (json == null) {
                Logger.LogError(LOG_CATEGORY, "JSON data is null");
                return;
            }

            // Dispose nulls the class map, so the block below rebuilds it on every Init.
            Dispose();

            if (calendarEventEffectClassMap == null) {
                calendarEventEffectClassMap = new Dictionary<string, Type>();
                calendarEventEffectClassMap.Add(GACHA_EVENT, typeof(Gacha_CalendarEventEffect));
                calendarEventEffectClassMap.Add(MISSION_SET_AVAILABILITY, typeof(MissionSetAvailability_CalendarEventEffect));
                calendarEventEffectClassMap.Add(MISSION_SET_COIN_YIELD, typeof(MissionSetCoinYield_CalendarEventEffect));
                calendarEventEffectClassMap.Add(MISSION_SET_ENERGY_COST, typeof(MissionSetEnergyCost_CalendarEventEffect));
                calendarEventEffectClassMap.Add(MISSION_SET_UNIT_SPAWN_CHANCE, typeof(MissionSetUnitSpawnChance_CalendarEventEffect));
                calendarEventEffectClassMap.Add(MISSION_SET_XP_YIELD, typeof(MissionSetXPYield_CalendarEventEffect));
            }

            

            // Events load before effects because each effect is attached by looking up its EventId
            // in eventMap. Duplicate event ids keep the first definition.
            foreach (JSONObject entry in json["Events"].list) {
                CalendarEventDef item = CalendarEventDef.Deserialize(entry);

                if (item == null) {
                    continue;
                }

                if (eventMap.ContainsKey(item.Id)) {
                    Logger.LogWarning(LOG_CATEGORY, "Entry exists more than once: " + item.Id);
                    continue;
                }
                else {
                    eventMap.Add(item.Id, item);
                }

            }

            // Only the categories registered in the class map are read, and a category missing
            // from the JSON is skipped. Any other top-level field is ignored.
            foreach (string effectCategory in calendarEventEffectClassMap.Keys) {
                if (!json.HasField(effectCategory)) {
                    continue;
                }

                foreach (JSONObject effectObject in json[effectCategory].list) {
                    BaseCalendarEventEffect effect = CreateEffectClass(effectCategory, effectObject);

                    if (effect == null) {
                        continue;
                    }

                    CalendarEventDef eventDef;

                    // An effect that names an unknown event is logged and dropped, so it is
                    // attached to no event.
                    if (!eventMap.TryGetValue(effect.EventId, out eventDef)) {
                        Logger.Log(LOG_CATEGORY, "Event effect is mapped to bad id: " + effect.EventId);
                        continue;
                    }

                    eventDef.AddEffect(effect);
                    // Each effect is a fresh instance, so this Add does not meet an existing key.
                    effectToEventMap.Add(effect, eventDef);
                }
            }

            foreach (CalendarEventDef def in eventMap.Values) {
                Logger.Log(LOG_CATEGORY, def.ToString());
            }
        }

        private static BaseCalendarEventEffect CreateEffectClass(string effectCategory, JSONObject json) {
            Type type = FindCalendarEventEffectClass(effectCategory);

            if (type == null) {
                Logger.Log(LOG_CATEGORY, "Effect class for category: " + effectCategory + " does not exist.");
                return null;
            }

            // The effect class needs a public parameterless constructor. Its fields are then
            // filled from the JSON object for that effect.
            BaseCalendarEventEffect effect = Activator.CreateInstance(type) as BaseCalendarEventEffect;
            JSONSerializer.Deserialize(json, effect);
            return effect;
        }

        private static Type FindCalendarEventEffectClass(string effectCategory) {
            Type res = null;
            // TryGetValue leaves res null for an unregistered category.
            calendarEventEffectClassMap.TryGetValue(effectCategory, out res);
            return res;
        }

        //--------------------------------------------------------------------

        public static CalendarEventDef GetMissionAvailabilityEvent(string missionSetId) {

            // With DEBUG_EnableAllMissions set, no availability event is reported for any mission
            // set.
            if (MissionManager.DEBUG_EnableAllMissions) {
                return null;
            }

            MissionSetAvailability_CalendarEventEffect effect = MissionSetAvailability_CalendarEventEffect.Get(missionSetId);

            if (effect == null) {
                return null;
            }

            // Returns the event whether or not it is currently available, leaving that check to
            // the caller.
            return GetEventDef(effect.EventId);
        }

        //--------------------------------------------------------------------

        public static CalendarEventDef GetMissionSetCoinBonusEvent(string missionId) {
            MissionSetCoinYield_CalendarEventEffect effect = MissionSetCoinYield_CalendarEventEffect.Get(missionId);

            if (effect == null) {
                return null;
            }

            // Like the availability lookup, this returns the event without checking IsAvailable.
            return GetEventDef(effect.EventId);
        }

        //--------------------------------------------------------------------

        public static float GetActiveMissionSetCoinMultiplier(string missionId) {
            // Returns 0 when there is no coin-yield effect, or when its event is missing or
            // unavailable. Example: an effect with Multiplier 2 on an available event returns 2,
            // and the same effect on an unavailable event returns 0.
            MissionSetCoinYield_CalendarEventEffect effect = MissionSetCoinYield_CalendarEventEffect.Get(missionId);

            if (effect == null) {
                return 0;
            }

            CalendarEventDef def = GetEventDef(effect.EventId);

            if (def == null || !def.IsAvailable) {
                return 0;
            }

            return effect.Multiplier;
        }

        //--------------------------------------------------------------------

        public static CalendarEventDef GetMissionSetXPBonusEvent(string missionId) {
            MissionSetXPYield_CalendarEventEffect effect = MissionSetXPYield_CalendarEventEffect.Get(missionId);

            if (effect == null) {
                return null;
            }

            // Returns the event without checking IsAvailable.
            return GetEventDef(effect.EventId);
        }

        //--------------------------------------------------------------------

        public static float GetActiveMissionSetXPMultiplier(string missionId) {

            // Same rules as the coin multiplier, using the XP-yield effect: 0 unless the effect
            // exists and its event is available.
            MissionSetXPYield_CalendarEventEffect effect = MissionSetXPYield_CalendarEventEffect.Get(missionId);

            if (effect == null) {
                return 0;
            }

            CalendarEventDef def = GetEventDef(effect.EventId);

            if (def == null || !def.IsAvailable) {
                return 0;
            }

            return effect.Multiplier;
        }

        //--------------------------------------------------------------------

        public static CalendarEventDef GetEventDef(string eventDefId) {
            CalendarEventDef def;
            // An unknown id gives null.
            if (eventMap.TryGetValue(eventDefId, out def)) {
                return def;
            }
            return null;
        }

        //--------------------------------------------------------------------

        public static bool IsGachaActive(string gachaId) {
            // True only when a gacha effect exists and its event is currently available.
            return (GetActiveGachaEvent(gachaId) != null);
        }

        //--------------------------------------------------------------------

        public static Gacha_CalendarEventEffect GetGachaEvent(string gachaId) {
            // Returns the effect regardless of whether its event is available.
            Gacha_CalendarEventEffect effect = Gacha_CalendarEventEffect.Get(gachaId);

            if (effect == null) {
                return null;
            }

            return effect;
        }

        //--------------------------------------------------------------------

        public static CalendarEventDef GetActiveGachaEvent(string gachaId) {
            // Like GetGachaEvent, but it returns the owning event, and only when that event's
            // IsAvailable is true.
            Gacha_CalendarEventEffect effect = Gacha_CalendarEventEffect.Get(gachaId);

            if (effect == null) {
                return null;
            }

            CalendarEventDef def = GetEventDef(effect.EventId);

            if (def == null || !def.IsAvailable) {
                return null;
            }

            return def;
        }

        //--------------------------------------------------------------------

        private static void Dispose() {
            // Besides the manager's own maps, this empties the static effectMap of the gacha,
            // availability, coin-yield and XP-yield effect classes.
            if (eventMap != null) {
                eventMap.Clear();
            }

            if (effectToEventMap != null) {
                effectToEventMap.Clear();
            }

            calendarEventEffectClassMap = null;

            if (Gacha_CalendarEventEffect.effectMap != null) {
                Gacha_CalendarEventEffect.effectMap.Clear();
            }

            if (MissionSetAvailability_CalendarEventEffect.effectMap != null) {
                MissionSetAvailability_CalendarEventEffect.effectMap.Clear();
            }

            if (MissionSetCoinYield_CalendarEventEffect.effectMap != null) {
                MissionSetCoinYield_CalendarEventEffect.effectMap.Clear();
            }

            if (MissionSetXPYield_CalendarEventEffect.effectMap != null) {
                MissionSetXPYield_CalendarEventEffect.effectMap.Clear();
            }
        } 
    }
}
