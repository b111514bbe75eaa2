/*
 * Models numeric battle stats whose value is a base plus two sets of keyed deltas, clamped to
 * limits. BattleStat keeps base deltas, which fold into BaseValue, and modifier deltas, which sum
 * to Modifier. Each Record or Remove call first saves the current Value as PreviousValue, then
 * raises StatChanged with that old value unless SendEvents is off. BattleStatContainer owns stats
 * by name, subscribes to each one it creates, and re-raises their changes through its own event
 * without the old value. Stats can also be read directly as float or int through implicit
 * conversions.
 */
using UnityEngine;
using System.Collections.Generic;

using Poker.Client.GameStates.Battle;

namespace Poker.Shared.DataModel{
    /*
     * Encapsulates a single battle stat (Attack, Defense,
     * etc). The value for a stat is computed like this:
     * 
     * Value = Clamp(BaseValue + Modifier, MinValue, MaxValue)
     */
    public class BattleStat
    {
        /// <summary>
        /// Standard stat names used as container keys; the container accepts any other string as
        /// well.
        /// </summary>
        public const string DEF = "DEF";
        public const string ATK = "ATK";
        public const string AVG_ATK = "AVG_ATK";
        public const string HP = "HP";
        public const string RCV = "RCV";
        public const string COIN_ADD = "COIN_ADD";
        public const string COIN_ADD_PERCENTAGE = "COIN_ADD_PERCENTAGE";
        public const string XP_ADD_PERCENTAGE = "XP_ADD_PERCENTAGE";
		public const string AFFINITY_BOOST_MULTIPLIER = "AFFINITY_BOOST_MULTIPLIER";
        public const string CRIT_CHANCE = "CRIT_CHANCE";
		public const string CRIT_DAMAGE = "CRIT_DAMAGE";
		
		
		/// <summary>
		/// Receives the stat and its Value as it was before the change; the new value is read from
		/// the stat itself.
		/// </summary>
		public delegate void StatChangedHandler( BattleStat stat, float oldValue );
        public event StatChangedHandler StatChanged;


        public readonly string Name;
        /// <summary>
        /// Raw base value; BaseValue adds the recorded base deltas on top of it.
        /// </summary>
        private float baseValue;
        /// <summary>
        /// The limits default to the full float range, so nothing is clamped until MinValue or
        /// MaxValue is set.
        /// </summary>
        private float minValue = float.MinValue;
		private float maxValue = float.MaxValue;
        /// <summary>
        /// Value captured at the start of the most recent Record or Remove call.
        /// </summary>
        private float previousValue;
        public bool SendEvents = true;
        /// <summary>
        /// Modifier deltas per owner key; reusing a key accumulates into the same entry.
        /// </summary>
        private Dictionary<object, float> recordedDeltas = new Dictionary<object, float>();
        /// <summary>
        /// Base deltas per owner key, summed into BaseValue rather than into Modifier.
        /// </summary>
        private Dictionary<object, float> recordedBaseDeltas = new Dictionary<object, float>();

        public BattleStat(string name, float baseValue, float modifier)
        {
            this.Name = name;
            this.baseValue = baseValue;
        }

        /// <summary>
        /// Copies only the name and the raw base value; the copy starts with no deltas, default
        /// limits and no subscribers.
        /// </summary>
        public BattleStat(BattleStat src)
        {
            this.Name = src.Name;
            this.baseValue = src.baseValue;
        }

        /// <summary>
        /// Adds delta under key, first trimming it so BaseValue + Modifier stays within the limits.
        /// Example: base 10, Modifier 0, max 12, delta +5 gives a stored delta of 2; a second +5
        /// under the same key then adds 0.
        /// </summary>
        public void RecordDelta(object key, float delta)
        {
            previousValue = Value;
            float valunclamped = BaseValue + Modifier;
            if (valunclamped + delta > maxValue)
                delta = maxValue - valunclamped;
            if (valunclamped + delta < minValue)
                delta = minValue - valunclamped;

            // Repeated calls with the same key add up rather than replace.
            if (recordedDeltas.ContainsKey(key))
                recordedDeltas[key] += delta;
            else
                recordedDeltas.Add(key, delta);
            
            NotifyStatChanged(previousValue);
        }

        /// <summary>
        /// Uses the same clamping as RecordDelta, but stores the delta among the base deltas, so it
        /// shows in BaseValue and in the GetValueWith/WithoutDelta results that start from
        /// BaseValue.
        /// </summary>
        public void RecordBaseValueDelta( object key, float delta)
        {
            previousValue = Value;
            float valunclamped = BaseValue + Modifier;
            if (valunclamped + delta > maxValue)
                delta = maxValue - valunclamped;
            if (valunclamped + delta < minValue)
                delta = minValue - valunclamped;

            if (recordedBaseDeltas.ContainsKey(key))
                recordedBaseDeltas[key] += delta;
            else
                recordedBaseDeltas.Add(key, delta );

            NotifyStatChanged(previousValue);
        }

