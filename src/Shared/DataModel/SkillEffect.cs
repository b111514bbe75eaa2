/*
 * Decides when a skill effect may fire on a given trigger, and finds the cards and enemy units
 * that its definition's criteria pick out. CanActivate combines four checks: a static registry of
 * activated instances keyed by definition Id, the player's HP, the trigger criteria list and the
 * target criteria list. Each criteria list is resolved entry by entry with a shared used-map, so a
 * card or enemy taken by one entry is never taken again by a later one. Subclasses drive the state
 * through Activate, Complete and Deactivate, which flip the state field and raise the Activated
 * and Completed events. Visual effects started through PlayFx are tracked until their completion
 * callback fires. The first resolved target list is cached for reuse across a multi-hit attack
 * until Reset or Dispose clears it.
 */
using Core;
using UnityEngine;
using System;
using System.Collections.Generic;
using Poker.Client.GameStates.Battle;
using Poker.Client.FX;

namespace Poker.Shared.DataModel
{  	
	/// <summary>
	/// Subclasses implement Init and may override Activate, Deactivate, Reset, Dispose, CanActivate
	/// and OnVisualFxComplete; the protected criteria helpers are there for them to call.
	/// </summary>
	public abstract class SkillEffect
	{
		#region Types/Constants		
		public enum TargetType
		{
			None,
			Player,
			Enemy
		}
		
        /// <summary>
        /// Activate sets Active, and Complete and Deactivate set Inactive. CanActivate refuses an
        /// Active effect unless the static registry already lists that instance.
        /// </summary>
        public enum States
        {
            Inactive,
            Active
        }
		
		public delegate void ActivatedHandler(SkillEffect skillEffect);	
        public delegate void CompletedHandler(SkillEffect skillEffect);
		
        /// <summary>
        /// Category string passed with every warning and error this class logs.
        /// </summary>
        public const string LOG_CATEGORY = "Skill Effect";
		
		#endregion
		
        #region Events
        /// <summary>
        /// Raised by RaiseActivated, which Activate calls after the state is already Active.
        /// </summary>
        public event ActivatedHandler Activated;
        /// <summary>
        /// Raised from Complete after the state is back to Inactive and activatedOnce is set, so
        /// handlers see the finished state.
        /// </summary>
        public event CompletedHandler Completed;
        #endregion

		#region Fields
        /// <summary>
        /// Supplies three things that the criteria read: the active card and enemy through its
        /// PropertyList keys "cardmodel" and "enemyunitmodel", and the chosen enemy through Target.
        /// </summary>
        protected SkillModel owner;        
        /// <summary>
        /// Source of the Id used as the registry key, the trigger location, the trigger and target
        /// criteria lists, and the visual FX definitions.
        /// </summary>
        protected SkillEffectDef skillEffectDef;
        protected States state = States.Inactive;
		/// <summary>
		/// Raw text of the effect's amount, parsed by GetSkillEffectValue: a trailing '%' makes it
		/// a fraction ("20%" gives 0.2), and anything else is read as a plain number.
		/// </summary>
		protected string value1;
		/// <summary>
		/// Within this class this value is only read and written through Value2.
		/// </summary>
		protected string value2;
        /// <summary>
        /// FX actions started by PlayFx that have not yet reported completion; AreVisualFxRunning
        /// is true while any remain.
        /// </summary>
        protected List<FXAction> activeFx = new List<FXAction>();
        // Record of each skill effect activated.
        // These records are cleared during battle when new skills / units are summoned.
        private static Dictionary<string, List<SkillEffect>> activatedSkillEffects;
        // Determines if effect activated once this battle (snapshot)
        protected bool activatedOnce;

        // List of the target enemy unit models that were cached the first time around.
        // This will ensure that even if enemies die mid-way through playing a multi-hit attack
        // for example, the skill will still have all 5 enemies (including dead ones) as saved target
        // models. This is necessary because we need the dead targets for the FX.
        protected List<EnemyUnitModel> savedTargetEnemyUnitModels = new List<EnemyUnitModel>();
        #endregion

		#region Methods
        /// <summary>
        /// Only stores the owner and definition; value1 and value2 start null, and the heavier
        /// setup is left to Init.
        /// </summary>
        public SkillEffect(SkillModel owner, SkillEffectDef skillEffectDef)
        {
            this.owner = owner;
            this.skillEffectDef = skillEffectDef;
        }
		
		//This should only be called once for the life of the object.  So, save expensive initialization tasks here instead of a constructor
        public abstract void Init();

		//This should be called at the end of every battle!  Clean up all unmanaged resources here.
		public virtual void Dispose()
		{
            // With the cache empty, the next GetSavedTargetEnemyUnitModels call resolves targets
            // again instead of returning enemy models from the finished battle.
            ClearSavedTargetEnemyUnitModels();
		}
		
		//This should be called at the beginning of every battle!
		public virtual void Reset()
		{
            // Emptying the cache makes the next GetSavedTargetEnemyUnitModels call resolve targets
            // again from the target criteria.
            ClearSavedTargetEnemyUnitModels();
		}

		/// <summary>
		/// Returns false for a null or empty value1; otherwise true only when value1 ends in '%',
		/// e.g. "15%".
		/// </summary>
		protected bool IsSkillEffectValuePercentage()
		{
			if (string.IsNullOrEmpty(value1))
			{
				return false;
			}
			else
			{
				return IsValuePercentage(value1);
			}
		}
		
		/// <summary>
		/// Only the last character decides: "50%" is a percentage, while "%50" and "50" are not.
		/// The empty check keeps value[Length - 1] from indexing a zero-length string.
		/// </summary>
		protected bool IsValuePercentage(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			else
			{
				//if the last character is '%' it is a percentage, otherwise its a real number!
				return value[value.Length - 1] == '%';	
			}	
		}
		
