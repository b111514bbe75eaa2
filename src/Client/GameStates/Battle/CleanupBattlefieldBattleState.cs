/*
 * Clears defeated enemies after a hand resolves. Entry either waits for the poker view to discard
 * the last hand or, when the state data has a "skipDiscard" key, goes straight on. Each killed
 * enemy is then processed on a staggered timer. Its death or capture effect plays, and coins,
 * chips, XP and, in PvP, versus points are awarded. The shared enemiesKilled counter is
 * decremented as each death finishes, and the state completes when it reaches zero. Complete also
 * handles wave progress, discarding the hand and PvP wave points. OnExit clears card stat deltas
 * and poker state unless the discard was skipped.
 */
using System.Collections;
using System.Collections.Generic;
using Poker.Client.FX;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.Audio;

namespace Poker.Client.GameStates.Battle
{
	public class CleanupBattlefieldBattleState : BaseBattleState
	{
        /// <summary>
        /// Number of enemy deaths still to finish; set from the killed-enemy list and counted down
        /// in EnemyUnitViewDeathComplete.
        /// </summary>
        private int enemiesKilled = 0;
        private bool skipDiscard;

		public CleanupBattlefieldBattleState(BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
		{ }
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, Core.StateMachine<BattleController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			// Subscribed before DiscardLastHand starts so the completion event cannot be missed;
			// OnAllDiscarded unsubscribes itself, so calling it directly on the skip path leaves
			// no handler behind.
			TargetObject.PokerView.ActionComplete += OnAllDiscarded;

            if (stateData != null && stateData.ContainsKey("skipDiscard"))
            {
                skipDiscard = true;
                OnAllDiscarded();
            }
            else
            {
                TargetObject.PokerView.DiscardLastHand();
            }
        }
		
		private void OnAllDiscarded()
		{
            TargetObject.PokerView.ActionComplete -= OnAllDiscarded;

            List<EnemyKilledResponse> enemyKilledResponses = TargetObject.BattleModel.GetKilledEnemyActions();

            // The count is fixed here, before any delayed processing starts, so every later death
            // callback counts down from the full total.
            enemiesKilled = enemyKilledResponses.Count;

            if ( enemiesKilled == 0 )
            {
                // Complete without playing card discard animation
                Complete();
            }
            else
            {
                // Defeat statistics are recorded once for the whole batch, before any death
                // animation plays.
                TargetObject.BattleModel.BattleResultVO.AddEnemiesDefeated(enemyKilledResponses.Count);

                // Get enemey death delta
                float delta = GameSettings.GetFloat("Battlefield", "per_enemy_death_delay", 0.5f);

                // Deaths are staggered by index, for example three kills with the default 0.5 s
                // delta are processed at 0, 0.5 and 1.0 s.
                for (int i = 0; i < enemyKilledResponses.Count; ++i)
                {
                    // Process discarded players and dead enemies
                    ProcessDeadEnemyDelayed((i * delta), enemyKilledResponses[i]);
                }
            }
		}

        private void ProcessDeadEnemyDelayed(float delay, EnemyKilledResponse enemyKilledAction)
        {
            DelayedCallController.DelayCall(delay, () => ProcessDeadEnemy(enemyKilledAction));
        }

