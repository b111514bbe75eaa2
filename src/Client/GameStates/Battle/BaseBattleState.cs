/*
 * Base for battle states that end once their FX actions and skill effects are finished.
 * AddFxAction counts registered actions and subscribes to their Complete event. When the count
 * returns to zero, OnAllFxCompleted completes the state unless SkillManager still has effects
 * active. WaitForSkillEffects either calls OnAllSkillEffectsApplied at once or waits on
 * SkillManager's event, and that handler completes only if no FX are outstanding.
 */
using System.Collections;
using System.Collections.Generic;

using Core;

using Poker.Shared.DataModel;
using Poker.Shared.Managers;

using Poker.Client.FX;

namespace Poker.Client.GameStates.Battle
{
    public class BaseBattleState : State<BattleController>
    {
        /// <summary>
        /// Outstanding registered FX actions; passing registerCount false tracks an action without
        /// raising this count.
        /// </summary>
        protected int fxActionCount = 0;
        protected List<FXAction> fxActionsToComplete = new List<FXAction>();
        private List<FXAction> uncountedFxActions = new List<FXAction>();

        /// <summary>
        /// Skill queue shared with subclasses; ActivateSkillsBattleState ignores card taps while it
        /// holds entries.
        /// </summary>
        protected Queue<SkillModel> skillQueue = new Queue<SkillModel>();

        public BaseBattleState(BattleController targetObject, Hashtable stateData) : base(targetObject, stateData)
        {
        }

        public void AddFxAction(FXAction fxAction, bool registerCount = true)
        {
            if (fxActionsToComplete != null)
            {
                if (registerCount)
                {
                    fxActionCount++;
                }
                else
                {
                    uncountedFxActions.Add(fxAction);
                }

                fxActionsToComplete.Add(fxAction);
                fxAction.Complete += OnFxActionComplete;
            }
        }

        private void OnFxActionComplete(FXAction fxAction)
        {
            fxAction.Complete -= OnFxActionComplete;
            fxActionsToComplete.Remove(fxAction);
            if (uncountedFxActions.Remove(fxAction))
            {
                return;
            }

            fxActionCount--;

            if (fxActionCount == 0)
            {
                OnAllFxCompleted();
            }
        }

        protected virtual void OnAllFxCompleted()
        {
            if (!SkillManager.AreSkillEffectsActive)
                Complete();
        }

        protected virtual void WaitForSkillEffects()
        {
            if (!SkillManager.AreSkillEffectsActive)
            {
                OnAllSkillEffectsApplied();
            }
            else
            {
                // Removing before adding leaves exactly one subscription, however many times this
                // is called.
                SkillManager.AllSkillEffectsApplied -= OnAllSkillEffectsApplied;
                SkillManager.AllSkillEffectsApplied += OnAllSkillEffectsApplied;
            }
        }

        protected virtual void OnAllSkillEffectsApplied()
        {
            SkillManager.AllSkillEffectsApplied -= OnAllSkillEffectsApplied;

            if (fxActionCount == 0)
                Complete();
        }

        public override void OnExit()
        {
            base.OnExit();

            SkillManager.AllSkillEffectsApplied -= OnAllSkillEffectsApplied;
            foreach (FXAction fxAction in fxActionsToComplete)
            {
                fxAction.Complete -= OnFxActionComplete;
            }
            fxActionsToComplete.Clear();
            uncountedFxActions.Clear();
            fxActionCount = 0;

            // Targeting is switched off when leaving any battle state whose battlefield view still
            // exists.
            if (TargetObject != null && TargetObject.BattlefieldView != null)
            {
                TargetObject.BattlefieldView.TargetingActive = false;
            }
        }
    }
}
