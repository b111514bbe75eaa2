/*
 * Brings a wave's enemies onto the battlefield and starts the round. On an ordinary wave, each
 * enemy view is activated on a staggered timer and plays its intro FX. On the final wave, the boss
 * goes first: lights fade out, the boss sprite is raised in sort order during an announce FX, and
 * a boss page animation plays. The lights and sort order are then restored and the other enemies
 * follow. When the battlefield view reports that all intros are finished, at most one pending FTUE
 * dialog is shown. The state then completes and the controller starts the battle round.
 */
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Poker.Client.Audio;
using Poker.Client.FX;

namespace Poker.Client.GameStates.Battle
{
    ///////////////////////////////////////////////////////////////////////
    //
    // DeployEnemyUnitsState
    //
    ///////////////////////////////////////////////////////////////////////
	public class DeployEnemyUnitsState : BaseBattleState 
	{
        /// <summary>
        /// Category used for log messages from this state.
        /// </summary>
        public const string LOG_CATEGORY = "Deploy Enemy Units State";

        const float LIGHT_FADE_OUT_SECONDS = 1.25f;
        const float LIGHT_FADE_IN_SECONDS = 0.75f;

        const int BOSS_ANNOUNCE_Z_ORDER = 1;

        /// <summary>
        /// Boss sort order and parent saved in ShowBossEnemyUnitIntro and restored after the
        /// announce FX and page animation.
        /// </summary>
        int origBossZOrder;
        Transform origBossParent;

        public DeployEnemyUnitsState(BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
		{}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, Core.StateMachine<BattleController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			TargetObject.BattlefieldView.AllEnemyIntroAnimCompleteEvent += OnAllEnemyIntroAnimComplete;

            // Calculate delta
            float delta = GameSettings.GetFloat("Battlefield", "per_enemy_spawn_delay", 0.15f);

            // A wave counts as the boss wave only when it is the mission's last wave.
            if (IsBossWave)
            {
                EnemyUnitView boss = GetBossEnemyUnitView();

                ShowBossEnemyUnitIntro(delta, boss);
            }
            else
            {
                // Spawn enemy units
                for (int i = 0; i < TargetObject.BattlefieldView.EnemyUnitViews.Count; i++)
                {
                    ShowEnemyUnitIntro((i * delta), TargetObject.BattlefieldView.EnemyUnitViews[i]);
                }
            }
		}

        private void ShowEnemyUnitIntro(float delay, EnemyUnitView enemyUnitView)
        {
            // The view is activated inside the delayed call, so each enemy stays hidden until its
            // own turn.
            DelayedCallController.DelayCall(delay, () => {
                enemyUnitView.gameObject.SetActive(true);
                FXAction enemySlamFXAction = TargetObject.BattlefieldView.FxActionController.PlayFXAction(enemyUnitView.transform, true, null, enemyUnitView.EnemyUnitModel.VO.IntroFXActionAssetKey, OnShowEnemyUnitIntroComplete, true);
                enemySlamFXAction.ExtraData = enemyUnitView;
                enemySlamFXAction.TargetCamera = BattleController.Instance.BattlefieldView.BattlefieldCamera;

                // Any enemy dropped during the final wave uses the boss drop sound, including the
                // non-boss enemies that follow the boss intro.
                if(TargetObject.BattleModel.BattlefieldModel.MissionDef.WaveCount == TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex + 1)
                {
                    AudioManager.PlayAudio("ID_ENEMY_BOSS_DROP");
                }
                else
                {
                    AudioManager.PlayAudio("ID_ENEMY_DROP");
                }
            });
        }

        /// <summary>
        /// Passes FX completion on to the view so it can report its own intro as finished.
        /// </summary>
        private void OnShowEnemyUnitIntroComplete(FXAction fxAction)
        {
            EnemyUnitView enemyUnitView = (EnemyUnitView) fxAction.ExtraData;
            enemyUnitView.AnimationEvent_OnIntroComplete();
        }