		/// <summary>
		/// Percentages lose their '%' and are divided by 100, so "25%" gives 0.25 while "3" gives
		/// 3. float.Parse uses the current culture's number format and throws on text that is not a
		/// number, including null or empty text.
		/// </summary>
		protected float ParsePercOrRealValue(string value)
		{
			float rval = 0f;
			if (IsValuePercentage(value))
			{
				// Substring drops only the final '%', so "12.5%" parses as 12.5 and divides to
				// 0.125.
				rval = float.Parse(value.Substring(0, (value.Length - 1)))/100f;
			}
			else
			{
				rval = float.Parse(value);
			}
			return rval;
		}
		
		/// <summary>
		/// A percentage amount comes back as a fraction, leaving the caller to choose what to scale
		/// it by; a null or empty value1 makes float.Parse throw.
		/// </summary>
		protected float GetSkillEffectValue()
		{
			string val = this.value1;
			return ParsePercOrRealValue(val);
		}
		
        /// <summary>
        /// The base version ignores both arguments, sets Active and raises Activated. It does not
        /// add the instance to the static registry; that is done separately through
        /// MarkAsActivated.
        /// </summary>
        public virtual void Activate(SkillDef.TriggerLocations trigger, SkillDef skillDef)
        {
            this.state = SkillEffect.States.Active;

            RaiseActivated();
        }

        /// <summary>
        /// Returns to Inactive without raising Completed or setting activatedOnce; with reset true
        /// it also runs the virtual Reset, which clears the cached targets.
        /// </summary>
        public virtual void Deactivate(bool reset = false)
        {
            this.state = SkillEffect.States.Inactive;

            if (reset)
            {
                Reset();
            }
        }

        /// <summary>
        /// Normal end of an effect, in this order: Inactive again, then activatedOnce set, then
        /// Completed raised, so handlers observe the final state.
        /// </summary>
        protected virtual void Complete()
        {
            this.state = SkillEffect.States.Inactive;
            activatedOnce = true;
            if (Completed != null)
            {
                Completed(this);
            }
        }

        /// <summary>
        /// Each stored list is emptied before the dictionary is cleared.
        /// GetActivatedSkillEffectsByID hands out the stored lists themselves, so any list a caller
        /// still holds is emptied too. The dictionary stays allocated afterwards.
        /// </summary>
        public static void ClearActivatedSkills()
        {
            if (activatedSkillEffects != null)
            {
                foreach (string s in activatedSkillEffects.Keys)
                {
                    if (activatedSkillEffects[s] != null)
                    {
                        activatedSkillEffects[s].Clear();
                    }
                }
                activatedSkillEffects.Clear();
            }
        }

        /// <summary>
        /// Adds the instance under its definition Id, creating the registry and the Id's list on
        /// first use. Marking the same instance twice is ignored, but two different instances
        /// sharing an Id both end up in that list.
        /// </summary>
        public static void MarkAsActivated(SkillEffect skillEffect)
        {
            if (activatedSkillEffects == null)
            {
                activatedSkillEffects = new Dictionary<string, List<SkillEffect>>();
            }

            List<SkillEffect> skillEffectsWithID;
            // A null skillEffect throws here when its Def is read.
            if (!activatedSkillEffects.TryGetValue(skillEffect.Def.Id, out skillEffectsWithID))
            {
                skillEffectsWithID = new List<SkillEffect>() { skillEffect };
                activatedSkillEffects.Add(skillEffect.Def.Id, skillEffectsWithID);
            }
            else
            {
                if (!skillEffectsWithID.Contains(skillEffect))
                {
                    skillEffectsWithID.Add(skillEffect);
                }
            }
        }

        /// <summary>
        /// True only when this exact instance is listed under its Id; another instance of the same
        /// definition does not count.
        /// </summary>
        public static bool IsActivated(SkillEffect skillEffect)
        {
            if (activatedSkillEffects == null)
            {
                return false;
            }

            List<SkillEffect> skillEffectsWithID;
            if (!activatedSkillEffects.TryGetValue(skillEffect.Def.Id, out skillEffectsWithID))
            {
                return false;
            }

            return skillEffectsWithID.Contains(skillEffect);
        }

        /// <summary>
        /// Whether this instance is listed as activated.
        /// </summary>
        protected bool IsActivated()
        {
            return IsActivated(this);
        }

        /// <summary>
        /// What the effect acts on; the player and enemy effect bases say which.
        /// </summary>
        public virtual TargetType Target
        {
            get { return TargetType.None; }
        }

        /// <summary>
        /// Removes this instance from its Id's list. It logs a warning when the registry is
        /// missing, the Id has no list, or the instance was not in the list. A list left empty
        /// stays in the dictionary under its Id.
        /// </summary>
        public static void MarkAsDeactivated(SkillEffect skillEffect)
        {
            if (activatedSkillEffects == null)
            {
                Logger.LogWarning(LOG_CATEGORY, "SkillEffect with ID: " + skillEffect.Def.Id + " could not be found in activatedSkillEffects");
            }
            else
            {
                List<SkillEffect> skillEffectsWithID;
                if (!activatedSkillEffects.TryGetValue(skillEffect.Def.Id, out skillEffectsWithID))
                {
                    Logger.LogWarning(LOG_CATEGORY, "SkillEffect with ID: " + skillEffect.Def.Id + " could not be found in activatedSkillEffects");
                    return;
                }

                if (!skillEffectsWithID.Remove(skillEffect))
                {
                    Logger.LogWarning(LOG_CATEGORY, "SkillEffect with ID: " + skillEffect.Def.Id + " could not be found in activatedSkillEffects");
                }
            }
        }

        /// <summary>
        /// Returns the registry's own list for the Id, not a copy, or a new empty list when the
        /// registry or the Id is missing. The Slot criterion uses this list's count to block
        /// further instances of the same definition.
        /// </summary>
        public static List<SkillEffect> GetActivatedSkillEffectsByID(string skillEffectID)
        {
            List<SkillEffect> rval = new List<SkillEffect>();

            if (activatedSkillEffects == null)
            {
                return rval;
            }

            // On a miss TryGetValue sets rval to null, which is why a fresh empty list is returned
            // instead.
            if (!activatedSkillEffects.TryGetValue(skillEffectID, out rval))
            {
                return new List<SkillEffect>();
            }

            return rval;
        }

