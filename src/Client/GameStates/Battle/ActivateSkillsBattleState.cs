/*
 * Lets the player fire the skills of hand cards whose progressive skill is maxed before the attack
 * resolves. OnEnter completes at once if no card is charged; otherwise it wires the attack button,
 * a unit-info tap on every card view and a skill icon on each charged card. Touching an icon
 * activates that card's skill at once or, while another skill is still running, queues the card.
 * ActivateSkill plays the card and banner announcements, and the banner's completion hands the
 * skill to SkillManager. When its effects land, the state is suspended for a battlefield cleanup,
 * and Resume then runs the next queued card or completes the state.
 */
using System.Collections;
using System.Collections.Generic;

using Core;

using UnityEngine;

using Poker.Shared.DataModel;
using Poker.Shared.Managers;

using Poker.Client.GameStates.Overlay;
using Poker.Client.FX;


namespace Poker.Client.GameStates.Battle
{
    public class ActivateSkillsBattleState : BaseBattleState
    { 
        /// <summary>
        /// Category passed to the logger when a skill has no announce def.
        /// </summary>
        public const string LOG_CATEGORY = "Activate Skills Battle State";

        /// <summary>
        /// Local Y position given to each skill banner when it is played.
        /// </summary>
        private const float BANNER_START_Y = -1f;
        private const float BANNER_INC_Y = 0.5f;
        private const float SKILL_ANNOUNCE_DELAY = 0.5f;

        /// <summary>
        /// Skills activated whose cleanup round has not yet resumed this state: ActivateSkill adds
        /// one and Resume takes one away. While it is above zero, touched skills are queued and
        /// card taps are ignored.
        /// </summary>
        private int activeSkills = 0;
        /// <summary>
        /// Set when Attack is pressed while skills are still running, so Resume completes the state
        /// after the last queued card instead of waiting for more input.
        /// </summary>
        private bool autoAttack = false;

        /// <summary>
        /// Maps each charged card's skill-icon tracker to its card view so the touch handler can
        /// find the card. Complete also uses the keys to unsubscribe.
        /// </summary>
        private Dictionary<TouchTracker, CardView> skillActivateTouchTrackerMap = new Dictionary<TouchTracker, CardView>();
        /// <summary>
        /// Maps each hand card's own tracker to its view for unit-info taps. Dictionary.Add throws
        /// on a repeated key, so Complete must clear this before the trackers are registered again.
        /// </summary>
        private Dictionary<TouchTracker, CardView> unitInfoTouchTrackerMap = new Dictionary<TouchTracker, CardView>();
        /// <summary>
        /// Cards whose icon was touched while another skill was active. Resume activates them one
        /// at a time, in the order they were touched.
        /// </summary>
        private Queue<CardView> cardViewsToProcess = new Queue<CardView>();
        /// <summary>
        /// Skills that were announced but not yet applied. ActivateSkill enqueues and
        /// OnAnnounceComplete dequeues, so banners are matched to skills in the order they were
        /// started.
        /// </summary>
        private Queue<SkillModel> skillsToActivate = new Queue<SkillModel>();