        /// <summary>
        /// Runs after the stagger delay. If the dying enemy is the current target, the crosshair
        /// and target are cleared so nothing stays aimed at a removed unit. An enemy with a
        /// DropUnitVO is captured rather than killed normally.
        /// </summary>
        private void ProcessDeadEnemy(EnemyKilledResponse enemyKilledAction)
        {
            EnemyUnitView enemyUnitView = TargetObject.BattlefieldView.FindEnemyUnitView(enemyKilledAction.EnemyUnitModel);
            if(enemyUnitView != null)
            {
                if(enemyUnitView.EnemyUnitModel == TargetObject.BattleModel.BattlefieldModel.TargetEnemyUnitModel)
                {
                    TargetObject.BattleUI.HideTargetCrosshair();
                    TargetObject.BattleModel.BattlefieldModel.TargetEnemyUnitModel = null;
                }

                if (enemyUnitView.EnemyUnitModel.VO.DropUnitVO != null)
                {
                    PlayerUnitDef dropUnitDef = UnitManager.GetPlayerUnitDef(enemyUnitView.EnemyUnitModel.VO.DropUnitVO.PlayerUnitId);

                    // A drop unit with no dropped-card FX key leaves fxAction null and takes the
                    // fallback branch below.
                    FXAction fxAction = null;
                    if(!string.IsNullOrEmpty(dropUnitDef.CardDroppedFXActionAssetKey)) 
                    {
                        fxAction = TargetObject.BattlefieldView.FxActionController.PlayFXAction(enemyUnitView.transform, true, null, dropUnitDef.CardDroppedFXActionAssetKey, OnCaptureActionComplete, false);
                    }
                    
                    if(fxAction != null)
                    {
                        // With the capture FX, coins and chips are collected on the FX's
                        // associated callback, and the death is counted in
                        // OnCaptureActionComplete. ExtraData carries the view to both handlers.
                        fxAction.AssociatedActionCallback += OnCollectChipsAndCoinsFromCapturedUnitFXAction;
                        fxAction.ExtraData = enemyUnitView;
                        TargetObject.BattlefieldView.DroppedUnitFXActions.Add(fxAction);
                    }
                    else
                    {
                        // Without a capture FX, rewards are collected at once, and the death is
                        // counted when the view raises DeathComplete.
                        enemyUnitView.DeathComplete += OnEnemyUnitViewDeathComplete;
                        CollectUnitChipsAndCoins(enemyUnitView);
                    }

                    enemyUnitView.HideAndDestroyStatView();
                    AudioManager.PlayAudio("ID_ENEMY_DEATH");
                }
                else
                { 
                    // A normal kill plays the Death animation; the view raises
                    // CollectChipsAndCoins partway through for rewards and DeathComplete at the
                    // end for the counter.
                    enemyUnitView.CollectChipsAndCoins += OnCollectChipsAndCoinsFromCapturedUnitAnimation;
                    enemyUnitView.DeathComplete += OnEnemyUnitViewDeathComplete;
                    enemyUnitView.PlayAnimation(EnemyUnitView.Animations.Death, "Death");                                   
                }

                // In PvP each killed enemy also shows a floating points FX at the enemy's position
                // mapped into poker space and adds the configured points, 5 by default, to the
                // battle result.
                if(TargetObject.BattleInfo.IsPvP)
                {
                    UnityEngine.Vector3 fxPosition = TargetObject.TransformBattlefieldToPoker(enemyUnitView.Center);
                    int pointsEarned = GameSettings.GetInt("PvPSettings", "pvp_attacker_enemy_pts", 5);
                    PropertyList fxData = new PropertyList();
                    fxData.Add("value", Localization.Get("plus_value", new StringList { pointsEarned.ToString() }));
                    FXAction fxAction = TargetObject.FxActionController.PlayFXAction(null, false, fxData, "Battle/FXActions/PvPEnemyPoints/PvPEnemyPoints", null, true);
                    fxAction.transform.position = fxPosition;

                    TargetObject.BattleModel.BattleResultVO.PvpEventPointsEarned += pointsEarned;
                    TargetObject.BattleUI.UpdatePvPPoints();
                }
            }
            // A killed enemy without a view has no death to wait for, so it is counted at once.
            else if(--enemiesKilled <= 0)
            {
                Complete();
            }
        }

        /// <summary>
        /// Each reward handler unsubscribes before collecting, so one FX or animation awards a
        /// unit's rewards only once.
        /// </summary>
        private void OnCollectChipsAndCoinsFromCapturedUnitFXAction(FXAction captureFXAction)
        {
            captureFXAction.AssociatedActionCallback -= OnCollectChipsAndCoinsFromCapturedUnitFXAction;

            if(captureFXAction.ExtraData is EnemyUnitView)
            {
                CollectUnitChipsAndCoins(captureFXAction.ExtraData as EnemyUnitView);
            }
        }

        private void OnCollectChipsAndCoinsFromCapturedUnitAnimation(EnemyUnitView enemyUnitView)
        {
            enemyUnitView.CollectChipsAndCoins -= OnCollectChipsAndCoinsFromCapturedUnitAnimation;
            CollectUnitChipsAndCoins(enemyUnitView);
        }