        /// <summary>
        /// Looks up the visual FX definition by index and plays its asset at transform through the
        /// controller, with OnVisualFxCompleteCallback as the completion handler. It returns null
        /// with a warning when the controller or definition is missing or has no asset path, and
        /// null with an error when the controller returns no action.
        /// </summary>
        protected Poker.Client.FX.FXAction PlayFx(FXActionController fxActionController, int visualFxIndex, Transform transform, PropertyList data = null, bool targetIsChild = false, bool destroyOnComplete = false)
        {
            SkillEffectVisualFxDef visualFxDef = skillEffectDef.GetVisualFxDef(visualFxIndex);
            if (fxActionController == null || visualFxDef == null || string.IsNullOrEmpty(visualFxDef.AssetPath))
            {
                Logger.LogWarning(LOG_CATEGORY, "No visual effect found for skill effect " + skillEffectDef.Id);
                return null;
            }

            string path = visualFxDef.AssetPath;
            var fxAction = fxActionController.PlayFXAction(transform, targetIsChild, data, path, OnVisualFxCompleteCallback, destroyOnComplete);
            if (fxAction == null)
            {
                Logger.LogError(LOG_CATEGORY, "Unable to load visual effect " + visualFxDef.AssetPath);
                return null;
            }

            // Only actions that actually started are tracked; the completion callback removes them
            // again.
            activeFx.Add(fxAction);
            return fxAction;
        }

        /// <summary>
        /// Removes the action before calling the virtual hook, so AreVisualFxRunning inside an
        /// override already excludes the finishing action.
        /// </summary>
        private void OnVisualFxCompleteCallback(Poker.Client.FX.FXAction fxAction)
        {
            activeFx.Remove(fxAction);
            OnVisualFxComplete(fxAction);
        }

        /// <summary>
        /// Empty hook for subclasses that react when one of their FX actions finishes.
        /// </summary>
        protected virtual void OnVisualFxComplete(FXAction fxAction)
        {
            // do nothing;
        }

        protected bool AreVisualFxRunning { get { return activeFx.Count > 0; } }

        /// <summary>
        /// Checks for subscribers first, because invoking an event with no handlers would throw a
        /// NullReferenceException.
        /// </summary>
        protected void RaiseActivated()
        {
            if (Activated != null)
            {
                Activated(this);
            }
        }

        public SkillModel SkillModel { get { return owner; } }		
		public SkillEffectDef Def { get { return skillEffectDef; } }
		public States State { get { return state; } }

        /// <summary>
        /// Order matters. An instance already in the static registry returns true before the
        /// trigger and state checks, even while Active or on a different trigger. Otherwise the
        /// trigger must match and the state must be Inactive. Example: a registered effect asked
        /// about a different trigger returns true, while an unregistered one returns false.
        /// </summary>
        public virtual bool CanActivate(SkillDef.TriggerLocations trigger)
        {
            // always do this after activation. Used for skills that happen once / battle. like the attack skill that adds ap to all enemies.
            if (IsActivated(this))
            {
                return true;
            }

            //skill effects that are active are not allowed to activate, so return false immediately
            if (Def.Trigger != trigger || state == States.Active)
            {
                return false;
            }

            //if trigger conditions exist, check to see if this skill should activate.
            bool meetsPlayerStatTriggerCriteria = MeetsPlayerStatTriggerCriteria();
            bool meetsTriggerCriteria = (true == meetsPlayerStatTriggerCriteria);  // True if no PlayerStat criteria is defined. True if it is defined AND criteria is met.

            // With trigger criteria present, the HP result must hold and at least one enemy or
            // card must meet them. GetTriggeringCards only runs when no triggering enemy is found,
            // because || short-circuits. A PlayerStat entry makes it return every unused deck
            // card, so with a non-empty deck that entry alone satisfies the card side.
            if ((Def.TriggerCriteriaDefs != null) && (Def.TriggerCriteriaDefs.Length > 0))
            {
                meetsTriggerCriteria = (meetsPlayerStatTriggerCriteria && ((GetTriggeringEnemyUnits().Count > 0) || (GetTriggeringCards().Count > 0)));
            }

            // if target conditions exist, check to see if this skill should activate.
            bool meetsTargetCriteria = true;
            // Random target entries are rolled here, so the units picked now may differ from those
            // a later GetTargetEnemyUnitModels or GetSavedTargetEnemyUnitModels call picks.
            if (Def.TargetCriteriaDefs != null && Def.TargetCriteriaDefs.Length > 0)
            {
                meetsTargetCriteria = (GetTargetEnemyUnitModels().Count > 0) || (GetTargetCardModels().Count > 0);
            }

            //if the skill didnt meet either the trigger or target conditions, return false
            return meetsTriggerCriteria && meetsTargetCriteria;
        }

        /// <summary>
        /// Criteria text has the form operator:value, with spaces and newlines ignored. The
        /// operator is upper-cased, and the value is multiplied by maxHP before ComparisonUtils
        /// compares currentHP with it. Example: "op:50%" with maxHP 200 gives 0.5 × 200 = 100. Text
        /// without a colon, or an entry that is not of the HP type, returns false.
        /// </summary>
        protected bool EvaluateHPCriteria(SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef criteriaEntry, float currentHP, float maxHP)
        {
            if (criteriaEntry.CriteriaType == SkillEffectCriteriaDef.CriteriaTypes.HP)
            {
                string criteria = criteriaEntry.Criteria;
                criteria = criteria.Replace(" ", string.Empty);
                criteria = criteria.Replace("\n", string.Empty);

                string[] values = criteria.Split(':');
                if (values.Length > 1)
                {
                    string criteriaOperator = values[0].ToUpper();
                    float compareValue = ParsePercOrRealValue(values[1]);
                    compareValue *= maxHP;
                    return ComparisonUtils.CompareValues((IComparable)currentHP, criteriaOperator, (IComparable)compareValue);
                }
            }


            return false;
        }