        public ActivateSkillsBattleState(BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            // This subscription is made before the early exit below, so OnExit removes it on both
            // paths.
            TargetObject.BattleUI.UnitInfo.Hidden += OnUnitInfoHidden;

            //See if any of the cards in hand have skills (Isn't the case in the end game)
            bool foundConsumedProgressiveSkill = false;
            foreach (CardModel cardModel in TargetObject.BattleModel.PokerModel.Hand)
            {
                SkillModel skillModel = cardModel.ProgressiveSkillModel;
                
                if (skillModel == null || cardModel.IsProgressiveSkillMaxed == false)
                {
                    continue;
                }

                //Skill was advanced
                foundConsumedProgressiveSkill = true;

            }
            // With no charged card there is nothing to fire, so the state ends before any card or
            // button handler is attached.
            if (!foundConsumedProgressiveSkill)
            {
                Complete();
                return;
            }

            TargetObject.BattlefieldView.TargetingActive = true;

            TargetObject.BattleUI.SkillPanel.Attack += OnClickAttack;
            TargetObject.BattleUI.SkillPanel.Show(true);

            // Every card view gets a unit-info tap handler, but only charged cards also get the
            // charged FX and skill-icon handlers.
            foreach (CardModel cardModel in TargetObject.BattleModel.PokerModel.Hand)
            {
                CardView cardView = TargetObject.PokerView.GetCardView(cardModel, false);

                if (cardView == null)
                {
                    continue;
                }

                TouchTracker touchTracker = cardView.GetComponent<TouchTracker>();
                touchTracker.ClickedEvent += OnClickCard;

                unitInfoTouchTrackerMap.Add(touchTracker, cardView);

                SkillModel skillModel = cardModel.ProgressiveSkillModel;

                if (skillModel == null || cardModel.IsProgressiveSkillMaxed == false)
                {
                    continue;
                }


                //Skill was advanced
                cardView.PlayFXAction("Card/FXActions/CardCharged/CardCharged");
                
                // The icon's TouchedEvent starts activation, while its ClickedEvent only restores
                // battlefield targeting.
                TouchTracker skillActivateIconTouchTracker = ((UnityEngine.Component)cardView.SkillActivateIcon).gameObject.GetComponent<TouchTracker>();
                skillActivateIconTouchTracker.TouchedEvent += OnTouchActivateSkill;
                skillActivateIconTouchTracker.ClickedEvent += OnClickActivateSkill;
                skillActivateTouchTrackerMap.Add(skillActivateIconTouchTracker, cardView);

                //Reset the touch tracker in case there was a delay after touch down before this object was enabled.
                skillActivateIconTouchTracker.Reset();
            }

            

            // Shows the skill button, icon and CardCharged child on the charged cards.
            ShowCardSkillActivation(true);

            //Start tracking our quest progress for "interact" type quests.
            BattleController.Instance.TrackMissionInteractiveDuration = true;
        }
        
        /// <summary>
        /// OnClickCard hides the skill buttons while unit info is open; this restores them when the
        /// panel closes.
        /// </summary>
        private void OnUnitInfoHidden()
        {
            ShowCardSkillActivation(true);
        }

