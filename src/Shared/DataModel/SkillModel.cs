/*
 * Runs one skill instance: it builds a live SkillEffect for each effect item of its SkillDef,
 * tracks remaining uses and elapsed turns, and passes trigger notifications on to the effects.
 * Init must run after construction, since the effects exist only after it. Activate spends a use,
 * resets per-activation bookkeeping and fires the Immediate trigger, and later Notify calls fire
 * effects bound to other trigger locations. Each fired effect reports back through its Completed
 * event, and once none is still active the model raises AllSkillEffectsApplied and Activated.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using Core;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public class SkillModel
	{
        public const string LOG_CATEGORY = "Skill Model";

        // ** Nested Types ** //
		public enum States
		{
			Unknown,
			Inactive,
			Active,
		}

        // ** Delegates ** //
        public delegate void ActivatedHandler(SkillModel skillModel);
        public event ActivatedHandler Activated;

        public delegate void DeActivatedHandler(SkillModel skillModel);
        public event DeActivatedHandler DeActivated;

        public delegate void AllSkillEffectsAppliedHandler(SkillModel skillModel);
        public event AllSkillEffectsAppliedHandler AllSkillEffectsApplied;
        
		// ** Private Vars ** //
		private SkillDef skillDef;
		/// <summary>
		/// Counts turns since the last Activate; IncTurnCounter advances it and IsExpired compares
		/// it with the def's Duration.
		/// </summary>
		private int turnCounter;
        /// <summary>
        /// When set, Notify fires every matching inactive effect without asking CanActivate.
        /// </summary>
        private bool procImmediate;        
      
        private List<SkillEffect> skillEffects = new List<SkillEffect>();
        
        private PropertyList properties = new PropertyList();
        
        private States currentState = States.Inactive;

        private EnemyUnitModel enemyUnitTarget;

        /// <summary>
        /// -1 means unlimited uses, 0 means none left, and any positive value is the remaining
        /// count.
        /// </summary>
        private int useCounter = -1;

        private List<SkillEffect> skillEffectsToActivate = new List<SkillEffect>();
        /// <summary>
        /// Effect def ids fired since the last Activate, used to stop the same effect firing twice
        /// unless the skill is over time.
        /// </summary>
        private List<string> activatedSkillEffects = new List<string>();
        /// <summary>
        /// Set once Activated has been raised for the current activation.
        /// </summary>
        private bool activatedRaised;
        
		// ** Public Functions ** //
		public SkillModel(SkillDef abilityDef)
		{           
            skillDef = abilityDef;
            // The def's UseCounter is the starting count; Init may replace it from
            // UsageRestriction.
            useCounter = abilityDef.UseCounter;
        }
        
        public void Init()
        {
            if (skillDef.SkillEffectDefItems != null)
            {
                // Create any Skill Effects and Configure Them
                foreach (SkillDef.SkillEffectDefItem skillEffectDefItem in skillDef.SkillEffectDefItems)
                {
                    SkillEffect skillEffect;
                    // Each effect gets this model as owner, and its Value1 and Value2 come from
                    // the skill's effect item rather than from the effect def.
                    skillEffect = skillEffectDefItem.SkillEffectDef.CreateEffectClass(this);

                    if (skillEffect == null)
                    {
                        // A null effect is logged and skipped, so skillEffects can be shorter than
                        // the def's item list.
                        Core.Logger.LogError(LOG_CATEGORY, "Unable to create skill class " + skillEffectDefItem.SkillEffectDef.EffectClass);
                        continue;
                    }

                    skillEffect.Value1 = skillEffectDefItem.Value1;
                    skillEffect.Value2 = skillEffectDefItem.Value2;

                    skillEffects.Add(skillEffect);
                }
            }
            
            // A numeric UsageRestriction such as "3" sets the use count to 3. "None", null or
            // empty keeps the def's UseCounter, and any other text makes uses unlimited (-1).
            if (skillDef.UsageRestriction != "None")
            {
                if (!string.IsNullOrEmpty(Def.UsageRestriction))
                {
                    if (!int.TryParse(skillDef.UsageRestriction, out useCounter))
                        useCounter = -1;
                }
            }
        }

        /// <summary>
        /// Disposes every effect and empties the list, so the model holds no effects afterwards
        /// until new ones are added.
        /// </summary>
        public void Dispose()
        {
            foreach (SkillEffect skillEffect in skillEffects)
            {
                skillEffect.Dispose();
            }
            skillEffects.Clear();
        }
        
        public void AddAbilityEffect(SkillEffect abilityEffect)
        {
            skillEffects.Add(abilityEffect);
        }        

        /// <summary>
        /// Only the trigger location is compared; the event's Properties play no part.
        /// </summary>
        public bool TestTrigger(SkillTriggerEvent triggerEvent)
        {
          // Determine if the trigger event matches the activation trigger location of ths skill
          if (skillDef.TriggerLocation != triggerEvent.TriggerLocation)
            return false;

          return true;
        }
        public void Notify(SkillDef.TriggerLocations trigger, PropertyList data)
        {
            // Send the trigger location to all skill effects 
            foreach (SkillEffect skillEffect in skillEffects)
            {
                // Only effects waiting on this trigger and currently Inactive are considered, so
                // an effect that is still running is never fired again.
                if (skillEffect.Def.Trigger == trigger && skillEffect.State == SkillEffect.States.Inactive)
                {
                    // Make sure we have only activated relevant effects
                    if (activatedSkillEffects.Contains(skillEffect.Def.Id) && !Def.IsOverTime)
                        continue;

                    // Completed is subscribed before Activate so that an effect completing inside
                    // its own Activate call still reaches OnSkillEffectCompleted, which
                    // unsubscribes again and keeps one subscription per firing.
                    if (skillEffect.CanActivate(trigger) || procImmediate)
                    {                      
                      skillEffect.Completed += OnSkillEffectCompleted;
                      SkillEffect.MarkAsActivated(skillEffect);
                      skillEffect.Activate(trigger, Def);

                      if (!activatedSkillEffects.Contains(skillEffect.Def.Id))
                          activatedSkillEffects.Add(skillEffect.Def.Id);
                    }
                }
            }
        }

        /// <summary>
        /// AreSkillEffectsActive rescans all effects, so with two effects running the first
        /// completion raises nothing. Activated is raised here only when AllSkillEffectsApplied has
        /// at least one subscriber.
        /// </summary>
        private void OnSkillEffectCompleted(SkillEffect skillEffect)
        {
            skillEffect.Completed -= OnSkillEffectCompleted;

            if (!AreSkillEffectsActive && AllSkillEffectsApplied != null)
            {
              AllSkillEffectsApplied(this);
              activatedRaised = true;

              if (Activated != null)
                  Activated(this);
            }
        }
        
        /// <summary>
        /// A skill with no uses left returns at once; with a limited count one use is spent, so 2
        /// becomes 1.
        /// </summary>
        public void Activate(PropertyList parameters, bool resetTargets = true)
        {
            if (useCounter == 0)
                return;
            
            if (useCounter != -1)
                --useCounter;
            
            turnCounter = 0;
            activatedRaised = false;

            if (currentState != States.Inactive)
            {
                Core.Logger.LogWarning(LOG_CATEGORY, "Skill " + skillDef.Id + " is already activated!" );
                return;
            }

            if (skillEffects.Count == 0)
            {
                activatedRaised = true;
                if (Activated != null)
                {
                    Activated(this);
                }
            }

            // Every effect is reset before firing unless the caller passes resetTargets as false.
            if (resetTargets)
            {
                foreach (SkillEffect skillEffect in skillEffects)
                {
                    skillEffect.Reset();
                }
            }

            // Clearing the fired-id list lets every effect fire again during this activation.
            activatedSkillEffects.Clear();
            skillEffectsToActivate.Clear();
            
            // Kick off immediate effects
            Notify(SkillDef.TriggerLocations.Immediate, null);

            // Catch any that weren't activated - In case we missed 
            if (!AreSkillEffectsActive && !activatedRaised)
            {                  
                // If no effect is still running after the Immediate pass and Activated has not
                // been raised yet, it is raised here, because no pending completion is left to raise it.
                if (Activated != null)
                  Activated(this);
            }
        }
        
        /// <summary>
        /// Every effect is deactivated whatever its state, resetTargets is passed on, and
        /// DeActivated is raised once afterwards.
        /// </summary>
        public void Deactivate(bool resetTargets = false)
        {            
            foreach (SkillEffect skillEffect in skillEffects)
            {                
                // We notify of deactivation at a higher level
                SkillEffect.MarkAsDeactivated(skillEffect);
                skillEffect.Deactivate(resetTargets);
            }
            
            if (DeActivated != null)
                DeActivated(this);
        }

        /// <summary>
        /// Returns the count after incrementing, so the first call after Activate gives 1.
        /// </summary>
        public int IncTurnCounter()
        {
            ++turnCounter;            
            return turnCounter;
        }
        
        /// <summary>
        /// Returns the effects whose runtime type is T or derives from T.
        /// </summary>
        public List<T> GetSkillEffectsByType<T>() where T : SkillEffect
        {
            Type type = typeof(T);
            List<T> abilityEffects = new List<T>();

            foreach (SkillEffect skillEffect in skillEffects)
            {
                if (!type.IsAssignableFrom(skillEffect.GetType()))
                    continue;
                
                abilityEffects.Add(skillEffect as T);
            }

            return abilityEffects;
        }
        
        // ** Public Properties ** //
		public SkillDef Def { get { return skillDef; } }
		public bool IsProgressive { get { return skillDef.SkillType == SkillDef.SkillTypes.Progressive; } }
		/// <summary>
		/// Activity is read from SkillManager rather than from this model's own fields.
		/// </summary>
		public bool IsActive { get { return SkillManager.IsSkillActive(this); } }        
        public PropertyList PropertyList { get { return properties; } set { properties = value; } }
        public int TurnCounter { get { return turnCounter; } set { turnCounter = value; } }
        /// <summary>
        /// A Duration of -1 or below never expires. With Duration 3 the skill is expired once
        /// turnCounter reaches 3.
        /// </summary>
        public bool IsExpired { get { return skillDef.Duration > -1 && turnCounter >= skillDef.Duration; } }
		/// <summary>
		/// True while any effect reports Active; the scan is repeated on every read.
		/// </summary>
		public bool AreSkillEffectsActive
		{
            get
            {
                foreach (SkillEffect skillEffect in skillEffects)
                {
                    if (skillEffect.State == SkillEffect.States.Active)
                        return true;
                }

                return false;
            }
        }

        public List<SkillEffect> SkillEffects { get { return skillEffects; } }
        public int UseCounter { get { return useCounter; } }
        public bool ProcImmediate { get { return procImmediate; } set { procImmediate = value; } }
        public EnemyUnitModel Target { get { return enemyUnitTarget; } set { enemyUnitTarget = value; } }
	}

    /// <summary>
    /// Pairs a trigger location with extra properties; TestTrigger reads only the location.
    /// </summary>
    public class SkillTriggerEvent
    {
        public readonly SkillDef.TriggerLocations TriggerLocation;
        public readonly PropertyList Properties;

        public SkillTriggerEvent(SkillDef.TriggerLocations triggerLocation, PropertyList properties)
        {
            Properties = properties;
            TriggerLocation = triggerLocation;
        }
    }
}