        /// <summary>
        /// Cards that meet the trigger criteria, or an empty list when the definition has none.
        /// </summary>
        protected CardModel.List GetTriggeringCards()
        {
            if ((Def.TriggerCriteriaDefs != null) && (Def.TriggerCriteriaDefs.Length > 0))
            {
                return GetCardsThatMeetCriteria(Def.TriggerCriteriaDefs);
            }

            return new CardModel.List();
        }

        /// <summary>
        /// The same lookup over the target criteria, with an empty list when none are defined.
        /// </summary>
        protected CardModel.List GetTargetCardModels()
        {
            if ((Def.TargetCriteriaDefs != null) && (Def.TargetCriteriaDefs.Length > 0))
            {
                return GetCardsThatMeetCriteria(Def.TargetCriteriaDefs);
            }
            
            return new CardModel.List();
        }

        /// <summary>
        /// Evaluate the current stats of the player against a criteria definition. Should only evaluate PlayerStat TargetType.
        /// </summary>
        /// <returns> 
        /// True if all criteria for the PlayerStat was met. False if any criteria for the PlayerStat was not met. True if no PlayerStat criteria exists. 
        /// </returns>
        protected bool MeetsPlayerStatTriggerCriteria()
        {
            bool meetsCriteria = true;

            if (this.Def.TriggerCriteriaDefs == null)
            {
                return meetsCriteria;
            }

            // Check each of the criterias for PlayerStat entries
            for (int i = 0; i < this.Def.TriggerCriteriaDefs.Length; i++)
            {
                SkillEffectCriteriaDef criteria = this.Def.TriggerCriteriaDefs[i];

                for (int j = 0; j < criteria.SkillEffectCriteriaEntryDefs.Length; j++)
                {
                    SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef entry = criteria.SkillEffectCriteriaEntryDefs[j];

                    // If the target of the criteria is the PlayerStat, take this criteria into account
                    if (entry.TargetType == SkillEffectCriteriaDef.TargetTypes.PlayerStat)
                    {
                        SkillEffectCriteriaDef.CriteriaTypes criteriaType = entry.CriteriaType;
                        // Only HP is evaluated for PlayerStat entries; any other criteria type on
                        // a PlayerStat entry is passed over and cannot fail the check.
                        switch (criteriaType)
                        {
                            case SkillEffectCriteriaDef.CriteriaTypes.HP:
                                // Compares against the player company's MaxHP, so a percentage is
                                // a share of the company's maximum.
                                if (!EvaluateHPCriteria(entry, BattleController.Instance.BattleModel.PlayerCompanyBattleModel.CurrentHP, BattleController.Instance.BattleModel.PlayerCompanyBattleModel.MaxHP))
                                {
                                    // every PlayerStat criteria must match so return false immediately
                                    return false;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return meetsCriteria;
        }

        /// <summary>
        /// Returns the union of cards picked by every entry of every criteria def, in entry order.
        /// usedMap is shared across entries, so a card taken by one entry is skipped by later ones
        /// and appears only once.
        /// </summary>
        protected CardModel.List GetCardsThatMeetCriteria(SkillEffectCriteriaDef[] criteriaList)
        {
            CardModel.List cardList = new CardModel.List();
            Dictionary<CardModel, bool> usedMap = new Dictionary<CardModel, bool>();

            if (criteriaList != null && criteriaList.Length > 0)
            {
                // Check each of the cards to see if they meet any of the criterias
                for (int i = 0; i < criteriaList.Length; i++)
                {
                    SkillEffectCriteriaDef criteria = criteriaList[i];

                    for (int j = 0; j < criteria.SkillEffectCriteriaEntryDefs.Length; j++)
                    {
                        SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef entry = criteria.SkillEffectCriteriaEntryDefs[j];
                        CardModel.List entryList = GetCardsThatMeetCriteriaEntry(entry, usedMap);
                        foreach (CardModel cardModel in entryList)
                        {
                            cardList.Add(cardModel);
                            // Every branch of GetCardsThatMeetCriteriaEntry leaves out cards
                            // already in usedMap, which keeps this Add from meeting a key that an
                            // earlier entry stored.
                            usedMap.Add(cardModel, true);
                        }
                    }
                }

            }
            return cardList;
        }

        /// <summary>
        /// Picks candidate cards by the entry's target type and tests each with
        /// ValidateCardCriteria. The active card and enemy come from the owner's PropertyList.
        /// Target types without a case here, such as the enemy types, yield an empty list.
        /// </summary>
        protected CardModel.List GetCardsThatMeetCriteriaEntry(SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef criteriaEntryDef, Dictionary<CardModel, bool> usedMap)
        {
            CardModel.List meetsCriteriaList = new CardModel.List();

            CardModel activeCardModel = owner.PropertyList.Get<CardModel>("cardmodel");
            EnemyUnitModel activeEnemyUnitModel = owner.PropertyList.Get<EnemyUnitModel>("enemyunitmodel");

            CardModel cardModel;
            switch (criteriaEntryDef.TargetType)
            {
                case SkillEffectCriteriaDef.TargetTypes.None:
                    return meetsCriteriaList;
                case SkillEffectCriteriaDef.TargetTypes.Card:
                    cardModel = activeCardModel;
                    if ((cardModel != null) && (ValidateCardCriteria(activeCardModel, activeEnemyUnitModel, cardModel, criteriaEntryDef, usedMap)))
                    {
                        meetsCriteriaList.Add(cardModel);
                    }
                    break;
                case SkillEffectCriteriaDef.TargetTypes.Hand:
                    CardModel.List cardModelList;
                    if (BattleController.Instance.BattleModel.PokerModel.Hand == null || BattleController.Instance.BattleModel.PokerModel.Hand.Count == 0)
                    {
                        //if the hand size is 0, then use the last hand instead
                        cardModelList = BattleController.Instance.BattleModel.PokerModel.LastHand;
                    }
                    else
                    {
                        cardModelList = BattleController.Instance.BattleModel.PokerModel.Hand;
                    }
                    
                    foreach (CardModel handCardModel in cardModelList)
                    {
                        if (ValidateCardCriteria(activeCardModel, activeEnemyUnitModel, handCardModel, criteriaEntryDef, usedMap))
                        {
                            meetsCriteriaList.Add(handCardModel);
                        }
                    }
                    break;
                case SkillEffectCriteriaDef.TargetTypes.Deck:
                    // Every card in the deck is tested, not just those in hand.
                    foreach (CardModel deckCardModel in BattleController.Instance.BattleModel.PokerModel.Deck.CardModels)
                    {
                        if (ValidateCardCriteria(activeCardModel, activeEnemyUnitModel, deckCardModel, criteriaEntryDef, usedMap))
                        {
                            meetsCriteriaList.Add(deckCardModel);
                        }
                    }
                    break;
                // PlayerStat entries take every unused deck card without testing the criteria
                // type; their HP condition is checked only in MeetsPlayerStatTriggerCriteria.
                case SkillEffectCriteriaDef.TargetTypes.PlayerStat:
                    foreach (CardModel statCardModel in BattleController.Instance.BattleModel.PokerModel.Deck.CardModels)
                    {
                        if (!usedMap.ContainsKey(statCardModel))
                        {
                            meetsCriteriaList.Add(statCardModel);
                        }
                    }
                    break;
            }

            return meetsCriteriaList;
        }

        /// <summary>
        /// A card already in usedMap always fails, and None and All accept any other card. Enum
        /// criteria fail when the Criteria text does not convert. Matching types compare with the
        /// active card first and fall back to the active enemy only when its view is found on the
        /// battlefield.
        /// </summary>
        private bool ValidateCardCriteria(CardModel activeCardModel, EnemyUnitModel activeEnemyUnitModel, CardModel cardModel, SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef criteriaEntryDef, Dictionary<CardModel, bool> usedMap)
        {
            EnemyUnitView activeEnemyUnitView = null;

            if (usedMap.ContainsKey(cardModel))
            {
                return false;
            }


            if (activeEnemyUnitModel != null)
            {
                // The view lookup only gates the enemy fallback of the Matching cases; an active
                // enemy without a view counts as no active enemy.
                activeEnemyUnitView = BattleController.Instance.BattlefieldView.FindEnemyUnitView(activeEnemyUnitModel);
            }
            
            switch (criteriaEntryDef.CriteriaType)
            {
                case SkillEffectCriteriaDef.CriteriaTypes.None:
                    return true;
                case SkillEffectCriteriaDef.CriteriaTypes.All:
                    return true;
                case SkillEffectCriteriaDef.CriteriaTypes.FaceValue:
                    FaceValues faceValue;
                    if (!EnumUtils.StringToEnum<FaceValues>(criteriaEntryDef.Criteria, FaceValues.Ace, out faceValue))
                    {
                        return false;
                    }
                    return (faceValue == cardModel.FaceValue);
                case SkillEffectCriteriaDef.CriteriaTypes.Suit:
                    Suits suit;
                    if (!EnumUtils.StringToEnum<Suits>(criteriaEntryDef.Criteria, Suits.Clubs, out suit))
                    {
                        return false;
                    }
                    return suit == cardModel.Suit;
                case SkillEffectCriteriaDef.CriteriaTypes.MatchingSuit:
                    if (activeCardModel != null)
                    {
                        return activeCardModel.Suit == cardModel.Suit;
                    }
                    return false;
                case SkillEffectCriteriaDef.CriteriaTypes.Class:
                    // Class compares the Criteria string directly with the unit class of the
                    // card's player unit, so the text must match exactly, case included.
                    return (criteriaEntryDef.Criteria == cardModel.PlayerUnitBattleModel.PlayerUnitDef.UnitClass);
                case SkillEffectCriteriaDef.CriteriaTypes.MatchingClass:
                    if (activeCardModel != null)
                    {
                        return (activeCardModel.PlayerUnitBattleModel.PlayerUnitDef.UnitClass == cardModel.PlayerUnitBattleModel.PlayerUnitDef.UnitClass);
                    }
                    else if (activeEnemyUnitModel != null && activeEnemyUnitView != null)
                    {
                        return (activeEnemyUnitModel.VO.EnemyUnitDef.UnitClass == cardModel.PlayerUnitBattleModel.PlayerUnitDef.UnitClass);
                    }
                    return false;
                case SkillEffectCriteriaDef.CriteriaTypes.Affinity:
                    AffinityGroups affinityGroup;
                    if (!EnumUtils.StringToEnum<AffinityGroups>(criteriaEntryDef.Criteria, AffinityGroups.None, out affinityGroup))
                    {
                        return false;
                    }
                    return (affinityGroup == cardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup);
                case SkillEffectCriteriaDef.CriteriaTypes.MatchingAffinity:
                    if (activeCardModel != null)
                    {
                        return (activeCardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup == cardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup);
                    }
                    else if (activeEnemyUnitModel != null && activeEnemyUnitView != null)
                    {
                        return (activeEnemyUnitModel.VO.EnemyUnitDef.AffinityGroup == cardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup);
                    }
                    return false;
                // Slot passes only when the Criteria face value equals the active card's face
                // value and no instance of this definition is in the activation registry. So once
                // any instance with this Id is marked, every instance fails here.
                case SkillEffectCriteriaDef.CriteriaTypes.Slot:
                    if (activeCardModel == null)
                    {
                        return false;
                    }
                    FaceValues slotFaceValue;
                    if(!EnumUtils.StringToEnum<FaceValues>(criteriaEntryDef.Criteria, FaceValues.Ace, out slotFaceValue))
                    {
                        return false;
                    }
                    //They must match the slot or play slot skills will combine
                    if (slotFaceValue != activeCardModel.FaceValue)
                    {
                        return false;
                    }
                    List<SkillEffect> allActiveInstancesOfSkillEffect = SkillEffect.GetActivatedSkillEffectsByID(this.Def.Id);
                    return allActiveInstancesOfSkillEffect.Count == 0;
            }
            // Criteria types without a case here, such as HP or TurnCounter, always reject cards.
            return false;
        }

        protected List<EnemyUnitModel> GetTriggeringEnemyUnits()
        {
            if ((Def.TriggerCriteriaDefs != null) && (Def.TriggerCriteriaDefs.Length > 0))
            {
                return GetEnemyUnitsThatMeetCriteria(Def.TriggerCriteriaDefs);
            }

            return new List<EnemyUnitModel>();
        }

        /// <summary>
        /// Random entries are drawn anew on each call, so repeated calls can return different
        /// units.
        /// </summary>
        protected List<EnemyUnitModel> GetTargetEnemyUnitModels()
        {
            if ((Def.TargetCriteriaDefs != null) && (Def.TargetCriteriaDefs.Length > 0))
            {
                return GetEnemyUnitsThatMeetCriteria(Def.TargetCriteriaDefs);
            }


            return new List<EnemyUnitModel>();
        }

        /// <summary>
        /// Works like GetCardsThatMeetCriteria, but for enemy units. Because
        /// ValidateEnemyUnitCriteria rejects units already in usedMap, two RandomEnemyUnit entries
        /// against three enemies pick two different units.
        /// </summary>
        protected List<EnemyUnitModel> GetEnemyUnitsThatMeetCriteria(SkillEffectCriteriaDef[] criteriaList)
        {
            List<EnemyUnitModel> enemyUnitList = new List<EnemyUnitModel>();
            Dictionary<EnemyUnitModel, bool> usedMap = new Dictionary<EnemyUnitModel, bool>();

            if (criteriaList != null && criteriaList.Length > 0)
            {
                // Check each of the enemy units to see if they meet any of the criterias
                for (int i = 0; i < criteriaList.Length; i++)
                {
                    SkillEffectCriteriaDef criteria = criteriaList[i];

                    for (int j = 0; j < criteria.SkillEffectCriteriaEntryDefs.Length; j++)
                    {
                        SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef entry = criteria.SkillEffectCriteriaEntryDefs[j];
                        List<EnemyUnitModel> entryList = GetEnemyUnitsThatMeetCriteriaEntry(entry, usedMap);
                        foreach (EnemyUnitModel enemyUnitModel in entryList)
                        {
                            if (!usedMap.ContainsKey(enemyUnitModel))
                            {
                                enemyUnitList.Add(enemyUnitModel);
                                //Add the any/random/targeted enemyUnits to the usedMap to prevent
                                //duplication in the list
                                usedMap.Add(enemyUnitModel, true);
                            }                          
                        }
                    }
                }

            }
            return enemyUnitList;
        }

        /// <summary>
        /// A chosen enemy comes from one of three sources, depending on the target type. EnemyUnit
        /// takes the owner's "enemyunitmodel", and only when its view exists. The Targeted and
        /// TargetedOrRandom types take owner.Target. TargetedOrRandomOther takes the battlefield's
        /// TargetEnemyUnitModel. Target types without a case here, such as the card types, yield an
        /// empty list.
        /// </summary>
        protected List<EnemyUnitModel> GetEnemyUnitsThatMeetCriteriaEntry(SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef criteriaEntryDef, Dictionary<EnemyUnitModel, bool> usedMap)
        {
            List<EnemyUnitModel> enemyUnitList = new List<EnemyUnitModel>();

            EnemyUnitModel activeEnemyUnitModel = owner.PropertyList.Get<EnemyUnitModel>("enemyunitmodel");
            EnemyUnitView activeEnemyUnitView = null;
            if (activeEnemyUnitModel != null)
            {
                activeEnemyUnitView = BattleController.Instance.BattlefieldView.FindEnemyUnitView(activeEnemyUnitModel);
            }

            CardModel activeCardModel = owner.PropertyList.Get<CardModel>("cardmodel");

            switch (criteriaEntryDef.TargetType)
            {
                case SkillEffectCriteriaDef.TargetTypes.EnemyUnit:
                    if ((activeEnemyUnitModel != null)
                        && (activeEnemyUnitView != null)
                        && ValidateEnemyUnitCriteria(activeEnemyUnitModel, activeCardModel, activeEnemyUnitModel, criteriaEntryDef, usedMap)
                    )
                    {
                        enemyUnitList.Add(activeEnemyUnitModel);
                    }
                    break;
                case SkillEffectCriteriaDef.TargetTypes.OtherEnemyUnits:
                    foreach (EnemyUnitModel enemyUnitModel in BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits)
                    {
                        // The reference comparison excludes only the active enemy; with no active
                        // enemy, every unit is a candidate.
                        if ((enemyUnitModel != activeEnemyUnitModel) && ValidateEnemyUnitCriteria(activeEnemyUnitModel, activeCardModel, enemyUnitModel, criteriaEntryDef, usedMap))
                        {
                            enemyUnitList.Add(enemyUnitModel);
                        }
                    }
                    break;
                case SkillEffectCriteriaDef.TargetTypes.AnyEnemyUnits:
                    foreach (EnemyUnitModel enemyUnitModel in BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits)
                    {
                        if (ValidateEnemyUnitCriteria(activeEnemyUnitModel, activeCardModel, enemyUnitModel, criteriaEntryDef, usedMap))
                        {
                            enemyUnitList.Add(enemyUnitModel);
                        }
                    }
                    break;
                // All or nothing: the first enemy that fails, including one an earlier entry
                // already used, empties the list and ends the loop.
                case SkillEffectCriteriaDef.TargetTypes.AllOrNoEnemyUnits:
                    foreach (EnemyUnitModel enemyUnitModel in BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits)
                    {
                        if (ValidateEnemyUnitCriteria(activeEnemyUnitModel, activeCardModel, enemyUnitModel, criteriaEntryDef, usedMap))
                        {
                            enemyUnitList.Add(enemyUnitModel);
                        }
                        else
                        {
                            enemyUnitList.Clear();
                            break;
                        }
                    }
                    break;
                // Picks at most one valid unit at random, or returns an empty list when none
                // qualifies.
                case SkillEffectCriteriaDef.TargetTypes.RandomEnemyUnit:
                    {
                        int maxAmt = 1;
                        enemyUnitList.AddRange(GetValidRandomEnemyUnitsInList(BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits, activeEnemyUnitModel, activeCardModel, criteriaEntryDef, usedMap, maxAmt));
                    }
                    break;
                case SkillEffectCriteriaDef.TargetTypes.RandomOtherEnemyUnit:
                    {
                        int maxAmt = 1;
                        // With no active enemy this list holds null and excludes nothing.
                        List<EnemyUnitModel> enemyUnitsToExclude = new List<EnemyUnitModel>() { activeEnemyUnitModel };
                        enemyUnitList.AddRange(GetValidRandomEnemyUnitsInList(BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits, activeEnemyUnitModel, activeCardModel, criteriaEntryDef, usedMap, maxAmt, enemyUnitsToExclude));
                    }
                    break;
                case SkillEffectCriteriaDef.TargetTypes.TargetedEnemyUnit:
                    if (owner.Target != null 
                        && ValidateEnemyUnitCriteria(activeEnemyUnitModel, activeCardModel, owner.Target, criteriaEntryDef, usedMap))
                    {
                        enemyUnitList.Add(owner.Target);
                    }
                    break;
                // A set target that fails validation yields an empty list; the random pick is used
                // only when owner.Target is null.
                case SkillEffectCriteriaDef.TargetTypes.TargetedOrRandomEnemyUnit:             
                    if (owner.Target != null)
                    {
                        if (ValidateEnemyUnitCriteria(activeEnemyUnitModel, activeCardModel, owner.Target, criteriaEntryDef, usedMap))
                        {
                            enemyUnitList.Add(owner.Target);
                        }
                    }
                    else
                    {
                        int maxAmt = 1;
                        enemyUnitList.AddRange(GetValidRandomEnemyUnitsInList(BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits, activeEnemyUnitModel, activeCardModel, criteriaEntryDef, usedMap, maxAmt));
                    }
                    break;
                case SkillEffectCriteriaDef.TargetTypes.TargetedOrRandomOtherEnemyUnit:
                    // Reads the battlefield's TargetEnemyUnitModel rather than owner.Target; the
                    // random fallback leaves out the active enemy.
                    if (BattleController.Instance.BattleModel.BattlefieldModel.TargetEnemyUnitModel != null)
                    {
                        if (ValidateEnemyUnitCriteria(activeEnemyUnitModel, activeCardModel,
                            BattleController.Instance.BattleModel.BattlefieldModel.TargetEnemyUnitModel, criteriaEntryDef, usedMap))
                        {
                            enemyUnitList.Add(BattleController.Instance.BattleModel.BattlefieldModel.TargetEnemyUnitModel);
                        }
                    }
                    else
                    {
                        int maxAmt = 1;
                        List<EnemyUnitModel> enemyUnitsToExclude = new List<EnemyUnitModel>() { activeEnemyUnitModel };                       
                        enemyUnitList.AddRange(GetValidRandomEnemyUnitsInList(BattleController.Instance.BattleModel.BattlefieldModel.EnemyUnits, activeEnemyUnitModel, activeCardModel, criteriaEntryDef, usedMap, maxAmt, enemyUnitsToExclude));
                    }
                    break;
            }
            return enemyUnitList;
        }

        /// <summary>
        /// Samples without replacement from a copy of the list. Each round draws a random index
        /// (Range's integer upper bound is exclusive) and keeps the unit if it is not excluded and
        /// passes validation. The loop stops at maxAmt hits or when the copy is empty. Chosen units
        /// are not added to usedMap here; GetEnemyUnitsThatMeetCriteria does that.
        /// </summary>
        private List<EnemyUnitModel> GetValidRandomEnemyUnitsInList(List<EnemyUnitModel> enemyUnitModelList, EnemyUnitModel activeEnemyUnitModel, CardModel activeCardModel, SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef criteriaEntryDef, Dictionary<EnemyUnitModel, bool> usedMap, int maxAmt = 1, List<EnemyUnitModel> enemyUnitsToExclude = null)
        {
            List<EnemyUnitModel> randomEnemyUnits = new List<EnemyUnitModel>();

            if (enemyUnitModelList == null)
            {
                return randomEnemyUnits;
            }

            if (enemyUnitsToExclude == null)
            {
                enemyUnitsToExclude = new List<EnemyUnitModel>();
            }

            List<EnemyUnitModel> tempEnemyUnitModelsList = new List<EnemyUnitModel>(enemyUnitModelList);
            
            while (tempEnemyUnitModelsList.Count > 0)
            {
                // grab a random enemy
                int rn = UnityEngine.Random.Range(0, tempEnemyUnitModelsList.Count);
                EnemyUnitModel curRandomEnemyUnitModel = tempEnemyUnitModelsList[rn];
               

                //if that enemy meets the criteria, add it to the list
                if (!enemyUnitsToExclude.Contains(curRandomEnemyUnitModel)
                    && ValidateEnemyUnitCriteria(activeEnemyUnitModel, activeCardModel, curRandomEnemyUnitModel, criteriaEntryDef, usedMap)
                )
                {
                    randomEnemyUnits.Add(curRandomEnemyUnitModel);

                    // did we reach the maximum amount needed?
                    if (randomEnemyUnits.Count >= maxAmt)
                    {
                        break;
                    }
                }

                // The candidate is removed whether it passed or failed, so no unit is drawn twice
                // and the loop ends after at most Count rounds.
                tempEnemyUnitModelsList.Remove(curRandomEnemyUnitModel);
            }                     

            return randomEnemyUnits;
        }

        /// <summary>
        /// Unlike ValidateCardCriteria, the Matching cases compare with the active enemy first
        /// (when its view is found) and fall back to the active card. HP compares current HP with
        /// the unit's VO.HP as the maximum. TurnCounter compares VO.CurrentAttackCounter with
        /// VO.AttackCounter. Types without a case, such as Suit or FaceValue, reject every enemy.
        /// </summary>
        private bool ValidateEnemyUnitCriteria(EnemyUnitModel activeEnemyUnitModel, CardModel activeCardModel, EnemyUnitModel enemyUnitModel, SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef criteriaEntryDef, Dictionary<EnemyUnitModel, bool> usedMap)
        {
            EnemyUnitView activeEnemyUnitView = null;

            if (usedMap.ContainsKey(enemyUnitModel))
            {
                return false;
            }

            if (activeEnemyUnitModel != null)
            {
                activeEnemyUnitView = BattleController.Instance.BattlefieldView.FindEnemyUnitView(activeEnemyUnitModel);
            }
            
            switch (criteriaEntryDef.CriteriaType)
            {
                case SkillEffectCriteriaDef.CriteriaTypes.None:
                    return true;
                case SkillEffectCriteriaDef.CriteriaTypes.All:
                    return true;
                case SkillEffectCriteriaDef.CriteriaTypes.Class:
                    // Exact string comparison, so case and spacing in the Criteria text must match
                    // the unit class.
                    return (criteriaEntryDef.Criteria == enemyUnitModel.VO.EnemyUnitDef.UnitClass);
                case SkillEffectCriteriaDef.CriteriaTypes.MatchingClass:
                    if (activeEnemyUnitModel != null && activeEnemyUnitView != null)
                    {
                        return (activeEnemyUnitModel.VO.EnemyUnitDef.UnitClass == enemyUnitModel.VO.EnemyUnitDef.UnitClass);
                    }
                    else if (activeCardModel != null)
                    {
                        return (activeCardModel.PlayerUnitBattleModel.PlayerUnitDef.UnitClass == enemyUnitModel.VO.EnemyUnitDef.UnitClass);
                    }
                    return false;
                case SkillEffectCriteriaDef.CriteriaTypes.Affinity:
                    AffinityGroups affinityGroup;
                    if (!EnumUtils.StringToEnum<AffinityGroups>(criteriaEntryDef.Criteria, AffinityGroups.None, out affinityGroup))
                    {
                        return false;
                    }
                    return (affinityGroup == enemyUnitModel.VO.EnemyUnitDef.AffinityGroup);
                case SkillEffectCriteriaDef.CriteriaTypes.MatchingAffinity:
                    if (activeEnemyUnitModel != null && activeEnemyUnitView != null)
                    {
                        return (activeEnemyUnitModel.VO.EnemyUnitDef.AffinityGroup == enemyUnitModel.VO.EnemyUnitDef.AffinityGroup);
                    }
                    else if (activeCardModel != null)
                    {
                        return (activeCardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup == enemyUnitModel.VO.EnemyUnitDef.AffinityGroup);
                    }
                    return false;
                case SkillEffectCriteriaDef.CriteriaTypes.HP:
                    // Example: "op:25%" on a unit whose VO.HP is 400 compares its current HP with
                    // 100.
                    return EvaluateHPCriteria(criteriaEntryDef, enemyUnitModel.HP, enemyUnitModel.VO.HP);
                case SkillEffectCriteriaDef.CriteriaTypes.TurnCounter:
                    return EvaluateTurnCounterCriteria(criteriaEntryDef,enemyUnitModel.VO.CurrentAttackCounter,enemyUnitModel.VO.AttackCounter);
            }

            return false;
        }

        /// <summary>
        /// Lets callers force the next GetSavedTargetEnemyUnitModels call to resolve targets again.
        /// </summary>
        public void ClearSavedTargetEnemyUnitModels()
        {
            savedTargetEnemyUnitModels.Clear();
        }

        /// <summary>
        /// A call with an empty cache fills it from GetTargetEnemyUnitModels; later calls only drop
        /// units whose IsDead is true and never resolve again. Example: five cached targets with
        /// two dead returns three. If every unit is dropped, the next call resolves again. The
        /// returned list is the cache itself, so changes by a caller alter it.
        /// </summary>
        public List<EnemyUnitModel> GetSavedTargetEnemyUnitModels()
        {
            // Check for dead unit targets
            if (savedTargetEnemyUnitModels.Count > 0)
            {
                savedTargetEnemyUnitModels.RemoveAll(x => x.IsDead);
            }
            else
            {
                savedTargetEnemyUnitModels.AddRange(GetTargetEnemyUnitModels());
            }

            return savedTargetEnemyUnitModels;
        }

        /// <summary>
        /// Uses the same operator:value form as HP. A percentage is scaled by maxTurnCount and
        /// rounded up, and a plain number is just rounded up. Example: "op:50%" with AttackCounter
        /// 3 gives ceil(1.5) = 2, and "op:2.2" gives 3. Text without a colon, or another criteria
        /// type, returns false.
        /// </summary>
        protected bool EvaluateTurnCounterCriteria(SkillEffectCriteriaDef.SkillEffectCriteriaEntryDef criteriaEntry, int curTurnCount, int maxTurnCount)
        {
            if (criteriaEntry.CriteriaType == SkillEffectCriteriaDef.CriteriaTypes.TurnCounter)
            {
                string criteria = criteriaEntry.Criteria;
                criteria = criteria.Replace(" ", string.Empty);
                criteria = criteria.Replace("\n", string.Empty);

                string[] values = criteria.Split(':');
                if (values.Length > 1)
                {
                    string criteriaOperator = values[0].ToUpper();
                    int compareValue = 0;

                    if (IsValuePercentage(values[1]))
                    {
                        compareValue = Mathf.CeilToInt(ParsePercOrRealValue(values[1]) * maxTurnCount);
                    }
                    else
                    {
                        compareValue = Mathf.CeilToInt(ParsePercOrRealValue(values[1]));
                    }
                    return ComparisonUtils.CompareValues((IComparable)curTurnCount, criteriaOperator, (IComparable)compareValue);
                }
            }
            return false;
        }

        /// <summary>
        /// The setter stores raw text only; nothing is parsed until GetSkillEffectValue runs, so
        /// malformed text only throws then.
        /// </summary>
        public string Value1
        {
            get { return value1; }
            set { value1 = value; }
        }

        public string Value2
        {
            get { return value2; }
            set { value2 = value; }
        }
        #endregion
    }
}
