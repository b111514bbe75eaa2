/*
 * Resolves the player's attack for one round. It waits for the hand to settle, discards cards that
 * take no action, aims the attack cards, then turns each battlefield action built from them into
 * an effect. Attack effects apply enemy damage in their associated-action callback, and medkit
 * effects restore company HP there. Actions start one after another with a fixed spacing. The
 * state completes only once the effects controller reports every effect finished.
 */
using Core;
using Poker.Client.Audio;
using Poker.Client.FX;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    public class PlayerAttackBattleState : BaseBattleState
    {
        private const string LOG_CATEGORY = "Player Attack Battle State";
        /// <summary>
        /// Taken in OnEnter after a destroyed wave has moved every attack card out, so in that case
        /// it holds no cards; the battlefield actions are built from it.
        /// </summary>
        private CardModel.List currentAttackCards;
        private int pendingActionCount;


        public PlayerAttackBattleState (BattleController targetObject, Hashtable stateData = null) : base (targetObject, stateData)
        {
        }


        public override void OnEnter (string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter (lastStateName, lastStateData, stateMachine);

            // When the wave is already destroyed no attack is made. All attack cards become
            // non-attack cards, so they are discarded with the rest and AimCards finds none.
            if (TargetObject.BattleModel.BattlefieldModel.WaveDestroyed)
            {
                TargetObject.BattleModel.PokerModel.NonAttackCards.AddRange (TargetObject.BattleModel.PokerModel.AllAttackCards);
                TargetObject.BattleModel.PokerModel.AllAttackCards.Clear ();
            }

            currentAttackCards = TargetObject.BattleModel.PokerModel.AllAttackCards;

            TargetObject.BattleUI.HideVeil ();

            // The view steps are chained through WaitForStaticHand and the view's ActionComplete
            // event: discard, wait again, then aim.
            TargetObject.PokerView.WaitForStaticHand (DiscardActionlessCards);
        }


        private void DiscardActionlessCards ()
        {
            TargetObject.PokerView.ActionComplete += OnActionlessCardsDiscarded;
            TargetObject.PokerView.DiscardNonAttackCards ();
        }


        private void OnActionlessCardsDiscarded ()
        {
            TargetObject.PokerView.ActionComplete -= OnActionlessCardsDiscarded;

            TargetObject.PokerView.WaitForStaticHand (AimCards);
        }


        private void AimCards ()
        {
            if (TargetObject.BattleModel.PokerModel.AllAttackCards.Count == 0)
            {
                // Complete if there are no attack cards
                TargetObject.FxActionController.AllActionsComplete += OnFXActionsComplete;
                OnFXActionsComplete ();
                return;
            }

            TargetObject.PokerView.ActionComplete += OnCardsAimed;
            TargetObject.PokerView.AimCards ();
        }


        private void OnCardsAimed ()
        {
            TargetObject.PokerView.ActionComplete -= OnCardsAimed;

            // Listening for AllActionsComplete before any effect starts lets the state finish when
            // the last delayed effect ends, even if OnActionComplete found the controller busy.
            TargetObject.FxActionController.AllActionsComplete += OnFXActionsComplete;

            ProcessPlayerActions ();
        }


        private void ProcessPlayerActions ()
        {
            // Construct the battle actions
            List<BattlefieldAction> battlefieldActions = TargetObject.BattleModel.ConstructPlayerBattlefieldActions (currentAttackCards);

            // No actions means nothing will be played. The state finishes here only if no other
            // effect is running; otherwise the AllActionsComplete subscription ends it.
            if (battlefieldActions.Count == 0)
            {
                if (TargetObject.FxActionController.Complete)
                {
                    OnFXActionsComplete ();
                }

                return;
            }

            // Action i starts i times this delay, with 0.35 passed as the default; three actions
            // begin at 0, 0.35 and 0.7 seconds.
            float cardAttackDelay = GameSettings.GetFloat ("Battlefield", "per_card_attack_delay", 0.35f);
            pendingActionCount = battlefieldActions.Count;
            for (int i = 0; i < battlefieldActions.Count; i++)
            {
                ProcessPlayerActionDelayed (battlefieldActions [i], i * cardAttackDelay);
            }
        }


        /// <summary>
        /// A separate method gives each lambda its own battlefieldAction parameter to capture, so
        /// every delayed call plays the action it was scheduled for rather than whatever the loop
        /// index points to later.
        /// </summary>
        private void ProcessPlayerActionDelayed (BattlefieldAction battlefieldAction, float delay)
        {
            DelayedCallController.DelayCall (delay, () => {
                ProcessPlayerAction (battlefieldAction);
                pendingActionCount--;
                if (pendingActionCount == 0)
                {
                    OnFXActionsComplete ();
                }
            });
        }


        /// <summary>
        /// Only PlayerAttackAction and MedkitUsedAction produce an effect; any other action type is
        /// ignored. Both start from the acting card's view and take their asset from the unit's
        /// current action type. Both also store the action in ExtraData so the callback can read it
        /// back.
        /// </summary>
        private void ProcessPlayerAction (BattlefieldAction battlefieldAction)
        {
            string fxActionPath;
            Transform fromTransform;
            CardView cardView;

            if (battlefieldAction is PlayerAttackAction)
            {
                PlayerAttackAction playerAttackAction = battlefieldAction as PlayerAttackAction;

                cardView = TargetObject.PokerView.GetCardView (playerAttackAction.CardModel, false);
                fromTransform = cardView.transform;

                fxActionPath = UnitManager.GetPlayerActionAsset (playerAttackAction.CardModel.PlayerUnitBattleModel.CurrentUnitActionType);

                // An active battle override with a non-empty attack path replaces the unit's asset
                // for every attack.
                if (BattleOverrides.Active && !string.IsNullOrEmpty (BattleOverrides.Instance.PlayerAttackPath))
                {
                    fxActionPath = BattleOverrides.Instance.PlayerAttackPath;
                }

                FXAction fxAction = TargetObject.FxActionController.PlayFXAction (fromTransform, true, null, fxActionPath, null, true);

                // If the effect cannot be created, no callbacks are attached and this action deals
                // no damage.
                if (fxAction == null)
                {
                    Core.Logger.LogError (LOG_CATEGORY, "Failed to FXAction at: " + fxActionPath);
                    return;
                }

                fxAction.ExtraData = battlefieldAction;
                // Damage is applied when the effect raises its associated-action callback, not
                // when the effect is launched.
                fxAction.AssociatedActionCallback += OnDamage;
                fxAction.Complete += OnActionComplete;
            }
            else if (battlefieldAction is MedkitUsedAction)
            {
                MedkitUsedAction medkitUsedAction = battlefieldAction as MedkitUsedAction;

                cardView = TargetObject.PokerView.GetCardView (medkitUsedAction.CardModel, false);

                fromTransform = cardView.transform;
                fxActionPath = UnitManager.GetPlayerActionAsset (medkitUsedAction.CardModel.PlayerUnitBattleModel.CurrentUnitActionType);

                FXAction fxAction = TargetObject.FxActionController.PlayFXAction (fromTransform, true, null, fxActionPath, null, true);

                if (fxAction == null)
                {
                    Core.Logger.LogError (LOG_CATEGORY, "Failed to FXAction at: " + fxActionPath);
                    return;
                }

                fxAction.ExtraData = battlefieldAction;
                fxAction.AssociatedActionCallback += OnRecover;
                fxAction.Complete += OnActionComplete;
                AudioManager.PlayAudio ("ID_HEALING_EFFECT", 0f);
            }
        }


        /// <summary>
        /// Applies one attack to each enemy it lists. For each, it plays the impact effect for the
        /// enemy's material and action type, records the HP loss, shows the damage number and plays
        /// the damage animation. A missing view skips that enemy. A missing material definition or
        /// impact effect stops the loop there, so later enemies in the list take no damage. Returns true when at least one
        /// enemy was damaged.
        /// </summary>
        private bool PlayEnemyUnitDamage (PlayerAttackAction playerAttackAction)
        {
            bool enemyDamaged = false;

            foreach (EnemyUnitModel enemyUnitModel in playerAttackAction.EnemyUnitModels)
            {
                EnemyUnitView enemyUnitView = TargetObject.BattlefieldView.FindEnemyUnitView (enemyUnitModel);

                if (enemyUnitView == null)
                {
                    continue;
                }

                string materialType = enemyUnitModel.VO.EnemyUnitDef.UnitMaterialType;
                string actionType = playerAttackAction.UnitActionType.ToString ();
                UnitMaterialTypeDef unitMaterialTypeDef = UnitManager.GetUnitMaterialType (materialType, actionType);

                if (unitMaterialTypeDef == null)
                {
                    Core.Logger.LogWarning (LOG_CATEGORY, "Unit material def does not exist for: " + materialType + " : " + actionType);
                    return enemyDamaged;
                }

                string impactAssetPath = unitMaterialTypeDef.ImpactAssetOnEnemy;

                if (BattleOverrides.Active && !string.IsNullOrEmpty (BattleOverrides.Instance.PlayerImpactPath))
                {
                    impactAssetPath = BattleOverrides.Instance.PlayerImpactPath;
                }

                FXAction fxAction = TargetObject.FxActionController.PlayFXAction (enemyUnitView.transform, false, null, impactAssetPath, null, true);

                if (fxAction == null)
                {
                    Core.Logger.LogError (LOG_CATEGORY, "Failed to create enemy hit fx action for " + unitMaterialTypeDef.ImpactAssetOnEnemy);
                    return enemyDamaged;
                }

                // The damage number lands at a random point between the view's left and right
                // edges, from its centre up to its upper-middle height, converted into poker-view
                // space.
                float impactKeyX = UnityEngine.Random.Range (enemyUnitView.Left.x, enemyUnitView.Right.x);
                float impactKeyY = UnityEngine.Random.Range (enemyUnitView.Center.y, enemyUnitView.UpperMiddleLocation.y);
                Vector3 impactKey = TargetObject.TransformBattlefieldToPoker (new Vector3 (impactKeyX, impactKeyY, enemyUnitView.Center.z));

                if (playerAttackAction.IsCriticalHit)
                {
                    FXAction criticalHitFXAction = TargetObject.FxActionController.PlayFXAction (
                                                 null,
                                                 false,
                                                 null,
                                                 "Units/Enemy/FXActions/CriticalHit/CriticalHit",
                                                 null, true);
                    // The critical hit marker keeps the same x but picks y from the unit's bottom
                    // up to its lower-middle height.
                    impactKeyY = UnityEngine.Random.Range (enemyUnitView.Bottom.y, enemyUnitView.LowerMiddleLocation.y);
                    criticalHitFXAction.transform.position = TargetObject.TransformBattlefieldToPoker (new Vector3 (impactKeyX, impactKeyY, enemyUnitView.Center.z));
                }

                int hpDelta = playerAttackAction.GetFinalHPDelta (enemyUnitModel);
                enemyUnitModel.HP.RecordDelta (this, -hpDelta);

                PropertyList fxData = new PropertyList ();
                fxData.Add ("startingValue", playerAttackAction.BaseHPDelta);
                fxData.Add ("endingValue", hpDelta);
                fxData.Add ("color", UnitManager.GetAffinityDef (playerAttackAction.CardModel.PlayerUnitBattleModel.PlayerUnitDef.AffinityGroup).Color);

                // The number's animation compares adjusted with base damage: base 10 and adjusted
                // 12 gives DamageUp, 8 gives DamageDown, and 10 gives DamageNeutral.
                string damageModifier = playerAttackAction.AdjustedHPDelta > playerAttackAction.BaseHPDelta ?
                    "DamageUp" : playerAttackAction.AdjustedHPDelta < playerAttackAction.BaseHPDelta ?
                        "DamageDown" : "DamageNeutral";

                fxData.Add ("animation", damageModifier);

                FXAction damageAction = TargetObject.FxActionController.PlayFXAction (
                                                    null,
                                                    false,
                                                    fxData,
                                                    "Units/Enemy/FXActions/EnemyTakeDamage/EnemyTakeDamage",
                                                    null, true);
                damageAction.transform.position = impactKey;

                fxAction.ExtraData = playerAttackAction;
                enemyUnitView.PlayAnimation (EnemyUnitView.Animations.Damage, "Damage");

                // If you've killed your target, stop showing the crosshair
                if (TargetObject.BattleModel.BattlefieldModel.TargetEnemyUnitModel == enemyUnitView.EnemyUnitModel &&
                    enemyUnitView.EnemyUnitModel.IsDead)
                {
                    TargetObject.BattleUI.HideTargetCrosshair ();
                    TargetObject.BattleModel.BattlefieldModel.TargetEnemyUnitModel = null;
                }

                enemyDamaged = true;
            }

            return enemyDamaged;
        }


        private void OnDamage (FXAction fxAction)
        {
            // The handler detaches itself first so a repeated callback from the same effect cannot
            // apply the damage twice.
            fxAction.AssociatedActionCallback -= OnDamage;

            if (fxAction.ExtraData is PlayerAttackAction)
            {
                PlayEnemyUnitDamage (fxAction.ExtraData as PlayerAttackAction);
            }
        }


        private void OnActionComplete (FXAction fxAction)
        {
            fxAction.Complete -= OnActionComplete;

            // Every finished effect checks the controller, so only the last one to end finishes
            // the state.
            if (TargetObject.FxActionController.Complete)
            {
                OnFXActionsComplete ();
            }
        }


        private void OnRecover (FXAction fxAction)
        {
            fxAction.AssociatedActionCallback -= OnRecover;

            if (fxAction.ExtraData is MedkitUsedAction)
            {
                MedkitUsedAction medkitUsedAction = fxAction.ExtraData as MedkitUsedAction;
                // Healing adds the action's RecoveryDelta to the company's current HP, then shows
                // the same amount on the battlefield.
                TargetObject.BattleModel.PlayerCompanyBattleModel.CurrentHP += medkitUsedAction.RecoveryDelta;
                TargetObject.BattlefieldView.ShowPlayerRecoverEffect (medkitUsedAction.RecoveryDelta);
            }
        }


        private void OnFXActionsComplete ()
        {
            // Several paths reach this method: no attack cards, no actions, each finished effect
            // and the controller's all-complete event. It therefore completes only when every
            // scheduled action has started and the controller reports nothing running. Removing a handler that was never added does
            // nothing in C#, so the unsubscribe also holds on paths that never subscribed.
            if (pendingActionCount > 0 || !TargetObject.FxActionController.Complete)
            {
                return;
            }

            TargetObject.FxActionController.AllActionsComplete -= OnFXActionsComplete;

            Complete ();
        }
    }
}
