/*
 * Holds the skill system as process-wide static state. Init turns a manifest into id-keyed
 * dictionaries that the Find helpers read; the manifest is either parsed from a JSON text asset or
 * passed in directly, and Dispose empties those dictionaries again. CreateSkill builds SkillModel
 * instances that start in the inactive list. NotifyTriggerLocation tests them and ActivateSkill
 * moves matching ones to the active list, while DeactivateSkill and ResolveEndOfTurn move them
 * back. Notify walks the active skills one at a time through a queue, pausing while a skill has
 * effects running and resuming from that skill's AllSkillEffectsApplied event. Init must run
 * before skills are created or effect classes are registered, because its Dispose call also
 * empties the effect class registry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Shared.Managers
{
    /// <summary>
    /// Every member is static, so all callers share one set of definition maps, one pair of skill
    /// lists and a single notification queue, which can hold only one Notify sequence at a time.
    /// </summary>
    public static class SkillManager
    {
        public const string LOG_CATEGORY = "Skill Manager";

        #region Events
        /// <summary>
        /// Handlers for the events below take the SkillModel concerned; the two parameterless
        /// handlers signal completion across the whole manager.
        /// </summary>
        public delegate void SkillActivatedHandler(SkillModel skillModel);
        public delegate void SkillTurnIncrementedHandler(SkillModel skillModel);
        public delegate void SkillDeactivatedHandler(SkillModel skillModel);
        public delegate void AllSkillEffectsAppliedHandler();
        public delegate void NotificationsCompleteHandler();

        // Active skill events
        public static event SkillActivatedHandler SkillActivated;
        /// <summary>
        /// Raised by ResolveEndOfTurn for each active skill whose turn counter advanced without
        /// expiring it; an expiring skill raises SkillDeactivated instead.
        /// </summary>
        public static event SkillTurnIncrementedHandler SkillTurnIncremented;
        /// <summary>
        /// Raised by DeactivateSkill after the model is back in the inactive list, including when
        /// ActivateSkill displaces an older model of the same buff skill.
        /// </summary>
        public static event SkillDeactivatedHandler SkillDeactivated;
        /// <summary>
        /// Raised when any active skill finishes applying its effects and no active skill still has
        /// effects in progress, so it marks everything settling rather than one skill finishing.
        /// </summary>
        public static event AllSkillEffectsAppliedHandler AllSkillEffectsApplied;
        /// <summary>
        /// Raised once at the end of every Notify sequence: at once when no active skill matched
        /// the collection filter, otherwise after the last queued skill was notified and its
        /// effects applied.
        /// </summary>
        public static event NotificationsCompleteHandler NotificationsComplete;
        #endregion

        // Skill data model classes
        private static SkillManifest skillManifest;

        // Access to entire skill def tree
        private static Dictionary<string, SkillDef> skillDefMap;

        // Mapping between skill announce def Ids and skill announce def objects
        private static Dictionary<string, SkillAnnounceDef> skillAnnounceDefMap;

        // Mapping between skill icon def Ids and skill icon def objects
        private static Dictionary<string, SkillIconDef> skillIconDefMap;

        // Mapping between skill category def Ids and skill category def objects
        private static Dictionary<string, SkillCategoryDef> skillCategoryDefMap;

        // Mapping between skill buff type def Ids and skill buff type def objects
        private static Dictionary<string, SkillBuffTypeDef> skillBuffTypeDefMap;

        // Mapping from skill effect visual fx def Ids to skillEffectVisualFxDefs
        private static Dictionary<string, SkillEffectVisualFxDef> skillEffectVisualFxDefMap;

        // Mapping from skillEffect Ids to skillEffectDefs
        private static Dictionary<string, SkillEffectDef> skillEffectDefMap;

        // Mapping between skillTriggerCriteria Ids and skillTriggerCriteria def objects
        private static Dictionary<string, SkillEffectCriteriaDef> skillTriggerCriteriaMap;

        // Mapping between skillEffectTargetCriteria Ids and skillEffectTargetCriteria def objects
        private static Dictionary<string, SkillEffectCriteriaDef> skillEffectTargetCriteriaMap;

        // Mapping between skill effect ids and their concrete classes
        private static Dictionary<string, Type> skillEffectClassMap = new Dictionary<string, Type>();

        // Support for notification events
        private static SkillDef.TriggerLocations notificationTrigger;   private static PropertyList currentNotificationParameters;
        /// <summary>
        /// Active skills still due to receive the current notification. Notify refills it and
        /// ProcessNextNotification drains it front to back, while notificationTrigger and
        /// currentNotificationParameters keep the call's arguments until it empties.
        /// </summary>
        private static Queue<SkillModel> pendingNotifications = new Queue<SkillModel>();

        // The skills that are waiting for their trigger
        private static List<SkillModel> inactiveSkills = new List<SkillModel>();

        // The skills that are currently active
        private static List<SkillModel> activeSkills = new List<SkillModel>();

        /// <summary>
        /// Filter for Notify and IsSkillCollectionType: None matches every skill, Player matches
        /// Progressive and Passive defs, and Enemy matches Enemy and EnemyPassive defs.
        /// </summary>
        public enum SkillCollectionType
        {
            None = 0,
            Player,
            Enemy
        }

        /// <summary>
        /// Returns the list of active SkillModels
        /// </summary>
        public static List<SkillModel> ActiveSkills
        {
            // Returns the live list itself, so adding or removing entries from outside bypasses
            // ActivateSkill and DeactivateSkill and the events they raise.
            get { return activeSkills; }
        }

        #region Init and cleanup
        #region init
        /// <summary>
        /// Rebuilds all definition lookups from data, which may be a TextAsset holding the manifest
        /// as JSON or an existing SkillManifest asset. Calling it again is allowed because it
        /// starts with Dispose, but that also drops every skill model, pending notification and
        /// registered effect class.
        /// </summary>
        public static void Init(UnityEngine.Object data)
        {
            // If we already have a populated skill manifest, call Dispose to clean it up 
            Dispose();

            Core.TimerUtils.Mark("Loading skills");
            // Mono heap size before loading, compared with the size at the end so the log shows
            // how much the load allocated.
            uint currentMemory = Profiler.GetMonoUsedSize();
            // Depending on the source of the UnityEngine.Object, instantiate the skill manifest

            if (data as TextAsset != null)
            {
                // A TextAsset is parsed into a freshly created SkillManifest. Anything else is
                // cast instead, and if data is neither type the manifest is null and the first
                // array access below throws.
                string jsonString = (data as TextAsset).text;
                var json = new JSONObject(jsonString);
                skillManifest = ScriptableObject.CreateInstance<SkillManifest>();
                skillManifest.Init(new List<JSONObject> { json });
            }
            else
            {
                skillManifest = data as SkillManifest;
            }

            // Create the visual fx def id lookup
            skillEffectVisualFxDefMap = new Dictionary<string, SkillEffectVisualFxDef>(skillManifest.SkillEffectVisualFxDefs.Length);
            // Duplicate ids keep the first entry and log an error for each later one, so a
            // manifest with repeats still loads. For example, two visual fx defs sharing one id
            // leave only the first reachable through FindSkillEffectVisualFxDef. Every map below
            // follows the same pattern.
            foreach (SkillEffectVisualFxDef skillEffectVisualFxDefEntry in skillManifest.SkillEffectVisualFxDefs)
            {
                if (skillEffectVisualFxDefMap.ContainsKey(skillEffectVisualFxDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillEffectVisualFxDefMap already contains key: " + skillEffectVisualFxDefEntry.Id);
                }
                else
                {
                    skillEffectVisualFxDefMap.Add(skillEffectVisualFxDefEntry.Id, skillEffectVisualFxDefEntry);
                }
            }

            // Create the announce def id lookup
            skillAnnounceDefMap = new Dictionary<string, SkillAnnounceDef>(skillManifest.SkillAnnounceDefs.Length);
            foreach (SkillAnnounceDef skillAnnounceDefEntry in skillManifest.SkillAnnounceDefs)
            {
                if (skillAnnounceDefMap.ContainsKey(skillAnnounceDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillAnnounceDefMap already contains key: " + skillAnnounceDefEntry.Id);
                }
                else
                {
                    skillAnnounceDefMap.Add(skillAnnounceDefEntry.Id, skillAnnounceDefEntry);
                }
            }

            // Create the icon def id lookup
            skillIconDefMap = new Dictionary<string, SkillIconDef>(skillManifest.SkillIconDefs.Length);
            foreach (SkillIconDef skillIconDefEntry in skillManifest.SkillIconDefs)
            {
                if (skillIconDefMap.ContainsKey(skillIconDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillIconDefMap already contains key: " + skillIconDefEntry.Id);
                }
                else
                {
                    skillIconDefMap.Add(skillIconDefEntry.Id, skillIconDefEntry);
                }
            }

            // Create the category def id lookup
            skillCategoryDefMap = new Dictionary<string, SkillCategoryDef>(skillManifest.SkillCategoryDefs.Length);
            foreach (SkillCategoryDef skillCategoryDefEntry in skillManifest.SkillCategoryDefs)
            {
                if (skillCategoryDefMap.ContainsKey(skillCategoryDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillCategoryDefMap already contains key: " + skillCategoryDefEntry.Id);
                }
                else
                {
                    skillCategoryDefMap.Add(skillCategoryDefEntry.Id, skillCategoryDefEntry);
                }
            }

            // Create the buff type def id lookup
            skillBuffTypeDefMap = new Dictionary<string, SkillBuffTypeDef>(skillManifest.SkillBuffTypeDefs.Length);
            foreach (SkillBuffTypeDef skillBuffTypeDefEntry in skillManifest.SkillBuffTypeDefs)
            {
                if (skillBuffTypeDefMap.ContainsKey(skillBuffTypeDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillBuffTypeDefMap already contains key: " + skillBuffTypeDefEntry.Id);
                }
                else
                {
                    skillBuffTypeDefMap.Add(skillBuffTypeDefEntry.Id, skillBuffTypeDefEntry);
                }
            }

            // Create the skillTriggerCriteria id lookup
            skillTriggerCriteriaMap = new Dictionary<string, SkillEffectCriteriaDef>(skillManifest.SkillTriggerCriteriaDefs.Length);
            foreach (SkillEffectCriteriaDef skillTriggerCriteriaDefEntry in skillManifest.SkillTriggerCriteriaDefs)
            {
                if (skillTriggerCriteriaMap.ContainsKey(skillTriggerCriteriaDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillTriggerCriteriaMap already contains key: " + skillTriggerCriteriaDefEntry.Id);
                }
                else
                {
                    skillTriggerCriteriaMap.Add(skillTriggerCriteriaDefEntry.Id, skillTriggerCriteriaDefEntry);
                }
            }

            // Create the skillEffectTargetCriteria id lookup
            skillEffectTargetCriteriaMap = new Dictionary<string, SkillEffectCriteriaDef>(skillManifest.SkillEffectTargetCriteriaDefs.Length);
            foreach (SkillEffectCriteriaDef skillEffectTargetCriteriaDefEntry in skillManifest.SkillEffectTargetCriteriaDefs)
            {
                if (skillEffectTargetCriteriaMap.ContainsKey(skillEffectTargetCriteriaDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillEffectTargetCriteriaMap already contains key: " + skillEffectTargetCriteriaDefEntry.Id);
                }
                else
                {
                    skillEffectTargetCriteriaMap.Add(skillEffectTargetCriteriaDefEntry.Id, skillEffectTargetCriteriaDefEntry);
                }
            }

            // Create the skillEffectDefMap id lookup
            skillEffectDefMap = new Dictionary<string, SkillEffectDef>(skillManifest.SkillEffectDefs.Length);
            foreach (SkillEffectDef skillEffectDefEntry in skillManifest.SkillEffectDefs)
            {
                if (skillEffectDefMap.ContainsKey(skillEffectDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillEffectDefMap already contains key: " + skillEffectDefEntry.Id);
                }
                else
                {
                    skillEffectDefMap.Add(skillEffectDefEntry.Id, skillEffectDefEntry);
                }
            }

            // Create the skill def id lookup
            skillDefMap = new Dictionary<string, SkillDef>(skillManifest.SkillDefs.Length);
            // Skill defs are indexed last. CreateSkill, FindSkillDef, FindSkills, ListSkills and
            // the AllEnemySkills and AllPlayerSkills properties all read this map.
            foreach (SkillDef skillDefEntry in skillManifest.SkillDefs)
            {
                if (skillDefMap.ContainsKey(skillDefEntry.Id))
                {
                    Core.Logger.LogError(LOG_CATEGORY, "skillDefMap already contains key: " + skillDefEntry.Id);
                }
                else
                {
                    skillDefMap.Add(skillDefEntry.Id, skillDefEntry);
                }
            }

            Core.TimerUtils.Record(string.Empty);

            // The full skill listing is logged only when running inside the editor.
            if (Application.isEditor)
            {
                ListSkills();
            }

            Core.Logger.Log("Alloc'ed : " + (Profiler.GetMonoUsedSize() - currentMemory));

        }
        #endregion

        #region Dispose
        /// <summary>
        /// Empties every definition map, the effect class registry, both skill lists and the
        /// notification queue, then drops the manifest reference. The maps are cleared rather than
        /// set to null. After a Dispose, the Find lookups that fall back to SkillManifest.Instance
        /// when their map is null return null for every id until Init runs again.
        /// </summary>
        public static void Dispose()
        {
            // Kill the map allocations
            if (skillDefMap != null)
            {
                skillDefMap.Clear();
            }

            if (skillAnnounceDefMap != null)
            {
                skillAnnounceDefMap = null;
            }

            if (skillEffectClassMap != null)
            {
                skillEffectClassMap.Clear();
            }

            if (skillIconDefMap != null)
            {
                skillIconDefMap.Clear();
            }

            if (skillCategoryDefMap != null)
            {
                skillCategoryDefMap.Clear();
            }

            if (skillBuffTypeDefMap != null)
            {
                skillBuffTypeDefMap.Clear();
            }

            if (skillEffectVisualFxDefMap != null)
            {
                skillEffectVisualFxDefMap = null;
            }

            if (skillEffectDefMap != null)
            {
                skillEffectDefMap = null;
            }

            if (skillTriggerCriteriaMap != null)
            {
                skillTriggerCriteriaMap = null;
            }

            if (skillEffectTargetCriteriaMap != null)
            {
                skillEffectTargetCriteriaMap = null;
            }

            // Models are dropped from the lists without their Deactivate being called and without
            // SkillDeactivated being raised.
            if (inactiveSkills != null)
            {
                inactiveSkills.Clear();
            }

            if (activeSkills != null)
            {
                activeSkills.Clear();
            }

            if (pendingNotifications != null)
            {
                pendingNotifications.Clear();
            }

            // Lose the reference
            skillManifest = null;
        }
        #endregion
        #endregion

        /// <summary>
        /// Creates a new instance of SkillModel for the given skillId.
        /// All skills created by this method will be added to the inactiveSkills list.
        /// </summary>
        /// <param name="skillId"></param>
        /// <returns></returns>
        public static SkillModel CreateSkill(string skillId)
        {
            // The literal id none means no skill and yields null without a log. Any other id
            // missing from the map logs an error and also yields null.
            if (!string.IsNullOrEmpty(skillId) && skillId == "none")
            {
                return null;
            }

            SkillDef skillDef = null;
            skillDefMap.TryGetValue(skillId, out skillDef);

            if (skillDef == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate skill def for skill " + skillId);
                return null;
            }

            // Create
            SkillModel skillModel = new SkillModel(skillDef);
            // Each call builds a separate model, so creating the same id twice gives two
            // independent models that are tracked and activated separately. Init runs before the
            // model becomes visible to NotifyTriggerLocation through the inactive list.
            skillModel.Init();

            // By default a skill is inactive
            inactiveSkills.Add(skillModel);

            // All done
            return skillModel;
        }

        #region Skill effect factory
        /// <summary>
        /// Adds a concrete effect type under its id, and Dictionary.Add throws ArgumentException if
        /// that id is already registered. Registration must follow Init, since Init's Dispose call
        /// clears this registry.
        /// </summary>
        public static void RegisterSkillEffectClass(string skillEffectId, Type skillEffectClassType)
        {
            skillEffectClassMap.Add(skillEffectId, skillEffectClassType);
        }

        /// <summary>
        /// Returns null and logs a warning when no class has been registered under the id.
        /// </summary>
        public static Type FindSkillEffectClass(string skillEffectClassId)
        {
            Type type = null;
            skillEffectClassMap.TryGetValue(skillEffectClassId, out type);

            if (type == null)
            {
                Core.Logger.LogWarning("Unable to locate " + skillEffectClassId);
            }

            return type;
        }

        #endregion

        #region Helper methods
        /// <summary>
        /// Reads the map built by Init and returns null with a warning when the id is absent.
        /// Unlike the lookups below, it has no fallback for a null map.
        /// </summary>
        public static SkillDef FindSkillDef(string skillId)
        {
            SkillDef skillDef = null;
            skillDefMap.TryGetValue(skillId, out skillDef);

            if (skillDef == null)
            {
                Core.Logger.LogWarning(LOG_CATEGORY, "Skill def not found with id: " + skillId);
            }
            return skillDef;
        }

		/// <summary>
		/// Reads the local map once Init has built it. Before the first Init the map is null, and
		/// the lookup goes to the SkillManifest singleton instead. A missing id returns null
		/// without a log.
		/// </summary>
		public static SkillAnnounceDef FindSkillAnnounceDef(string skillAnnounceId)
		{
			if (skillAnnounceDefMap == null)
			{
                return SkillManifest.Instance.FindSkillAnnounceDef(skillAnnounceId);
			}

            SkillAnnounceDef skillAnnounceDef = null;
            skillAnnounceDefMap.TryGetValue(skillAnnounceId, out skillAnnounceDef);
            return skillAnnounceDef;
        }

        /// <summary>
        /// Same map-or-singleton lookup as FindSkillAnnounceDef, applied to visual fx defs.
        /// </summary>
        public static SkillEffectVisualFxDef FindSkillEffectVisualFxDef(string skillEffectVisualFxDefId)
        {
            if (skillEffectVisualFxDefMap == null)
            {
                return SkillManifest.Instance.FindSkillEffectVisualFxDef(skillEffectVisualFxDefId);
            }

            SkillEffectVisualFxDef skillEffectVisualFxDef = null;
            skillEffectVisualFxDefMap.TryGetValue(skillEffectVisualFxDefId, out skillEffectVisualFxDef);
            return skillEffectVisualFxDef;
        }

        /// <summary>
        /// Same map-or-singleton lookup, applied to trigger criteria defs.
        /// </summary>
        public static SkillEffectCriteriaDef FindSkillTriggerCriteria(string skillTriggerCriteriaId)
        {
            if (skillTriggerCriteriaMap == null)
            {
                return SkillManifest.Instance.FindSkillTargetCriteria(skillTriggerCriteriaId);
            }

            SkillEffectCriteriaDef skillTriggerCriteriaDef = null;
            skillTriggerCriteriaMap.TryGetValue(skillTriggerCriteriaId, out skillTriggerCriteriaDef);
            return skillTriggerCriteriaDef;
        }

        /// <summary>
        /// Same map-or-singleton lookup, applied to effect target criteria defs.
        /// </summary>
        public static SkillEffectCriteriaDef FindSkillEffectTargetCriteria(string skillEffectTargetCriteriaId)
        {
            if (skillEffectTargetCriteriaMap == null)
            {
                return SkillManifest.Instance.FindSkillEffectTargetCriteria(skillEffectTargetCriteriaId);
            }

            SkillEffectCriteriaDef skillEffectTargetCriteriaDef = null;
            skillEffectTargetCriteriaMap.TryGetValue(skillEffectTargetCriteriaId, out skillEffectTargetCriteriaDef);
            return skillEffectTargetCriteriaDef;
        }

        /// <summary>
        /// Same map-or-singleton lookup, applied to effect defs. GetVisualFxFromSkill relies on it.
        /// </summary>
        public static SkillEffectDef FindSkillEffectDef(string skillEffectId)
        {
            if (skillEffectDefMap == null)
            {
                return SkillManifest.Instance.FindSkillEffectDef(skillEffectId);
            }

            SkillEffectDef skillEffectDef = null;
            skillEffectDefMap.TryGetValue(skillEffectId, out skillEffectDef);
            return skillEffectDef;
        }
        #endregion

        #region Triggering
        /// <summary>
        /// Notifies all inactive skills that their trigger has been met.
        /// All skills that match the trigger criteria will be activated.
        /// </summary>
        /// <param name="triggerLocation">Trigger identifier</param>
        /// <param name="parameters">Any additional context that can be used for determining trigger criteria.</param>
        public static void NotifyTriggerLocation(SkillDef.TriggerLocations triggerLocation, PropertyList parameters)
        {
            // The trigger location and parameters are wrapped once, and that same event object is
            // tested against every inactive skill. Matching skills are activated with the raw
            // parameters.
            SkillTriggerEvent skillTrigger = new SkillTriggerEvent(triggerLocation, parameters);

            for (int i = inactiveSkills.Count - 1; i >= 0; --i) // Need to enumerate backwards, due to the possibility of ActivateSkill removing from this list.
            {
                SkillModel skillModel = inactiveSkills[i];

                // ActivateSkill may deactivate older models during this pass, and those are
                // appended to the end of inactiveSkills, beyond the current index. They are
                // therefore not retested until the next call.
                if (skillModel.TestTrigger(skillTrigger))
                {
                    ActivateSkill(skillModel, parameters);
                }
            }
        }

        /// <summary>
        /// Notifies the active skills of the given collection type that a trigger point has been reached.
        /// The skills are notified one after another.
        /// </summary>
        /// <param name="trigger"></param>
        public static void Notify(SkillDef.TriggerLocations trigger, PropertyList notificationParameters, SkillCollectionType skillCollectionType = SkillCollectionType.None)
        {
            // The trigger and parameters are kept in fields because the walk may pause and resume
            // from an event handler. A new Notify overwrites them and clears whatever was still
            // queued.
            currentNotificationParameters = notificationParameters;
            notificationTrigger = trigger;

            pendingNotifications.Clear();

            // The queue is a snapshot of the matching active skills taken now; skills activated
            // during the walk are not added. Example: with active skills P (Passive) and E (Enemy)
            // and collection type Player, only P is queued.
            foreach (SkillModel skillModel in activeSkills)
            {
				if (IsSkillCollectionType(skillModel, skillCollectionType))
				{
					pendingNotifications.Enqueue(skillModel);
				}
            }

            // With nothing to notify, completion is signalled at once, so callers waiting on
            // NotificationsComplete always get exactly one call per Notify.
            if (pendingNotifications.Count == 0)
            {
                if (NotificationsComplete != null)
                {
                    NotificationsComplete();
                }
                return;
            }

            ProcessNextNotification();
        }

        /// <summary>
        /// Processes next pending notification. Waits once a notification has launched an active effect.
        /// </summary>
        private static void ProcessNextNotification()
        {
            // Continues until the queue is empty or a skill has effects in progress. Skills that
            // start no effects are chained synchronously through recursion, so one call may notify
            // several skills in a row.
            if (pendingNotifications.Count == 0)
            {
                if (NotificationsComplete != null)
                {
                    NotificationsComplete();
                }
                return;
            }

            SkillModel skillModel = pendingNotifications.Dequeue();
            skillModel.Notify(notificationTrigger, currentNotificationParameters);

            // Did the notification activate any effects? Continue processing next item if not, otherwise wait for the final effect to complete.
            if (!skillModel.AreSkillEffectsActive)
            {
                ProcessNextNotification();
                return;
            }

            // Waits on this one skill. The handler below detaches itself before continuing, so
            // each wait consumes exactly one AllSkillEffectsApplied event from the model.
            skillModel.AllSkillEffectsApplied += OnNotifictionAllSkillEffectsApplied;
        }

        private static void OnNotifictionAllSkillEffectsApplied(SkillModel skillModel)
        {
            skillModel.AllSkillEffectsApplied -= OnNotifictionAllSkillEffectsApplied;
            ProcessNextNotification();
        }
        #endregion
        #region Skill activation and deactivation
        /// <summary>
        /// Membership test by reference against the active list, taking time proportional to its
        /// length.
        /// </summary>
        public static bool IsSkillActive(SkillModel skillModel)
        {
            return activeSkills.Contains(skillModel);
        }

        /// <summary>
        /// Finds all the active skills by their SkillDef
        /// </summary>
        /// <param name="skillDef"></param>
        private static List<SkillModel> FindActiveSkillModelsFromSkillDef(SkillDef skillDef)
        {
            // Matches by reference equality on Def, and returns null rather than an empty list
            // when nothing matches; GetSkillModelsToDeactivate accepts that null.
            List<SkillModel> activeSkillModels = new List<SkillModel>();

            foreach (SkillModel activeSkillModel in activeSkills)
            {
                if (activeSkillModel.Def == skillDef)
                {
                    activeSkillModels.Add(activeSkillModel);
                }
            }

            if (activeSkillModels.Count > 0)
            {
                return activeSkillModels;
            }
            return null;
        }

        /// <summary>
        /// Moves an inactive model to the active list and starts it. It does nothing when the
        /// model's UseCounter is zero or the model is already active. The log line is written
        /// before those checks, so it does not prove the skill was activated.
        /// </summary>
        public static void ActivateSkill(SkillModel skillModel, PropertyList parameters = null)
        {
			Core.Logger.Log(LOG_CATEGORY, "Activating " + skillModel.Def.Id);

            if (skillModel.UseCounter == 0)
            {
                return;
            }

            if (IsSkillActive(skillModel))
            {
                return;
            }

            List<SkillModel> activeSkillModels = FindActiveSkillModelsFromSkillDef(skillModel.Def);
            bool useSavedTargetList = false;

            // Only skills whose def names a buff type displace earlier models of the same def.
            // Without a buff type, several models of one def can be active together.
            if (!String.IsNullOrEmpty(skillModel.Def.BuffType))
            {
                List<SkillModel> skillModelsToDeactivate = GetSkillModelsToDeactivate(activeSkillModels, skillModel);

                // Deactivate any skill models first to maintain the same internal targets list.
                foreach (SkillModel skillModelToDeactivate in skillModelsToDeactivate)
                {
                    // useSavedTargetList becomes true only if at least one older model was
                    // actually deactivated, and it is passed inverted as Activate's second
                    // argument.
                    useSavedTargetList = true;
                    SkillManager.DeactivateSkill(skillModelToDeactivate, true);
                }
            }

            // The lists are updated before Activate runs, so IsSkillActive already reports true
            // for the model while it is being activated.
            inactiveSkills.Remove(skillModel);
            activeSkills.Add(skillModel);

            skillModel.Activate(parameters, !useSavedTargetList);
            // This subscription is paired with the removal in DeactivateSkill, so a model
            // reactivated after a deactivation holds only one subscription.
            skillModel.AllSkillEffectsApplied += OnAllSkillEffectsApplied;

            if (SkillActivated != null)
            {
                SkillActivated(skillModel);
            }
        }

        /// <summary>
        /// Returns all list of skill models to be removed to maintain the same internal target lists.
        /// </summary>
        /// <param name="activeSkillModels"></param>
        /// <param name="newSkillModel"></param>
        private static List<SkillModel> GetSkillModelsToDeactivate(List<SkillModel> activeSkillModels, SkillModel newSkillModel)
        {
            // Compares each older model's effects position by position with the new model's,
            // assuming the new model has at least as many effects; the caller passes only models
            // sharing its def. An effect aimed at the player flags the older model outright. An
            // effect aimed at enemies flags it when their saved enemy targets overlap: saved [A,
            // B] against [B, C] share B, so the older model is flagged and its remaining effects
            // are skipped.
            List<SkillModel> skillModelsToDeactivate = new List<SkillModel>();

            if (activeSkillModels != null)
            {
                foreach (SkillModel skillModel in activeSkillModels)
                {
                    for (int i = 0; i < skillModel.SkillEffects.Count; ++i)
                    {
                        SkillEffect skillEffect = skillModel.SkillEffects[i];
                        SkillEffect newSkillEffect = newSkillModel.SkillEffects[i];

                        // Always flag player items for deactivation
                        if (skillEffect.Target == SkillEffect.TargetType.Player)
                        {
                            skillModelsToDeactivate.Add(skillModel);
                        }
                        else
                        {
                            // Combine enemies
                            bool flaggedForDeactivation = false;
                            if (skillEffect.Target == SkillEffect.TargetType.Enemy)
                            {
                                List<EnemyUnitModel> existingSkillEnemyUnitModels = skillEffect.GetSavedTargetEnemyUnitModels();
                                List<EnemyUnitModel> newSkillEnemyUnitModels = newSkillEffect.GetSavedTargetEnemyUnitModels();

                                foreach (EnemyUnitModel existingSkillEnemyUnitModel in existingSkillEnemyUnitModels)
                                {
                                    if (newSkillEnemyUnitModels.Contains(existingSkillEnemyUnitModel))
                                    {
                                        skillModelsToDeactivate.Add(skillModel);
                                        flaggedForDeactivation = true;
                                        break;
                                    }
                                }
                            }

                            if (flaggedForDeactivation)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return skillModelsToDeactivate;
        }

        /// <summary>
        /// Fires the event covering the whole manager only when no active skill still has effects
        /// in progress. Example: with skills X and Y both running, X finishing raises nothing
        /// because Y is busy, and Y finishing then raises the event.
        /// </summary>
        private static void OnAllSkillEffectsApplied(SkillModel skillModel)
        {
            if (!AreSkillEffectsActive && AllSkillEffectsApplied != null)
            {
                AllSkillEffectsApplied();
            }
        }

        /// <summary>
        /// Forces a skill to be deactivated.
        /// </summary>
        /// <param name="skillModel"></param>
        public static void DeactivateSkill(SkillModel skillModel, bool resetTargets = false)
        {
            // Moves an active model back to the inactive list, where a later trigger can activate
            // it again, and calls its Deactivate with resetTargets. A model that is not active is
            // ignored, though this log line is still written.
            Core.Logger.Log(LOG_CATEGORY, "Deactivating " + skillModel.Def.Id);

            if (!IsSkillActive(skillModel))
            {
                return;
            }

            activeSkills.Remove(skillModel);
            inactiveSkills.Add(skillModel);
            skillModel.Deactivate(resetTargets);
            skillModel.AllSkillEffectsApplied -= OnAllSkillEffectsApplied;

            if (SkillDeactivated != null)
            {
                SkillDeactivated(skillModel);
            }
        }
        #endregion

        #region Turn Management
        /// <summary>
        /// Used to increment and expire active skills
        /// </summary>
        public static void ResolveEndOfTurn()
        {
            // Traverse in reverse order as we may need to remove items from the active list
            for (int i = activeSkills.Count - 1; i >= 0; --i)
            {
                // Each call advances every active skill's turn counter once. Going backwards keeps
                // the indices still to visit valid: with three active skills, removing the one at
                // index 2 leaves indices 0 and 1 where they were. An expired skill returns to the
                // inactive list and can be triggered again unless its UseCounter has reached zero.
                SkillModel skillModel = activeSkills[i];

                skillModel.IncTurnCounter();
                if (skillModel.IsExpired)
                {
                    DeactivateSkill(skillModel);
                }
                else
                {
                    if (SkillTurnIncremented != null)
                    {
                        SkillTurnIncremented(skillModel);
                    }
                }
            }
        }
        #endregion

		#region All effects manager
		/// <summary>
		/// Collects effects from all active skills whose runtime type is T or derives from T, in
		/// active-list order. A model contributes one entry for each of its matching effects.
		/// </summary>
		public static List<T> GetActiveSkillEFfectsByType<T>() where T : SkillEffect
		{
			List<T> skillEffects = new List<T>();

			Type type = typeof(T);
			foreach (SkillModel skillModel in activeSkills)
			{
				 foreach (SkillEffect skillModelSkillEffect in skillModel.SkillEffects)
				{
                    if (!type.IsAssignableFrom(skillModelSkillEffect.GetType()))
                    {
                        continue;
                    }
					skillEffects.Add(skillModelSkillEffect as T);
				}
			}
			return skillEffects;
		}

        /// <summary>
        /// Scans every active model on each read and stops at the first one with effects in
        /// progress. It is false when no skill is active.
        /// </summary>
        public static bool AreSkillEffectsActive
        {
            get 
            {
                foreach (SkillModel skillModel in activeSkills)
                {
                    if (skillModel.AreSkillEffectsActive)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
		#endregion

        #region Debug
        /// <summary>
        /// Needs skillDefMap to have been built by Init. Init calls it only when running in the
        /// editor.
        /// </summary>
        public static void ListSkills()
        {
            Core.Logger.Log(LOG_CATEGORY, "Listing skills");
            Core.Logger.Log(LOG_CATEGORY, "-----------------");

            foreach (SkillDef skillDef in skillDefMap.Values)
            {
                Core.Logger.Log(LOG_CATEGORY, skillDef.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Unlike Dispose, this leaves the definition maps, the effect registry and the
        /// notification queue intact, and raises no deactivation events.
        /// </summary>
        public static void ClearSkillModelLists()
        {
            if (activeSkills != null)
            {
                activeSkills.Clear();
            }
            if (inactiveSkills != null)
            {
                inactiveSkills.Clear();
            }
        }

        /// <summary>
        /// Reads only the def's SkillType, so a model whose SkillType is none of the four listed is
        /// matched only by the None collection.
        /// </summary>
        public static bool IsSkillCollectionType(SkillModel skillModelToCheck, SkillCollectionType skillCollectionType)
        {
            switch (skillCollectionType)
            {
                case SkillCollectionType.Player:
                    return skillModelToCheck.Def.SkillType == SkillDef.SkillTypes.Progressive || skillModelToCheck.Def.SkillType == SkillDef.SkillTypes.Passive;

                case SkillCollectionType.Enemy:
                    return skillModelToCheck.Def.SkillType == SkillDef.SkillTypes.Enemy || skillModelToCheck.Def.SkillType == SkillDef.SkillTypes.EnemyPassive;

                case SkillCollectionType.None:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string instead of null for an unknown id. It reads skillIconDefMap
        /// directly with no singleton fallback, so Init must already have run.
        /// </summary>
        public static string FindSkillIconPath(string skillIconId)
		{
			SkillIconDef skillIconDef = null;
			if (!skillIconDefMap.TryGetValue(skillIconId, out skillIconDef))
			{
                return string.Empty;
			}
			return skillIconDef.Path;
		}

        /// <summary>
        /// Returns an empty string for an unknown category id. Like the icon lookup, it needs Init
        /// to have built the map.
        /// </summary>
        public static string FindSkillCategoryLabel(string skillCategoryId)
        {
            SkillCategoryDef skillCategoryDef = null;
            if (!skillCategoryDefMap.TryGetValue(skillCategoryId, out skillCategoryDef))
            {
                return string.Empty;
            }
            return skillCategoryDef.Label;
        }

        /// <summary>
        /// Returns null for an unknown id and, like the two lookups above, needs the map built by
        /// Init.
        /// </summary>
        public static SkillCategoryDef FindSkillCategoryDef(string skillCategoryId)
        {
            SkillCategoryDef skillCategoryDef = null;
            if (!skillCategoryDefMap.TryGetValue(skillCategoryId, out skillCategoryDef))
            {
                return null;
            }
            return skillCategoryDef;
        }

        /// <summary>
        /// Returns null for an unknown buff type id. ActivateSkill's displacement logic checks only
        /// whether a def's BuffType is non-empty, not this def.
        /// </summary>
        public static SkillBuffTypeDef FindSkillBuffTypeDef(string skillBuffTypeId)
        {
            SkillBuffTypeDef skillBuffTypeDef = null;
            if (!skillBuffTypeDefMap.TryGetValue(skillBuffTypeId, out skillBuffTypeDef))
            {
                return null;
            }
            return skillBuffTypeDef;
        }

        /// <summary>
        /// Hands out the live dictionary. A reference kept across a later Init ends up empty,
        /// because Dispose clears it in place and Init then builds a new dictionary.
        /// </summary>
        public static Dictionary<string, SkillDef> GetSkillDefMap()
        {
            return skillDefMap;
        }

        /// <summary>
        /// Same live-dictionary behaviour as GetSkillDefMap, applied to effect defs.
        /// </summary>
        public static Dictionary<string, SkillEffectDef> GetSkillEffectDefMap()
        {
            return skillEffectDefMap;
        }

        /// <summary>
        /// Each model appears once even if several of its effects aim at the given target type,
        /// because the inner loop stops at the first match.
        /// </summary>
        public static List<SkillModel> GetActiveSkills(SkillEffect.TargetType targetType)
        {
            List<SkillModel> skillModelsMatchingTarget = new List<SkillModel>();
            foreach (SkillModel skillModel in activeSkills)
            {
                foreach (SkillEffect skillEffect in skillModel.SkillEffects)
                {
                    if (skillEffect.Target == targetType)
                    {
                        skillModelsMatchingTarget.Add(skillModel);
                        break;
                    }
                }
            }

            return skillModelsMatchingTarget;
        }

        /// <summary>
        /// Returns the skill defs of the given type whose id contains the filter, sorted by id.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static List<SkillDef> FindSkills(string filter, SkillDef.SkillTypes skillType)
        {
            // A null filter is treated as empty, which matches every def of the requested type.
            // Matching is a case-insensitive substring test on Id, so filter Fire matches
            // big_fire_01. Results are then sorted by Id using string.CompareTo.
            if (filter == null)
            {
                filter = string.Empty;
            }
            filter = filter.ToLower();

            List<SkillDef> skillDefs = new List<SkillDef>();
            foreach (SkillDef skillDef in skillDefMap.Values)
            {
                if (skillDef.SkillType != skillType)
                {
                    continue;
                }

                if (!String.IsNullOrEmpty(filter) && !skillDef.Id.ToLower().Contains(filter))
                {
                    continue;
                }

                skillDefs.Add(skillDef);
            }

            skillDefs.Sort((SkillDef a, SkillDef b) =>
            {
                return a.Id.CompareTo(b.Id);
            });

            return skillDefs;
        }

        /// <summary>
        /// Returns the visual fx defs of all effects of the given skill
        /// </summary>
        /// <param name="skillId"></param>
        /// <returns></returns>
        public static List<SkillEffectVisualFxDef> GetVisualFxFromSkill(string skillId)
        {
            // Returns an empty list, never null, when the skill id is unknown or the skill has no
            // effect items; FindSkillDef logs a warning for an unknown id. Null items, items
            // without an effect id and effect defs without visual fx are skipped. Fx from
            // different effects are appended in item order, with duplicates kept.
            List<SkillEffectVisualFxDef> visualFxDefs = new List<SkillEffectVisualFxDef>();
            SkillDef skillDef = SkillManager.FindSkillDef(skillId);
            if (skillDef != null && skillDef.SkillEffectDefItems != null)
            {
                foreach (SkillDef.SkillEffectDefItem def in skillDef.SkillEffectDefItems)
                {
                    if (def != null && def.SkillEffectDefId != null)
                    {
                        SkillEffectDef skillEffectDef = SkillManager.FindSkillEffectDef(def.SkillEffectDefId);
                        if (skillEffectDef != null && skillEffectDef.VisualFx != null)
                        {
                            visualFxDefs.AddRange(skillEffectDef.VisualFx);
                        }
                    }
                }
            }

			return visualFxDefs;
        }

		/// <summary>
		/// Builds a new list on every read. Only defs typed Enemy are included; EnemyPassive defs,
		/// which the Enemy collection filter accepts, are left out here.
		/// </summary>
		public static List<SkillDef> AllEnemySkills
		{
			get
			{
				List<SkillDef> skillDefs = new List<SkillDef>();

				foreach (SkillDef skillDef in skillDefMap.Values)
				{
					if (skillDef.SkillType == SkillDef.SkillTypes.Enemy)
					{
						skillDefs.Add(skillDef);
					}
				}
				
				return skillDefs;
			}
		}

        /// <summary>
        /// Builds a new list on every read, using the same Progressive and Passive types as the
        /// Player collection filter.
        /// </summary>
        public static List<SkillDef> AllPlayerSkills
		{
			get
			{
				List<SkillDef> skillDefs = new List<SkillDef>();

				foreach (SkillDef skillDef in skillDefMap.Values)
				{
					if (skillDef.SkillType == SkillDef.SkillTypes.Progressive || skillDef.SkillType == SkillDef.SkillTypes.Passive)
					{
						skillDefs.Add(skillDef);
					}
				}
				
				return skillDefs;
			}
		}
    }
}