        /// <summary>
        /// Removing an unknown key changes nothing but still raises StatChanged.
        /// </summary>
        public void RemoveBaseValueDelta(object key)
        {
            previousValue = Value;

            if (recordedBaseDeltas.ContainsKey(key))
                recordedBaseDeltas.Remove(key);

            NotifyStatChanged(previousValue);
        }

        /// <summary>
        /// Sets the key's delta so that the unclamped total equals the clamped target. Example:
        /// base 10, another key +5, target 20 with max 18 gives a target of 18 and a delta of 18 −
        /// 15 = 3.
        /// </summary>
        public void RecordValue(object key, float value)
        {
            previousValue = Value;
            value = Mathf.Clamp(value, minValue, maxValue);
            if (recordedDeltas.ContainsKey(key))
                recordedDeltas.Remove(key);
            // Must follow the removal above; reading UnclampedValue first would include this key's
            // old delta.
            float delta = value - UnclampedValue;
            recordedDeltas.Add(key, delta);
            NotifyStatChanged(previousValue);
        }

        public void RemoveDelta(object key)
        {
            previousValue = Value;
            if (recordedDeltas.ContainsKey(key))
                recordedDeltas.Remove(key);

            NotifyStatChanged(previousValue);
        }


        /// <summary>
        /// An event is raised only when SendEvents is on and there is at least one subscriber; the
        /// container's handler counts as one.
        /// </summary>
        private void NotifyStatChanged(float oldValue)
        {
            if (SendEvents)
            {
                if (StatChanged != null)
                    StatChanged(this, oldValue);
            }
        }

        /// <summary>
        /// Returns zero for keys that were never recorded or have been removed.
        /// </summary>
        public float GetDelta(object deltaKey)
        {
            if (recordedDeltas.ContainsKey(deltaKey))
                return recordedDeltas[deltaKey];
            return 0;

        }

        /// <summary>
        /// BaseValue plus only this key's modifier delta, ignoring other keys and the limits.
        /// </summary>
        public float GetValueWithDelta(object deltaKey)
        {
            return this.BaseValue + GetDelta(deltaKey);
        }

        /// <summary>
        /// BaseValue plus every modifier delta except this key's, unclamped; keys are compared with
        /// ==, which for object is reference equality.
        /// </summary>
        public float GetValueWithoutDelta(object deltaKey)
        {
            float calc = BaseValue;
            foreach (object key in recordedDeltas.Keys)
            {
                if (key == deltaKey)
                    continue;
                calc += GetDelta(key);
            }
            return calc;
        }
		
		/// <summary>
		/// Changing a limit does not revisit stored deltas; Value applies the new limit on read,
		/// and later Record calls clamp against it.
		/// </summary>
		public float MinValue
		{
			get { return minValue; }
			set { minValue = value;	}
		}
		
		public float MaxValue
		{
			get { return maxValue; }
			set { maxValue = value;	}
		}


        /// <summary>
        /// Raw base plus all base deltas; the setter replaces only the raw part.
        /// </summary>
        public float BaseValue
        {
            get {
                float calc = baseValue;
                foreach (object key in recordedBaseDeltas.Keys)
                    calc += recordedBaseDeltas[key];
                return calc; 
            }
            set { baseValue = value; }
        }

        public float UnaffectedBaseValue
        {
            get { return baseValue; }
        }

        /// <summary>
        /// Clamp(BaseValue + Modifier, MinValue, MaxValue), recomputed on every read.
        /// </summary>
        public float Value
        {
            get
            {
				float val =(BaseValue + Modifier);
                if (val < minValue) val = minValue;
				if (val > maxValue) val = maxValue;
				return val;
			}
        }

        public float UnclampedValue
        {
            get { return BaseValue + Modifier; }
        }

        /// <summary>
        /// Rounds up, so 4.1 gives 5 and -4.9 gives -4.
        /// </summary>
        public int ValueRounded
        {
            get { return Mathf.CeilToInt(this.Value); }
        }

        public float PreviousValue
        {
            get { return previousValue; }
        }

        /// <summary>
        /// Rounded up the same way as ValueRounded.
        /// </summary>
        public int PreviousValueRounded
        {
            get { return Mathf.CeilToInt(previousValue); }
        }

        /// <summary>
        /// Sum of all modifier deltas, unclamped; each delta was clamped only against the total at
        /// the time it was recorded.
        /// </summary>
        public float Modifier
        {
            get
            {
                float totalDelta = 0;
                float delta;
                foreach (object key in recordedDeltas.Keys)
                {
                    delta = recordedDeltas[key];
                    totalDelta += delta;
                }
                return totalDelta;
            }

        }

        public override string ToString()
        {
            return string.Format("BattleStat " + Name + ": BaseValue={0}, Modifier={1}, TotalValue={2}",
                    BaseValue, Modifier, Value);
        }

        /// <summary>
        /// Lets a stat be used directly in float arithmetic as its clamped Value.
        /// </summary>
        public static implicit operator float(BattleStat stat)
        {
            return stat.Value;
        }