        private void OnCaptureActionComplete(FXAction captureFXAction)
        {
            if(captureFXAction.ExtraData is EnemyUnitView)
            {
                EnemyUnitViewDeathComplete((captureFXAction.ExtraData as EnemyUnitView));
            }
        }

        private void OnEnemyUnitViewDeathComplete(EnemyUnitView enemyUnitView)
        {
            enemyUnitView.DeathComplete -= OnEnemyUnitViewDeathComplete;
            EnemyUnitViewDeathComplete(enemyUnitView);
        }

        /// <summary>
        /// Coins come from the unit's CoinYield plus the mission's CoinPerEnemy. For example, 10 +
        /// 5 = 15, then a 0.2 COIN_ADD_PERCENTAGE adds ceil(3) = 3 and a COIN_ADD of 1.5 adds
        /// ceil(1.5) = 2, so 20 is recorded. Either positive modifier sets shouldBlur.
        /// </summary>
        private void CollectUnitChipsAndCoins(EnemyUnitView enemyUnitView)
        {
            //Calculate unit points and blur value
            int unitPoints = enemyUnitView.EnemyUnitModel.VO.CoinYield + TargetObject.BattleModel.BattlefieldModel.MissionDef.CoinPerEnemy;
            int goldEarned = unitPoints;

            BattleStatContainer battleStats = TargetObject.BattleModel.PlayerCompanyBattleModel.BattleStats;
            bool shouldBlur = false;

            float coinPercentageAddThisPlayer = battleStats.GetModifier("COIN_ADD_PERCENTAGE", 0);
            if (coinPercentageAddThisPlayer > 0)
            {
                shouldBlur = true;
                goldEarned += UnityEngine.Mathf.CeilToInt(unitPoints * coinPercentageAddThisPlayer);
            }

            float coinAddThisPlayer = battleStats.GetModifier("COIN_ADD", 0);
            if (coinAddThisPlayer > 0)
            {
                shouldBlur = true;
                goldEarned += UnityEngine.Mathf.CeilToInt(coinAddThisPlayer);
            }

            TargetObject.BattleModel.BattleResultVO.AddCoinsEarned(goldEarned);

            //Tween Coin
            UnityEngine.Vector3 screenPointOfEnemyUnitView = TargetObject.BattlefieldView.BattlefieldCamera.WorldToScreenPoint(enemyUnitView.Center);
            // The tween is passed the base unitPoints, 15 in that example, not goldEarned; the
            // recorded total already includes the bonus.
            TargetObject.BattleUI.TweenCoinsToHUD(screenPointOfEnemyUnitView, unitPoints, shouldBlur);
            AudioManager.PlayAudio("ID_COIN_CAPTURE");

            //Tween Chip
            bool lastWaveEnemyWasKilled = (TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex == TargetObject.BattleModel.BattlefieldModel.WaveCount - 1 &&
                                           TargetObject.BattleModel.BattlefieldModel.WaveDestroyed);

            // Chips are granted only when the unit drops some, the "enable_betting" requirement
            // passes and the final wave has not just been cleared.
            if (enemyUnitView.EnemyUnitModel.VO.ChipDrop > 0 &&
                PlayerRequirementManager.CheckRequirement("enable_betting", false) &&
                !lastWaveEnemyWasKilled)
            {
                TargetObject.BattleModel.PokerModel.ChipCount += enemyUnitView.EnemyUnitModel.VO.ChipDrop;
                TargetObject.BattleUI.TweenChipsToChipStack(screenPointOfEnemyUnitView, enemyUnitView.EnemyUnitModel.VO.ChipDrop);
                AudioManager.PlayAudio("ID_CHIP_CAPTURE");
            }

            //Calculate XP
            int xpEarned = enemyUnitView.EnemyUnitModel.VO.XpYield + TargetObject.BattleModel.BattlefieldModel.MissionDef.XpPerEnemy;
	
            float xpPercentageAddThisPlayer = battleStats.GetModifier("XP_ADD_PERCENTAGE", 0);
            if (xpPercentageAddThisPlayer > 0)
            {
                xpEarned += UnityEngine.Mathf.CeilToInt(xpEarned * xpPercentageAddThisPlayer);
            }

            //Add XP
            TargetObject.BattleModel.BattleResultVO.AddXP(xpEarned);
        }