		/// <summary>
		/// Handles the battlefield view's all-intros-complete event. Checks run in priority order:
		/// targeting (only with more than one enemy), then affinity, then armor. At most one dialog
		/// appears per deployment. Each event is marked complete before its popup so it will not
		/// repeat. Every popup callback leads to OnFinish.
		/// </summary>
		public void OnAllEnemyIntroAnimComplete()
		{
            // Check & show targeting FTUE dialog if required
            if (TargetObject.BattlefieldView.EnemyUnitViews.Count > 1 &&
                FTUEManager.CheckEvent("TARGETING_DIALOG"))
            {
                FTUEManager.MarkFTUEEventComplete("TARGETING_DIALOG");

                FTUEEvent ftueEvent = FTUEManager.FindEvent("TARGETING_DIALOG");

                const float DELAY_FOR_MULTIPLE_UNITS = 0.5f;
                DelayedCallController.DelayCall(DELAY_FOR_MULTIPLE_UNITS, delegate()
                {
                    OverlayUI.Instance.ShowFTUEPopup(ftueEvent, OnFinish, OnFinish, OnFinish);
                });
            }

            // Check and show affinity FTUE dialog if required
            else if (FTUEManager.CheckEvent("SHOW_AFFINITY_DIALOG"))
            {
                FTUEManager.MarkFTUEEventComplete("SHOW_AFFINITY_DIALOG");

                FTUEEvent ftueEvent = FTUEManager.FindEvent("SHOW_AFFINITY_DIALOG");

                const float DELAY_FOR_AFFINITY = 1.0f;
                DelayedCallController.DelayCall(DELAY_FOR_AFFINITY, delegate()
                {
                    OverlayUI.Instance.ShowFTUEPopup(ftueEvent, OnFinish, OnFinish, OnFinish);
                });
            }

            // Check and show armor FTUE dialog if required
            else if (FTUEManager.CheckEvent("SHOW_ARMOR_DIALOG"))
            {
                FTUEManager.MarkFTUEEventComplete("SHOW_ARMOR_DIALOG");

                FTUEEvent ftueEvent = FTUEManager.FindEvent("SHOW_ARMOR_DIALOG");

                DelayedCallController.DelayCall(1, delegate()
                {
                    OverlayUI.Instance.ShowFTUEPopup(ftueEvent, OnFinish, OnFinish, OnFinish);
                });
            }

            // Othwise, we're all done
            else
            {
                OnFinish(null);
            }
		}

        /// <summary>
        /// Completes this state before starting the round, so the round begins after this state has
        /// exited.
        /// </summary>
        public void OnFinish(BasePopupState popupState)
		{
            Complete();
            TargetObject.StartBattleRound();
		}
		
		public override void OnExit (){
			TargetObject.BattlefieldView.AllEnemyIntroAnimCompleteEvent -= OnAllEnemyIntroAnimComplete;
			base.OnExit();
		}

        //////////////////////////
        // Boss Wave Methods
        //////////////////////////

        bool IsBossWave
        {
            get{ return TargetObject.BattleModel.BattlefieldModel.MissionDef.WaveCount == TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex + 1; }
        }

        /// <summary>
        /// Picks the middle slot for three enemies, index 1 for two, and 0 for one. Any other count
        /// logs an error and falls back to 0.
        /// </summary>
        int GetBossEnemyUnitIdx()
        {
            int totalEnemies = TargetObject.BattlefieldView.EnemyUnitViews.Count;

            if( totalEnemies == 3 )
            {
                return 1;
            }
            else if( totalEnemies == 2 )
            {
                return 1;
            }
            else if( totalEnemies == 1 )
            {
                return 0;
            }

            Core.Logger.LogError(LOG_CATEGORY, "GetBossEnemyUnitIdx() does not handle a case where enemy count is: "
                + totalEnemies + " returning index 0!");
            return 0;
        }

        EnemyUnitView GetBossEnemyUnitView()
        {
            return TargetObject.BattlefieldView.EnemyUnitViews[ GetBossEnemyUnitIdx() ];
        }

