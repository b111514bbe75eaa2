/*
 * Describes one first-time tutorial event read from a spreadsheet row, together with the
 * conditions that gate it. InitFromJSON fills the fields and parses the comma-separated trigger
 * column into Trigger objects. OnAfterDeserialize separately splits ActionData into ActionDataMap,
 * which the GetActionData accessors read. CanTrigger checks the triggers against live player and
 * battle state. After loading, the manifest orders events with SortOnGroupIndex and writes their
 * EventDependencies.
 */
using Core;
using Poker.Client.GameStates.Battle;
using Poker.Shared.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace Poker.Shared.DataModel
{
    [System.Serializable]
    public class FTUEEvent : ISerializationCallbackReceiver, IJSONInitializable
    {
        public const string FTUE_FIRST_VISIT_UPGRADE = "FTUE_FIRST_VISIT_UPGRADE";

        [System.Serializable]
        public enum Actions
        {
            None,
            Narrative,
            EnterBattle,
            Tip,
            Dialog,
            DealOverride
        }

        [System.Serializable]
        public class Trigger
        {
            /// <summary>
            /// Only MissionComplete, EnemyHasDefense, AcquiredUnitClass and PlayerRequirementId are
            /// checked by CanTrigger; the other values never block an event.
            /// </summary>
            [System.Serializable]
            public enum Conditions
            {
                Unknown,
                Once,
                FTUEEventTriggered,
                MissionComplete,
                EnemyHasDefense,
                AcquiredUnitClass,
                PlayerRequirementId
            }

            [SerializeField]
            public Conditions Condition = Conditions.Unknown;
            /// <summary>
            /// Argument for the condition, such as a mission id or unit class; empty when the
            /// trigger text had no colon part.
            /// </summary>
            [SerializeField]
            public string ConditionData = null;

            public Trigger() { }

            public Trigger(Conditions condition, string data)
            {
                this.Condition = condition;
                this.ConditionData = data;
            }
        }

        [SerializeField] public string Key = null;
        [SerializeField] public Trigger[] Triggers;
        [SerializeField] public Actions Action;
        [SerializeField] public string GroupId;
        [SerializeField] public int GroupIndex;
        [SerializeField] public string GroupDependency;
        /// <summary>
        /// Set only when the spreadsheet cell reads exactly "Yes"; exposed through Enabled and
        /// checked first by CanTrigger and HasAcquiredUnitClassTrigger.
        /// </summary>
        [SerializeField] bool enabled;
        [SerializeField] public string ActionData = null;
        /// <summary>
        /// Not read from JSON; FTUEManifest.Init fills it with the keys of earlier events in the
        /// same group.
        /// </summary>
        [SerializeField] public string[] EventDependencies = null;
        [SerializeField] public string GameState = null;
        [SerializeField] public string HeaderStringId = null;
        [SerializeField] public string BodyStringId = null;
        [SerializeField] public string CTA1StringId = null;
        [SerializeField] public string CTA2StringId = null;
        [SerializeField] public string CTA = null;
        [SerializeField] public string AssetKey = null;

        /// <summary>
        /// Built from ActionData by OnAfterDeserialize only; InitFromJSON leaves it empty, so the
        /// GetActionData accessors return their defaults until Unity deserialization has run.
        /// </summary>
        [DoNotSerialize] public StringStringMap ActionDataMap = new StringStringMap();

        public void InitFromJSON(JSONObject srcJson)
        {
            Key = JSONUtils.String(srcJson, "ftueeventid", string.Empty);
            Action = JSONUtils.Enum(srcJson, "action", Actions.None);
            ActionData = JSONUtils.String(srcJson, "actiondata", string.Empty);
            GroupId = JSONUtils.String(srcJson, "ftueeventgroupid", string.Empty);
            GroupIndex = JSONUtils.Integer(srcJson, "ftueeventgroupindex", 0);
            GroupDependency = JSONUtils.String(srcJson, "ftueeventgroupdependency", string.Empty);
            // Any other text, including "yes" or "TRUE", leaves the event disabled.
            enabled = JSONUtils.String(srcJson, "enabled", string.Empty) == "Yes";
            GameState = JSONUtils.String(srcJson, "gamestate", string.Empty);
            HeaderStringId = JSONUtils.String(srcJson, "headerstringid", string.Empty);
            BodyStringId = JSONUtils.String(srcJson, "bodystringid", string.Empty);
            CTA1StringId = JSONUtils.String(srcJson, "cta1stringid", string.Empty);
            CTA2StringId = JSONUtils.String(srcJson, "cta2stringid", string.Empty);
            CTA = JSONUtils.String(srcJson, "cta", string.Empty);
            AssetKey = JSONUtils.String(srcJson, "assetkey", string.Empty);
            // The triggers cell is a comma-separated list of Condition or Condition:data entries;
            // "MissionComplete:m1,Once" yields MissionComplete with data "m1" and Once with empty
            // data.
            string triggerField = JSONUtils.String(srcJson, "triggers", string.Empty);
            List<Trigger> triggerList = new List<Trigger>();
            if (!string.IsNullOrEmpty(triggerField))
            {
                string[] triggerStrings = triggerField.Split(',');
                foreach (string triggerString in triggerStrings)
                {
                    string[] components = triggerString.Split(':');
                    // Unknown is passed as the fallback condition; CanTrigger does not check it,
                    // so such a trigger never blocks the event.
                    Trigger.Conditions conditions = EnumUtils.StringToEnum<Trigger.Conditions>(components[0], Trigger.Conditions.Unknown);
                    Trigger trigger = new Trigger(conditions, components.Length > 1 ? components[1] : string.Empty);  // Condition value is optional
                    triggerList.Add(trigger);
                }
            }
            // An empty cell leaves Triggers as an empty array, never null, which CanTrigger treats
            // as always allowed.
            Triggers = triggerList.ToArray();
	}

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Splits ActionData such as "delay:2,skip:true" into the map entries delay→2 and
        /// skip→true. Entries without a colon are skipped, anything after a second colon is
        /// dropped, and for a repeated key the first value wins.
        /// </summary>
        public void OnAfterDeserialize()
        {
            string[] actionDataStrings = ActionData.Split(',');
            if (actionDataStrings.Length > 0)
            {
                foreach (string actionDataString in actionDataStrings)
                {
                    string[] components = actionDataString.Split(':');
                    if (components.Length > 1 && !ActionDataMap.ContainsKey(components[0]))
                    {
                        ActionDataMap.Add(components[0], components[1]);
                    }
                }
            }
        }

        /// <summary>
        /// All checked triggers must pass for the event to fire; a disabled event never fires, and
        /// an enabled one with no triggers always does.
        /// </summary>
        public bool CanTrigger()
        {
            if (!enabled) return false;
            if (Triggers.Length == 0) return true;
            foreach (Trigger trigger in Triggers)
            {
                switch (trigger.Condition)
                {
                    case Trigger.Conditions.MissionComplete:
                        bool missionComplete = PlayerModel.Instance.IsMissionComplete(trigger.ConditionData);
                        if (!missionComplete) return false;
                        break;
                    case Trigger.Conditions.EnemyHasDefense:
                        // Outside a battle there is no controller, so this condition fails.
                        if (BattleController.Instance == null) return false;
                        bool hasDefenseUnit = false;
                        foreach (EnemyUnitModel enemyUnitModel in BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits)
                        {
                            // One enemy with DEF above zero is enough.
                            if (enemyUnitModel.DEF > 0)
                            {
                                hasDefenseUnit = true;
                                break;
                            }
                        }
                        if (!hasDefenseUnit) return false;
                        break;
                    case Trigger.Conditions.AcquiredUnitClass:
                        bool hasAcquiredUnitClass = false;
                        foreach (PlayerUnitVO playerUnitVO in PlayerModel.Instance.Inventory.Units.Values)
                        {
                            // Exact, case-sensitive match of the class name against any owned
                            // unit.
                            if (playerUnitVO.UnitDef.UnitClass == trigger.ConditionData)
                            {
                                hasAcquiredUnitClass = true;
                                break;
                            }
                        }
                        if (!hasAcquiredUnitClass) return false;
                        break;
                    case Trigger.Conditions.PlayerRequirementId:
                        // A failed requirement blocks the event; later triggers are still checked.
                        if (!PlayerRequirementManager.Check(trigger.ConditionData)) return false;
                        break;
                }
            }
            return true;
        }

        public bool Enabled { get { return enabled; } set { enabled = value; } }

        /// <summary>
        /// Orders events by ascending GroupIndex for List.Sort in FTUEManifest.
        /// </summary>
        public static int SortOnGroupIndex(FTUEEvent a, FTUEEvent b)
        {
            return a.GroupIndex.CompareTo(b.GroupIndex);
        }

        /// <summary>
        /// Returns defaultValue when the key is absent or its text is not an integer; "3" gives 3,
        /// and "abc" gives defaultValue.
        /// </summary>
        public int GetActionDataInt(string key, int defaultValue)
        {
            string value;
            if (!ActionDataMap.TryGetValue(key, out value)) return defaultValue;

            int valueInt;
            if (!int.TryParse(value, out valueInt)) return defaultValue;

            return valueInt;
        }

        public string GetActionDataString(string key, string defaultValue)
        {
            string value;
            if (!ActionDataMap.TryGetValue(key, out value)) return defaultValue;

            return value;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case, not the "Yes" used by the
        /// enabled column; other text gives defaultValue.
        /// </summary>
        public bool GetActionDataBool(string key, bool defaultValue)
        {
            string value;
            if (!ActionDataMap.TryGetValue(key, out value)) return defaultValue;

            bool valueBool;
            if (bool.TryParse(value, out valueBool))
            {
                return valueBool;
            }
            
            return defaultValue;
        }

        /// <summary>
        /// True only for an enabled event that has an AcquiredUnitClass trigger naming exactly this
        /// class; it ignores the other triggers and does not check what the player owns.
        /// </summary>
        public bool HasAcquiredUnitClassTrigger(string unitClass)
        {
            if (!enabled) return false;
            if (Triggers.Length == 0) return false;
            foreach (Trigger trigger in Triggers)
            {
                if (trigger.Condition == Trigger.Conditions.AcquiredUnitClass && trigger.ConditionData == unitClass)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Multi-line debug dump; the CTA fields and triggers are not included.
        /// </summary>
        public override string ToString()
        {
            string str = "[FTUEEvent]";
            str += "\nKey: " + Key;
            str += "\nAction: " + Action.ToString();
            str += "\nAction Data: " + ActionData;
            str += "\nGroup Id: " + GroupId;
            str += "\nGroup Index: " + GroupIndex.ToString();
            str += "\nGroup Dependency: " + GroupDependency;
            str += "\nEnabled: " + Enabled.ToString();
            str += "\nGame State: " + GameState;
            str += "\nHeader String: " + HeaderStringId;
            str += "\nBody String: " + BodyStringId;
            str += "\nAsset Key: " + AssetKey;
            str += "\nDependencies";
            foreach (string dependency in EventDependencies)
            {
                str += "\n\t" + dependency;
            }
            return str;
        }
    }
}