        /// <summary>
        /// Rounds up like ValueRounded.
        /// </summary>
        public static implicit operator int(BattleStat stat)
        {
            return Mathf.CeilToInt(stat.Value);
        }

    }


    /// <summary>
    /// Name-keyed set of BattleStat objects that forwards their change events.
    /// </summary>
    public class BattleStatContainer
    {
        public const string LOG_CATEGORY = "Battle Stat Container";

        public delegate void StatChangedHandler(BattleStat stat);

        public event StatChangedHandler StatChanged;

        /// <summary>
        /// Holds one stat per name; Dispose sets it to null, after which any lookup or add throws.
        /// </summary>
        private Dictionary<string, BattleStat> battleStatMap = new Dictionary<string, BattleStat>();

        public BattleStatContainer()
        {
        }

        /// <summary>
        /// Unsubscribes from every stat before dropping the map, so the stats no longer call into
        /// this container.
        /// </summary>
        public void Dispose()
        {
            foreach (BattleStat stat in battleStatMap.Values)
            {
                stat.StatChanged -= OnStatChanged;
            }
            battleStatMap.Clear();
            battleStatMap = null;
        }

        /// <summary>
        /// Returns the existing stat when the name is taken and leaves its base value untouched;
        /// only a newly created stat gets baseValue and the container's handler.
        /// </summary>
        public BattleStat AddBattleStat(string battleStatName, float baseValue, float modifier = 0)
        {
            BattleStat stat = this.FindBattleStat(battleStatName);

            if (stat != null)
            {
                return stat;
            }

            stat = new BattleStat(battleStatName, baseValue, modifier );

            battleStatMap.Add(battleStatName, stat);

            stat.StatChanged += OnStatChanged;

            return stat;
        }
		
		/// <summary>
		/// Adds a copy of src under its name. If that name already exists, the existing stat is
		/// returned and src is ignored.
		/// </summary>
		public BattleStat AddBattleStat(BattleStat src)
		{
			BattleStat stat = this.FindBattleStat(src.Name);

            if (stat != null)
            {
                return stat;
            }

            stat = new BattleStat(src);

            battleStatMap.Add(src.Name, stat);

            stat.StatChanged += OnStatChanged;

            return stat;
		}

        /// <summary>
        /// Drops oldValue; subscribers read the stat for the new value.
        /// </summary>
        public void OnStatChanged(BattleStat battleStat, float oldValue)
        {
            if (StatChanged != null)
                StatChanged(battleStat);
        }

        /// <summary>
        /// Returns null when the name is unknown; no error is logged here.
        /// </summary>
        public BattleStat FindBattleStat(string battleStatName)
        {
			BattleStat stat = null;
			
			battleStatMap.TryGetValue(battleStatName, out stat);
            
			return stat;
        }

        /// <summary>
        /// Logs an error and returns defaultValue for unknown names instead of creating the stat.
        /// </summary>
        public float GetValue(string battleStatName, float defaultValue = 0f)
        {
            BattleStat stat = FindBattleStat(battleStatName);

            if (stat == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate battle stat " + battleStatName);
                return defaultValue;
            }

            return stat.Value;
        }

        public float GetBaseValue(string battleStatName, float defaultValue = 0f)
        {
            BattleStat stat = FindBattleStat(battleStatName);

            if (stat == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate battle stat " + battleStatName);
                return defaultValue;
            }

            return stat.BaseValue;
        }

        public float GetModifier(string battleStatName, float defaultValue = 0f)
        {
            BattleStat stat = FindBattleStat(battleStatName);

            if (stat == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate battle stat " + battleStatName);
                return defaultValue;
            }

            return stat.Modifier;
        }

        public void List()
        {
            foreach (BattleStat stat in battleStatMap.Values)
            {
                Core.Logger.Log(LOG_CATEGORY, stat.ToString());
            }
        }

        /// <summary>
        /// Unsubscribes before removing, so the removed stat no longer raises the container's
        /// event.
        /// </summary>
        public void RemoveStat(string battleStatName)
        {
            if (battleStatMap.ContainsKey(battleStatName))
            {
                BattleStat stat = battleStatMap[battleStatName];
                stat.StatChanged -= OnStatChanged;
                battleStatMap.Remove(battleStatName);
            }

        }

        /// <summary>
        /// Unlike GetValue, an unknown name creates and registers a stat with base 0, so the
        /// indexer never returns null.
        /// </summary>
        public BattleStat this[string battleStatName]
        {
            get
            {
                BattleStat stat = FindBattleStat(battleStatName);

                if (stat == null)
                {
                    stat = AddBattleStat(battleStatName, 0, 0);
                }
                return stat;
            }
        }

        /// <summary>
        /// Returns a fresh list on each call; the stats in it are the live instances.
        /// </summary>
        public List<BattleStat> AllBattleStats
        {
            get
            {
                List<BattleStat> stats = new List<BattleStat>();
                foreach (BattleStat stat in battleStatMap.Values)
                {
                    stats.Add(stat);
                }
                return stats;
            }
        }

    }
}