        /// <summary>
        /// Shared end point for every death path. The view is removed through HandleDeadEnemy, and
        /// the state completes once the last pending death finishes.
        /// </summary>
        private void EnemyUnitViewDeathComplete(EnemyUnitView enemyUnitView)
        {
            TargetObject.BattlefieldView.HandleDeadEnemy(enemyUnitView);
            if(--enemiesKilled <= 0)
            {
                Complete();
            }
        }
		
		/// <summary>
		/// Also reached directly when no enemy died, so wave bookkeeping runs whenever the wave has
		/// been destroyed.
		/// </summary>
		public override void Complete()
		{
            if(TargetObject.BattleModel.BattlefieldModel.WaveDestroyed)
            {
                // True once the defeated-wave count already reaches the wave total. It stops the
                // counter from going past WaveCount and suppresses the PvP wave bonus.
                bool wasLastEnemy = TargetObject.BattleModel.BattleResultVO.WavesDefeated >= TargetObject.BattleModel.BattlefieldModel.WaveCount;

                // Modify wave progress
                if(!wasLastEnemy)
                {
                    TargetObject.BattleModel.BattleResultVO.AddWavesDefeated(1);
                }

                // Discard the current cards
                if (!skipDiscard)
                {
                    // Skipped when the state was entered with "skipDiscard", matching the skipped
                    // discard animation on entry.
                    TargetObject.BattleModel.PokerModel.DiscardHand();
                }

                // add pvp wave points
                if(TargetObject.BattleInfo.IsPvP && !wasLastEnemy)
                {
                    // The wave-points FX is loaded and played directly rather than through the FX
                    // controller. OnWaveBonusFXActionComplete destroys it when it finishes.
                    // Points, 15 by default, are added only if both the object and its FXAction
                    // component exist.
                    UnityEngine.GameObject wavePointsFXActionGO = ObjectManager.LoadAndGetGameObject("Battle/FXActions/PvPWavePoints/PvPWavePoints");
                    if(wavePointsFXActionGO != null)
                    {
                        FXAction fxAction = wavePointsFXActionGO.GetComponent<FXAction>();
                        if(fxAction != null)
                        {
                            PropertyList fxData = new PropertyList();
                            int pointsEarned = GameSettings.GetInt("PvPSettings", "pvp_attacker_wave_pts", 15);
                            fxData.Add("value", Localization.Get("plus_pvp_event_score", new StringList { pointsEarned.ToString() }));
                            fxData.Add("animation", "ExecuteLower");
                            fxAction.Data = fxData;
                            fxAction.Complete += OnWaveBonusFXActionComplete;
                            
                            fxAction.Play();

                            TargetObject.BattleModel.BattleResultVO.PvpEventPointsEarned += pointsEarned;
                            TargetObject.BattleUI.UpdatePvPPoints();
                        }
                    }
                }
            }

			base.Complete();
        }

        private void OnWaveBonusFXActionComplete(FXAction fxAction)
        {
            fxAction.Complete -= OnWaveBonusFXActionComplete;
            TargetObject.FxActionController.DestroyFXAction(fxAction, false);
        }
		
		public override void OnExit () 
		{
            base.OnExit();

            // Same "skipDiscard" check as OnEnter: skipped cleanups keep the poker state and its
            // FX.
            if(stateData == null || !stateData.ContainsKey("skipDiscard"))
            {
                // ATK and RCV deltas registered under the poker model are removed from every card
                // in the deck before the poker model itself is cleared.
                for (int i = 0; i < BattleController.Instance.BattleModel.PokerModel.Deck.CardModels.Count; i++)
                {
                    //Remove quickswap deltas if it is active
                    BattleController.Instance.BattleModel.PokerModel.Deck.CardModels[i].Stats["ATK"].RemoveDelta(TargetObject.BattleModel.PokerModel);
                    BattleController.Instance.BattleModel.PokerModel.Deck.CardModels[i].Stats["RCV"].RemoveDelta(TargetObject.BattleModel.PokerModel);
                }

                TargetObject.FxActionController.ClearAll();
                TargetObject.BattleModel.PokerModel.ClearAll();
            }
        }
	}
}