        /// <summary>
        /// Returns every view except the boss, in battlefield order; for three enemies with the
        /// boss at index 1, the result is indices 0 and 2.
        /// </summary>
        List<EnemyUnitView> GetNonBossEnemyUnitViews()
        {
            int bossIdx = GetBossEnemyUnitIdx();
            int nonBossCount = TargetObject.BattlefieldView.EnemyUnitViews.Count - 1;
            List<EnemyUnitView> nonBossList = new List<EnemyUnitView>( nonBossCount );

            for( int i = 0; i < TargetObject.BattlefieldView.EnemyUnitViews.Count; ++i )
            {
                if( i == bossIdx )
                {
                    continue;
                }

                nonBossList.Add( TargetObject.BattlefieldView.EnemyUnitViews[ i ] );
            }

            return nonBossList;
        }

        /// <summary>
        /// Lights fade to 0 over 1.25 s while the announce FX plays on the boss. Its sprite is set
        /// to sorting order 1 and the original order is saved, then the boss view is activated.
        /// </summary>
        void ShowBossEnemyUnitIntro(float delay, EnemyUnitView enemyUnitView)
        {
            Transform bossTransform = enemyUnitView.transform;

            TargetObject.BattlefieldView.FadeLightsTo( 0, LIGHT_FADE_OUT_SECONDS );

            origBossParent = bossTransform.parent;

            string boss_fx_path = "Units/Enemy/FXActions/BossAnnounce/BossAnnounce";
            FXAction bossAnnounceFXAction = TargetObject.BattlefieldView.FxActionController.PlayFXAction(enemyUnitView.transform, true, null, boss_fx_path, OnShowBossEnemyUnitIntroComplete, false);
            bossAnnounceFXAction.ExtraData = enemyUnitView;
            bossAnnounceFXAction.TargetCamera = BattleController.Instance.BattlefieldView.BattlefieldCamera;

            SpriteRenderer bossSpriteRenderer = GameObjectUtils.FindChildComponent<SpriteRenderer>( bossTransform, "Sprite" );
            origBossZOrder = bossSpriteRenderer.sortingOrder;
            bossSpriteRenderer.sortingOrder = BOSS_ANNOUNCE_Z_ORDER;

            enemyUnitView.gameObject.SetActive( true );
        }

        /// <summary>
        /// Restores the boss's saved parent. The announce FX object is destroyed here, then the UI
        /// boss page animation starts.
        /// </summary>
        void OnShowBossEnemyUnitIntroComplete(FXAction fxAction)
        {
            EnemyUnitView enemyUnitView = (EnemyUnitView) fxAction.ExtraData;

            enemyUnitView.transform.parent = origBossParent;
            origBossParent = null;

            // destroy the boss announce effect
            Object.Destroy( fxAction.gameObject );

            TargetObject.BattleUI.PlayBossPageEnterAnim( enemyUnitView, OnBossPageAnimComplete );
        }

        /// <summary>
        /// Looks the boss up again by index. It reports the boss intro to the battlefield view,
        /// fades the lights back in over 0.75 s and restores the saved sort order. Only then does
        /// it start the remaining enemies.
        /// </summary>
        void OnBossPageAnimComplete()
        {
            EnemyUnitView enemyUnitView = GetBossEnemyUnitView();
            TargetObject.BattlefieldView.OnEnemyIntroAnimComplete( enemyUnitView );

            TargetObject.BattlefieldView.ResetLights( LIGHT_FADE_IN_SECONDS );

            SpriteRenderer bossSpriteRenderer = GameObjectUtils.FindChildComponent<SpriteRenderer>( enemyUnitView.transform, "Sprite" );
            bossSpriteRenderer.sortingOrder = origBossZOrder;

            ShowNonBossEnemyUnitIntro();
        }

        void ShowNonBossEnemyUnitIntro()
        {
            // Delays start at 0 again, so the first non-boss enemy appears as soon as the boss
            // page animation ends.
            float delta = GameSettings.GetFloat("Battlefield", "per_enemy_spawn_delay", 0.15f);

            List<EnemyUnitView> nonBossList = GetNonBossEnemyUnitViews();
            for( int i = 0; i < nonBossList.Count; ++i )
            {
                float delay = i * delta;
                ShowEnemyUnitIntro( delay, nonBossList[i] );
            }
        }
    }
}