        /// <summary>
        /// With show true, only cards that are charged get the skill container, the icon and the
        /// CardCharged child. Every other card, and every card when show is false, has its queued
        /// icon, container and CardCharged child hidden, and the skill trigger dialog is hidden as
        /// well.
        /// </summary>
        private void ShowCardSkillActivation(bool show)
        {
            foreach (CardModel cardModel in TargetObject.BattleModel.PokerModel.Hand)
            {
                CardView cardView = TargetObject.PokerView.GetCardView(cardModel, false);

                if (cardView == null)
                {
                    continue;
                }

                SkillModel skillModel = cardModel.ProgressiveSkillModel;
                Transform cardChargedTransform = cardView.transform.FindChild("CardCharged");

                if (show && skillModel != null && cardModel.IsProgressiveSkillMaxed)
                {
                    cardView.ShowSkillButtonContainer(true);
                    cardView.ShowSkillActivateIcon(true);

                    if(cardChargedTransform != null)
                        cardChargedTransform.gameObject.SetActive(true);
                }
                else
                {
                    cardView.HideSkillQueuedIcon();
                    cardView.ShowSkillButtonContainer(false);

                    BattleController.Instance.BattleUI.HideSkillTriggerDialog();

                    if (cardChargedTransform != null)
                        cardChargedTransform.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Battlefield targeting is switched off for this touch and turned back on by a call
        /// delayed 0.25 s.
        /// </summary>
        private void OnTouchActivateSkill(TouchTracker touchTracker, Vector2 click)
        {
            TargetObject.BattlefieldView.TargetingActive = false;
            DelayedCallController.DelayCall(0.25f, delegate() { TargetObject.BattlefieldView.TargetingActive = true; });
            
            CardView cardView = skillActivateTouchTrackerMap[touchTracker];

            cardView.ShowSkillActivateIcon(false);

            TouchTracker skillActivateIconTouchTracker = ((UnityEngine.Component)cardView.SkillActivateIcon).gameObject.GetComponent<TouchTracker>();
            // Removing the touch handler and hiding the icon keep the same card from being
            // activated twice.
            skillActivateIconTouchTracker.TouchedEvent -= OnTouchActivateSkill;

            FXAction cardChargedFXAction = GameObjectUtils.FindChildComponent<FXAction>(cardView.transform, "CardCharged");

            if (cardChargedFXAction != null)
            {
                cardChargedFXAction.Recycle();
                cardChargedFXAction.gameObject.SetActive(false);
            }

            // If no skill is running, the skill fires now. The availability check then runs after
            // ActivateSkill has reset this card's progression count. If no charged card is left,
            // OnClickAttack is called: with activeSkills now at 1 it sets autoAttack, and if
            // ActivateSkill returned early (count still 0) it completes at once.
            if (activeSkills == 0)
            {
                ActivateSkill(cardView);

                if (!SkillsAvailableToTrigger)
                    OnClickAttack();
            }
            else
            {
                // Another skill is still resolving, so this card waits for Resume.
                cardViewsToProcess.Enqueue(cardView);
                cardView.ShowSkillQueuedIcon();
            }
        }

        /// <summary>
        /// Releasing a click on the icon only re-enables targeting; the skill is started by the
        /// touch.
        /// </summary>
        private void OnClickActivateSkill(TouchTracker touchTracker, Vector2 click)
        {
            TargetObject.BattlefieldView.TargetingActive = true;

        }

        // Tapped skills use this callback
        private void OnSkillTriggeredInfoClosed(bool activateSkill, CardView cardView)
        {
            BattleController.Instance.BattleUI.SkillTriggeredInfo.Closed -= OnSkillTriggeredInfoClosed;

            if (activateSkill)
            {
                cardView.ShowSkillActivateIcon(false);

                ActivateSkill(cardView);
            }
        }

        /// <summary>
        /// Ignored while a skill is running or the base skill queue holds entries. Otherwise the
        /// skill buttons are hidden and the tapped card's unit info is opened.
        /// </summary>
        private void OnClickCard(TouchTracker touchTracker, Vector2 click)
        {
            if (activeSkills > 0 || skillQueue.Count > 0)
            {
                return;
            }

            ShowCardSkillActivation(false);

            CardView cardView = unitInfoTouchTrackerMap[touchTracker];
            TargetObject.PokerView.ShowUnitInfo(cardView.CardModel);
        }

        /// <summary>
        /// Detaches and hides the attack panel. If skills are still resolving, completion is left
        /// to Resume, and every card loses its skill icon and charged effect so nothing new can be
        /// started. Otherwise the state ends now.
        /// </summary>
        public void OnClickAttack()
        {
            TargetObject.BattleUI.SkillPanel.Attack -= OnClickAttack;
            TargetObject.BattleUI.SkillPanel.Show(false);

            if (activeSkills > 0)
            {
                autoAttack = true;

                // Disable any active skill visuals
                for (int i = 0; i < TargetObject.BattleModel.PokerModel.Hand.Count; ++i)
                {
                    CardView cardView = TargetObject.PokerView.GetCardView(TargetObject.BattleModel.PokerModel.Hand[i], false);

                    if (cardView == null)
                    {
                        continue;
                    }
                    cardView.ShowSkillActivateIcon(false);

                    FXAction cardChargedFXAction = GameObjectUtils.FindChildComponent<FXAction>(cardView.transform, "CardCharged");

                    if (cardChargedFXAction != null)
                    {
                        cardChargedFXAction.Recycle();
                        cardChargedFXAction.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// Detaches the icon and card handlers, hides all skill visuals on cards that still have
        /// views, clears both tracker maps, and then lets the base state finish.
        /// </summary>
        public override void Complete()
        {
            //Stop tracking our quest progress for "interact" type quests.
            BattleController.Instance.TrackMissionInteractiveDuration = false;

            foreach (CardModel cardModel in TargetObject.BattleModel.PokerModel.Hand)
            {
                CardView cardView = TargetObject.PokerView.GetCardView(cardModel, false);

                if (cardView == null)
                {
                    continue;
                }
                cardView.SkillActivateIcon.GetComponent<TouchTracker>().TouchedEvent -= OnTouchActivateSkill;
                cardView.SkillActivateIcon.GetComponent<TouchTracker>().ClickedEvent -= OnClickActivateSkill;

                cardView.ShowSkillActivateIcon(false);
                cardView.ShowSkillButtonContainer(false);

                FXAction cardChargedFXAction = GameObjectUtils.FindChildComponent<FXAction>(cardView.transform, "CardCharged");

                if (cardChargedFXAction != null)
                {
                    cardChargedFXAction.Recycle();
                    cardChargedFXAction.gameObject.SetActive(false);
                }
            }
                
            // This also covers mapped icon trackers whose card no longer has a view in hand;
            // removing a handler that is not attached does nothing.
            foreach (TouchTracker touchTracker in skillActivateTouchTrackerMap.Keys)
            {
                touchTracker.TouchedEvent -= OnTouchActivateSkill;
            }

            skillActivateTouchTrackerMap.Clear();


            foreach (TouchTracker touchTracker in unitInfoTouchTrackerMap.Keys)
            {
                touchTracker.ClickedEvent -= OnClickCard;
            }

            unitInfoTouchTrackerMap.Clear();

            base.Complete();
        }

        /// <summary>
        /// Removes subscriptions that may still be live, for example the effects event when the
        /// state is left while effects are pending, and then shows the veil.
        /// </summary>
        public override void OnExit()
        {
            TargetObject.BattlefieldView.TargetingActive = false;
            
            SkillManager.AllSkillEffectsApplied -= OnAllSkillEffectsApplied;
            TargetObject.BattleUI.UnitInfo.Hidden -= OnUnitInfoHidden;
            TargetObject.BattleUI.SkillPanel.Attack -= OnClickAttack;
            
            TargetObject.BattleUI.ShowVeil();
        }

        /// <summary>
        /// If the skill has no announce def, it logs and returns without counting or queueing the
        /// skill, so no banner callback is ever owed for it. Otherwise it counts the skill, clears
        /// the charged FX, resets progression, queues the skill against the currently targeted
        /// enemy, and plays three effects. The banner's completion callback applies the skill.
        /// </summary>
        private void ActivateSkill(CardView cardView)
        {
            CardModel cardModel = cardView.CardModel;
            SkillAnnounceDef skillAnnounceDef = cardModel.ProgressiveSkillModel.Def.AnnounceDef;

            if (skillAnnounceDef == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate skill announce def");
                return;
            }

            activeSkills++;

            FXAction cardChargedFXAction = GameObjectUtils.FindChildComponent<FXAction>(cardView.transform, "CardCharged");
            if (cardChargedFXAction != null)
            {
                cardChargedFXAction.Recycle();
                cardChargedFXAction.gameObject.SetActive(false);
            }

            //Reset the cards progression count as it's skill has been triggered
            cardModel.ProgressionCount = 0;

            SkillModel skillModel = cardModel.ProgressiveSkillModel;
            skillsToActivate.Enqueue(skillModel);
            skillModel.Target = BattleController.Instance.BattleModel.BattlefieldModel.TargetEnemyUnitModel;

            PropertyList propertyList = new PropertyList()
            {
                "value", Localization.Get(skillModel.Def.AnnounceTitle),
                "cardmodel", cardModel,
                "skillmodel", skillModel
            };

            // Play animation on the card
            // NOTE: This must be done before the announce fx sets the UI visible
            cardView.FxActionController.PlayFXAction(cardView.transform, true, propertyList, "Card/FXActions/CardSkillExecute/CardSkillExecute");

            // Play card announce animation
            PropertyList skillProperties = new PropertyList()
            {
                "SkillCategory", Localization.Get(SkillManager.FindSkillCategoryLabel(skillModel.Def.SkillCategory)),
                "SkillValue", skillModel.Def.SkillValue,
                "iconPath", SkillManager.FindSkillIconPath(skillModel.Def.SkillIcon)
            };

            cardView.FxActionController.PlayFXAction(cardView.transform, false, skillProperties, "Card/FXActions/CardSkillAnnounce/CardSkillAnnounce");

            // Play banner
            FXAction bannerFXAction = TargetObject.FxActionController.PlayFXAction(null, false, propertyList, "Battle/FXActions/CardSkillBanner/CardSkillBanner", OnAnnounceComplete);
            // Banners always start at this fixed height.
            bannerFXAction.transform.localPosition = new Vector3(0f, BANNER_START_Y, 0f);
        }

        /// <summary>
        /// Takes the oldest announced skill, applies it with an empty property list, and lets
        /// WaitForSkillEffects call OnAllSkillEffectsApplied either now or when SkillManager
        /// reports the effects done.
        /// </summary>
        private void OnAnnounceComplete(FXAction fxAction)
        {
            PropertyList propertyList = new PropertyList();

            // Play visual effect and wait for result
            SkillModel skillModel = skillsToActivate.Dequeue();
            SkillManager.ActivateSkill(skillModel, propertyList);

            WaitForSkillEffects();
        }

        /// <summary>
        /// Rather than completing, the current state is suspended and a cleanup state runs with
        /// skipDiscard set. This state picks up again in Resume.
        /// </summary>
        protected override void OnAllSkillEffectsApplied()
        {
            SkillManager.AllSkillEffectsApplied -= OnAllSkillEffectsApplied;

            TargetObject.StateMachine.CurrentState.Suspend();

            Hashtable stateData = new Hashtable();
            stateData.Add("skipDiscard", true);

            TargetObject.StateMachine.ChangeState(new CleanupBattlefieldBattleState(BattleController.Instance, stateData));
        }

        /// <summary>
        /// Called after a cleanup round, so one running skill has finished. Example: two icons
        /// touched quickly gives 1 active and 1 queued. The first Resume drops the count to 0, then
        /// activates the queued card (back to 1). The next Resume drops it to 0 with an empty queue
        /// and completes if Attack was pressed or no charged card remains; otherwise it keeps
        /// waiting for input.
        /// </summary>
        public override void Resume()
        {
            base.Resume();

            activeSkills--;
            TargetObject.BattlefieldView.TargetingActive = true;

            // Once the wave is gone no more skills can land, so queued cards are dropped and the
            // state ends.
            if (TargetObject.BattleModel.BattlefieldModel.WaveDestroyed)
            {
                TargetObject.BattleUI.SkillPanel.Attack -= OnClickAttack;
                TargetObject.BattleUI.SkillPanel.Show(false);

                Complete();

                return;
            }

            // Check if we have any cards with skills queued
            if (cardViewsToProcess.Count > 0)
            {
                CardView cardView = cardViewsToProcess.Dequeue();

                // A destroyed Unity object compares equal to null, so a card view destroyed
                // meanwhile is skipped and the completion check below runs instead.
                if (cardView != null)
                {
                    cardView.HideSkillQueuedIcon();

                    ActivateSkill(cardView);

                    return;
                }
            }

            if (autoAttack || !SkillsAvailableToTrigger)
            {
                TargetObject.BattleUI.SkillPanel.Attack -= OnClickAttack;
                TargetObject.BattleUI.SkillPanel.Show(false);
                
                Complete();
            }
        }

        /// <summary>
        /// True while any hand card has a progressive skill at its maximum.
        /// </summary>
        private bool SkillsAvailableToTrigger
        {
            get
            {
                foreach (CardModel cardModel in TargetObject.BattleModel.PokerModel.Hand)
                {
                    if (cardModel.HasProgressiveSkill && cardModel.IsProgressiveSkillMaxed)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #region disable/enable

        private void EnableAttackButton(bool enable)
        {
            TargetObject.BattleUI.SkillPanel.EnableAttackButton(enable);
        }

        #endregion
    }
}
