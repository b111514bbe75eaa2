/*
 * Runs the enemies' attacks for a turn. Attack counters are decremented, the resulting enemy
 * actions are fetched, and each attack is started on a staggered timer. When an attack animation
 * reaches its hit, the view raises Attack. That plays an impact FX, shows damage and lowers player
 * HP. attacksRemaining counts finished impacts or failed lookups, and the state completes at zero.
 * Complete then gives the model a chance to reset the attack counters.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using Poker.Client.FX;
using Poker.Shared.Managers;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    ///////////////////////////////////////////////////////////////////////
    //
    // EnemyAttackBattleState 
    //
    ///////////////////////////////////////////////////////////////////////
	public class EnemyAttackBattleState : BaseBattleState 
	{
        public const string LOG_CATEGORY = "Enemy Attack Battle State";

        /// <summary>
        /// Attacks still waiting for their impact FX or failure; when it reaches zero, the state
        /// completes.
        /// </summary>
        int attacksRemaining = 0;
        
        public EnemyAttackBattleState(BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
		{ }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, Core.StateMachine<BattleController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

            Core.Logger.Log(LOG_CATEGORY, "Enemy Attacking");
            // Runs before GetEnemyActions, so the action list is built from the decremented
            // counters.
            TargetObject.BattleModel.BattlefieldModel.DecrementEnemyAttackCounters();

            List<BattlefieldAction> enemyActions = TargetObject.BattleModel.GetEnemyActions();

            // With no actions, the state completes at once, and Complete still runs the counter
            // reset.
            if (enemyActions.Count == 0)
            {
                Complete();
            }
            else
            {
                attacksRemaining = enemyActions.Count;

                float delta = GameSettings.GetFloat("Battlefield", "per_enemy_attack_delay", 0.75f);

                // Attacks are staggered by index, for example 0, 0.75 and 1.5 s for three
                // attackers with the default delta.
                for(int i = 0; i < enemyActions.Count; ++i)
                {
                    ProcessEnemyActionDelayed(enemyActions[i], delta * i);
                }
            }
        }

        private void ProcessEnemyActionDelayed(BattlefieldAction battlefieldAction, float delay)
        {
            DelayedCallController.DelayCall(delay, () => ProcessEnemyAction(battlefieldAction));
        }
		
        /// <summary>
        /// Only EnemyAttackAction entries start an animation. The action is stored on the view so
        /// the hit handler can read its HP deltas.
        /// </summary>
        private void ProcessEnemyAction(BattlefieldAction enemyAction)
        {
            if (enemyAction is EnemyAttackAction)
            {
                EnemyAttackAction enemyAttackAction = enemyAction as EnemyAttackAction;

                EnemyUnitView enemyUnitView = TargetObject.BattlefieldView.FindEnemyUnitView(enemyAttackAction.AttackingUnit);
                if (enemyUnitView == null)
                {
                    Core.Logger.LogError(LOG_CATEGORY, "Unable to locate enemy unit view for enemy attack action response");
                    DecrementAttacksRemaining();
                    return;
                }

                enemyUnitView.Attack += OnEnemyUnitViewAttack;
                enemyUnitView.CurrentEnemyAttack = enemyAttackAction;

                enemyUnitView.PlayAnimation(EnemyUnitView.Animations.Attack, "Attack");
            }
        }

        /// <summary>
        /// Raised by the view during its attack animation; unsubscribing keeps one animation from
        /// applying damage twice.
        /// </summary>
        public void OnEnemyUnitViewAttack(EnemyUnitView enemyUnitView)
        {
            enemyUnitView.Attack -= OnEnemyUnitViewAttack;


            // Fix enemies which are still using old enemy actions
            if (enemyUnitView.EnemyUnitModel.VO.UnitDef.PrimaryUnitActionType == "Unknown")
            {
                enemyUnitView.EnemyUnitModel.VO.UnitDef.PrimaryUnitActionType = "LightPistol";
            }

            // The impact FX comes from the unit material table, looked up with "Flesh" and the
            // unit's primary action type.
            UnitMaterialTypeDef weaponMatDef = UnitManager.GetUnitMaterialType( "Flesh", enemyUnitView.EnemyUnitModel.VO.UnitDef.PrimaryUnitActionType.ToString() );

            if( weaponMatDef == null )
            {
                Core.Logger.LogError( LOG_CATEGORY, "Failed to create material: " + enemyUnitView.EnemyUnitModel.VO.UnitDef.PrimaryUnitActionType.ToString() );
                // A failed lookup still counts the attack as finished, so the state can complete.
                DecrementAttacksRemaining();
            }
            else
            {
                string impactFXActionPath = weaponMatDef.ImpactAssetOnPlayer;
                // When battle overrides are active and set an enemy impact path, it replaces the
                // material's impact asset.
                if( BattleOverrides.Active && !string.IsNullOrEmpty( BattleOverrides.Instance.EnemyImpactPath ) )
                {
                    impactFXActionPath = BattleOverrides.Instance.EnemyImpactPath;
                }

                FXAction fxAction = TargetObject.FxActionController.PlayFXAction(TargetObject.PokerView.PokerCamera.transform, false, null, impactFXActionPath, OnEnemyUnitViewAttackComplete, true);

                if(fxAction == null)
                {
                    Core.Logger.LogError(LOG_CATEGORY, "Failed to FXAction at: " + impactFXActionPath);
                    DecrementAttacksRemaining();
                }
                else
                {
					fxAction.TargetCamera = TargetObject.BattlefieldView.BattlefieldCamera;
                    // Damage display uses both the adjusted and final deltas, while HP is reduced
                    // only by FinalHPDelta, applied at impact time.
                    TargetObject.BattlefieldView.ShowPlayerTakeDamageEffect(enemyUnitView.CurrentEnemyAttack.AdjustedHPDelta, enemyUnitView.CurrentEnemyAttack.FinalHPDelta);
                    TargetObject.BattleModel.PlayerCompanyBattleModel.CurrentHP -= enemyUnitView.CurrentEnemyAttack.FinalHPDelta;
                }


            }
        }

        private void OnEnemyUnitViewAttackComplete(FXAction attackFXAction)
        {
            DecrementAttacksRemaining();
        }

        /// <summary>
        /// Shared countdown for impact completions and failures; the state completes when it
        /// reaches zero or below.
        /// </summary>
        private void DecrementAttacksRemaining()
        {
            if(--attacksRemaining <= 0)
            {
                Complete();
            }
        }

        public override void Complete()
        {
            Core.Logger.Log(LOG_CATEGORY, "Enemy Attacked");
            TargetObject.BattleModel.BattlefieldModel.ConditionallyResetEnemyAttackCounters();
            base.Complete();
        }
    }
}
