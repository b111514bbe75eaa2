/*
 * Shows one of an enemy's active buff icons at a time in a status badge, and rotates through them
 * on a timer. Init caches the enemy model, finds the icon container and subscribes to
 * SkillManager's static skill events. Activation, turn and deactivation events add, refresh or
 * remove BuffBarItem entries for skills that target this enemy. Update advances a shared timer and
 * calls CycleToNextIcon, which reuses SetBuffIcon to swap the shown item. Awake must run before
 * Init, and Dispose must run before the view goes away so the static events stop calling it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

using Core;

using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Battle {
    public class EnemyStatusView : MonoBehaviour {
        private const string LOG_CATEGORY = "Enemy Status View";

        private RectTransform cachedTransform;

        /// <summary>
        /// Items are kept in activation order, and curBuffIconIdx indexes this list; only the item
        /// at that index is parented under the icon container and faded in.
        /// </summary>
        private List<BuffBarItem> buffBarItems = new List<BuffBarItem>();

        private Transform statusIcon;

        private Transform iconContainer;

        private EnemyUnitModel enemyUnitModel;

        private float secondsElapsed;

        private bool shouldUpdate;

        private int curBuffIconIdx;
        private BuffBarItem curBuffIcon;

        /// <summary>
        /// Replaced in Init by the game setting, with 5 seconds as the fallback, so this initial
        /// value only applies if Update runs before Init.
        /// </summary>
        private float CYCLE_SECONDS = 5.0f;

        /// <summary>
        /// Init reads cachedTransform to find the "Status" child, so it depends on this having run
        /// first.
        /// </summary>
        private void Awake() {
            cachedTransform = transform as RectTransform;
        }

        #region Updating
        private void Update() {
            if (shouldUpdate) {
                secondsElapsed += Time.deltaTime;
                // Checked only while shouldUpdate is set, which Init turns on and Dispose turns
                // off; the timer resets even when CycleToNextIcon declines to move.
                if (secondsElapsed >= CYCLE_SECONDS) {
                    CycleToNextIcon();
                    secondsElapsed = 0.0f;
                }
            }
        }
        #endregion Updating

        public void Init(EnemyUnitModel enemyUnitModel, EnemyUnitView enemyUnitView) {
            this.enemyUnitModel = enemyUnitModel;

            iconContainer = cachedTransform.FindChild("Status");
            var iconImage = iconContainer.GetComponent<Image>();
            // The container's own Image is hidden, so only the buff item parented under it is
            // visible.
            iconImage.enabled = false;

            // These are static events, so the subscriptions outlive the view until Dispose removes
            // them; a new delegate for the same method and target compares equal, which lets the
            // removal succeed.
            SkillManager.SkillActivated += new SkillManager.SkillActivatedHandler (OnSkillActivated);
            SkillManager.SkillTurnIncremented += new SkillManager.SkillTurnIncrementedHandler (OnSkillTurnIncremented);
            SkillManager.SkillDeactivated += new SkillManager.SkillDeactivatedHandler (OnSkillDeactivated);

            // cycle speed
            CYCLE_SECONDS = GameSettings.GetFloat ("Battlefield", "enemy_status_icon_cycle_speed", 5.0f);
            
            curBuffIcon = null;
            curBuffIconIdx = 0;
            secondsElapsed = 0.0f;
            shouldUpdate = true;
        }

        public void Dispose() {
            shouldUpdate = false;
            curBuffIcon = null;
            curBuffIconIdx = 0;
            buffBarItems.Clear();

            SkillManager.SkillActivated -= new SkillManager.SkillActivatedHandler (OnSkillActivated);
            SkillManager.SkillTurnIncremented -= new SkillManager.SkillTurnIncrementedHandler (OnSkillTurnIncremented);
            SkillManager.SkillDeactivated -= new SkillManager.SkillDeactivatedHandler (OnSkillDeactivated);
        }

        protected void Enable() {

        }

        protected void Disable() {

        }

        // Cycles to next skill buff icon.
        // @return True if able to go to next icon      
        private bool CycleToNextIcon() {
            // Example with three items at index 2: the index becomes 3, wraps to 0, and item 0 is
            // shown. With zero or one item there is nothing to rotate, so the method returns
            // false.
            if (buffBarItems.Count > 1) {
                curBuffIconIdx++;
                if (curBuffIconIdx >= buffBarItems.Count) {
                    curBuffIconIdx = 0;
                }
                
                SetBuffIcon(curBuffIconIdx, true);

                return true;
            }
            return false;
        }

        // Sets the buff icon using skill's index within the buffs list
        // @param buffIconIdx The buff icons index
        private void SetBuffIcon(int buffIconIdx, bool fadeIn = true) {
            // An out-of-range index only logs, and the current icon stays as it is.
            if (buffIconIdx >= 0 && buffIconIdx < buffBarItems.Count) {
                ClearBuffIcon (curBuffIcon);
                
                curBuffIconIdx = buffIconIdx;
                curBuffIcon = buffBarItems [curBuffIconIdx];

                // Passing false keeps the item's local layout, so it sits inside the container
                // instead of keeping its old world position.
                curBuffIcon.transform.SetParent (iconContainer, false);

                if (fadeIn) {
                    curBuffIcon.FadeIn ();
                }
                // Resetting here gives every newly shown icon a full cycle before the timer moves
                // on.
                secondsElapsed = 0.0f;

            } else {
                Core.Logger.LogError(LOG_CATEGORY, "Index " + buffIconIdx + " is out of range");
            }
        }

        #region Skill Events
        private void OnSkillActivated(SkillModel skillModel) {
            var skillBuffType = skillModel.Def.BuffType;

            // Skills without a buff type or an icon have nothing to show, so they are ignored.
            if (string.IsNullOrEmpty(skillBuffType) || string.IsNullOrEmpty(skillModel.Def.SkillIcon)) {
                return;
            }

            if (IsSkillModelTargetingEnemy (skillModel) == false) {
                return;
            }

            // The skill must have an enemy-targeting effect and also list this enemy among its
            // saved targets; other enemies' badges handle the rest.
            if (SkillAffectsEnemy (skillModel)) {
                BuffBarItem newBuffBarItem = ObjectManager.Instantiate ("UI/Battle/BuffBarItem").GetComponent<BuffBarItem>();
                buffBarItems.Add (newBuffBarItem);
                // The new item replaces the current one right away without a fade-in, and is then
                // initialised with the skill's data.
                SetBuffIcon (buffBarItems.Count - 1, false);

                newBuffBarItem.Init ();
                newBuffBarItem.UpdateBuff (skillModel);
            }
        }

        private void OnSkillTurnIncremented(SkillModel skillModel) {
            BuffBarItem buffBarItem = FindBuffBarItem (skillModel);

            // Only skills that already have an item are refreshed; a turn event never creates one.
            if (buffBarItem == null) {
                return;
            }

            if (IsSkillModelTargetingEnemy (skillModel) == false) {
                return;
            }

            if (SkillAffectsEnemy (skillModel)) {
                buffBarItem.UpdateBuff (skillModel);
            }
        }

        private void OnSkillDeactivated(SkillModel skillModel) {

            BuffBarItem buffBarItem = FindBuffBarItem (skillModel);

            if (buffBarItem == null) {
                return;
            }
            
            // The item is removed before cycling, so CycleToNextIcon only chooses among the items
            // that remain.
            buffBarItems.Remove (buffBarItem);

            ClearBuffIcon (buffBarItem);

            // If two or more items remain, the cycle moves to the next one. With exactly one left,
            // cycling returns false, so index 0 is shown explicitly. With none left, nothing is
            // shown.
            if (!CycleToNextIcon () && buffBarItems.Count > 0) {
                SetBuffIcon (0, true);
            }

            // The item is disposed and its GameObject destroyed only after it is out of the list
            // and faded out.
            buffBarItem.Dispose ();
            Destroy (buffBarItem.gameObject);

        } // end of OnSkillDeactivated
        #endregion Skill Events

        private void ClearBuffIcon(BuffBarItem buffBarItem) {
            if (buffBarItem != null) {
                buffBarItem.FadeOut ();
            }
        }

        private BuffBarItem FindBuffBarItem(SkillModel skillModel) {
            // Matches by SkillModel reference and returns null when no item holds that skill.
            return buffBarItems.Find(x => x.SkillModel == skillModel);
        }

        private bool SkillAffectsEnemy(SkillModel skillModel) {
            foreach (SkillEffect skillEffect in skillModel.SkillEffects) {
                List<EnemyUnitModel> enemies = skillEffect.GetSavedTargetEnemyUnitModels();
                // Compared by model reference, so a skill counts only if this enemy's model is one
                // of the effect's saved targets.
                if (enemies.Count > 0 && enemies.Contains(enemyUnitModel)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any single effect aimed at enemies is enough, even if the skill's other effects target
        /// something else.
        /// </summary>
        private bool IsSkillModelTargetingEnemy(SkillModel skillModel) {
            foreach (SkillEffect skillEffect in skillModel.SkillEffects) {
                if (skillEffect.Target == SkillEffect.TargetType.Enemy) {
                    return true;
                }
            }
            return false;
        }
    } // end of class EnemyStatusView
} // end of namespace
