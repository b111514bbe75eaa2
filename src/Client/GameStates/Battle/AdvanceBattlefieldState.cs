/*
 * Moves the battlefield forward to the next enemy wave. OnEnter deploys the wave, adds a
 * battlefield chunk, starts the chunk advance animation and looks up the wave's type def. When the
 * animation finishes, a flag lets the next Update start the camera scroll and the footsteps sound.
 * Update then drives ScrollBattlefield from 0 to 1 over AdvanceDuration scaled seconds, and at the
 * end shows the wave banner, whose callback completes the state. Boss waves complete straight
 * after the scroll, since their banner and music were started when the animation finished.
 */
using System;

using System.Collections;

using Core;
using Poker.Client.Audio;
using Poker.Client.FX;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
namespace Poker.Client.GameStates.Battle
{
    public class AdvanceBattlefieldState : BaseBattleState
    {
        /// <summary>
        /// Wall-clock time of the last scroll step; Update measures with DateTime rather than its
        /// elapsed argument.
        /// </summary>
        private DateTime previousTime;

        /// <summary>
        /// Once true, Update stops, so the banner and Complete happen only once.
        /// </summary>
        private bool advanceComplete = false;

        private bool advancing = false;

        /// <summary>
        /// Set by the animation callback and consumed by the next Update.
        /// </summary>
        private bool readyToAdvance = false;

        public const float AdvanceDuration = 3f; // In seconds

        /// <summary>
        /// True for the mission's last wave.
        /// </summary>
        private bool isBossWave = false;

        /// <summary>
        /// Only a last wave whose type def has this ID gets the boss banner and music.
        /// </summary>
        private const string BOSS_WAVE_TYPE_ID = "boss";

        /// <summary>
        /// Scaled seconds accumulated toward AdvanceDuration.
        /// </summary>
        private float cameraAdvanceIncrementalTValue;

        /// <summary>
        /// Type def of the current wave; it is null-checked before most uses.
        /// </summary>
        private UnitWaveTypeDef unitWaveTypeDef;

        public AdvanceBattlefieldState(BattleController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<BattleController> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            //Deploy wave enemies
            TargetObject.BattleModel.BattlefieldModel.DeployNextWave();

            //Add new battlefield chunk
            TargetObject.BattlefieldView.Advance();
            
            TargetObject.BattlefieldView.ChunkAdvanceAnimationComplete += OnAdvanceAnimationComplete;
            TargetObject.BattlefieldView.PlayAdvanceAnimation();

            //Get Wave type
            string waveTypeId = null;
            // Pregenerated missions store the wave type on the pregen wave, while other missions
            // store it on the generated wave.
            if (TargetObject.BattleModel.BattlefieldModel.MissionDef.HasPregenWaves)
            {
                waveTypeId = TargetObject.BattleModel.BattlefieldModel.GetPregenWave(TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex).WaveTypeId;
            }
            else
            {
                waveTypeId = TargetObject.BattleModel.BattlefieldModel.GetWave(TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex).Wave.TypeID;
            }

            // A null or empty type ID falls back to the "normal" type.
            if (String.IsNullOrEmpty(waveTypeId))
            {
                waveTypeId = "normal";
            }
            this.unitWaveTypeDef = MissionManager.GetUnitWaveTypeDef(waveTypeId);

            // Example: with WaveCount 5, index 4 is the fifth and last wave, so it counts as a
            // boss wave.
            isBossWave = (TargetObject.BattleModel.BattlefieldModel.MissionDef.WaveCount == (TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex + 1));
        }

        /// <summary>
        /// The handler detaches itself so it fires once. Boss banner and music start here, before
        /// the scroll begins.
        /// </summary>
        private void OnAdvanceAnimationComplete()
        {
            TargetObject.BattlefieldView.ChunkAdvanceAnimationComplete -= OnAdvanceAnimationComplete;
            readyToAdvance = true;

            if (isBossWave && this.unitWaveTypeDef != null && this.unitWaveTypeDef.ID == BOSS_WAVE_TYPE_ID)
            {
                TargetObject.BattleUI.PlayBossBannerAnim(Localization.Get(this.unitWaveTypeDef.LocalizationID));
                AudioManager.PlayMusic("ID_BOSS_MUSIC", AudioManager.MusicTransition.CROSSFADE);
            }
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // Starts the scroll clock and returns, so scrolling begins on the following frame.
            // Speed index 1 picks the 1.5 footsteps clip; every other index uses the normal one.
            if(readyToAdvance)
            {
                previousTime = DateTime.Now;
                readyToAdvance = false;
                advancing = true;

                switch(Poker.Shared.DataModel.PlayerModel.Instance.BattleAnimationSpeedIndex)
                {
                    case 0:
                        AudioManager.PlayAudio("ID_INGAME_FOOTSTEPS");
                break;

                    case 1:
                        AudioManager.PlayAudio("ID_INGAME_FOOTSTEPS_1_5");
                break;

                    default:
                        AudioManager.PlayAudio("ID_INGAME_FOOTSTEPS");
                break;
                }

                return;
            }

            if(!advancing)
            {
                return;
            }

            if(advanceComplete)
            {
                return;
            }

            bool endScroll = false;
            // Wall-clock seconds are scaled by Time.timeScale, so a timeScale of 0 freezes the
            // scroll. Example: after 1.5 s at scale 1, the progress is 1.5 / 3 = 0.5.
            cameraAdvanceIncrementalTValue += (float)(DateTime.Now - previousTime).TotalSeconds * UnityEngine.Time.timeScale;
            
            previousTime = DateTime.Now;

            float iNormalized = cameraAdvanceIncrementalTValue / AdvanceDuration;

            // Only progress past 1 ends the scroll. It is clamped to 1 and the accumulator is
            // reset.
            if ( iNormalized > 1 )
            {
                endScroll = true;
                iNormalized = 1;
                cameraAdvanceIncrementalTValue = 0;
            }
           
            TargetObject.BattlefieldView.ScrollBattlefield( iNormalized );
            

            // The banner is requested before EndScroll; for boss waves that means Complete runs
            // first.
            if(endScroll)
            {
                advanceComplete = true;

                ShowWaveText();

                TargetObject.BattlefieldView.EndScroll();
            }
        }


        /// <summary>
        /// Non-boss waves get a banner whose callback completes the state. Text comes from the type
        /// def; with InsertWaveNumber it is given the 1-based wave number and the wave count, so
        /// index 2 of 5 passes "3" and "5". With no type def, the "wave" key is used with the same
        /// two numbers.
        /// </summary>
        private void ShowWaveText()
        {
            if(isBossWave && this.unitWaveTypeDef != null && this.unitWaveTypeDef.ID == BOSS_WAVE_TYPE_ID)
            {
                // Boss waves have their own UI, so we can just complete here
                Complete();
                return;
            }

            // Text
            String strBannerText = string.Empty;

            if (unitWaveTypeDef != null )
            {
                if (unitWaveTypeDef.InsertWaveNumber)
                {
                    strBannerText = Localization.Get(unitWaveTypeDef.LocalizationID, new StringList() { (TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex + 1).ToString(), TargetObject.BattleModel.BattlefieldModel.WaveCount.ToString() });
                }
                else
                {
                    strBannerText = Localization.Get(unitWaveTypeDef.LocalizationID);
                }
            }
            else
            {
                strBannerText = Localization.Get("wave", new StringList() { (TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex + 1).ToString(), TargetObject.BattleModel.BattlefieldModel.WaveCount.ToString() });
            }

            TargetObject.ShowWaveBanner(strBannerText, unitWaveTypeDef != null ? unitWaveTypeDef.FXActionPath : "Battle/FXActions/WaveAnnounceBanner/WaveAnnounceBanner", Complete);
        }

        private string BossNameID()
        {
            if (TargetObject.BattleModel.BattlefieldModel.MissionDef.HasPregenWaves)
            {
                var units = TargetObject.BattleModel.BattlefieldModel.GetPregenWave(TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex).PregenEnemyUnits;
                Poker.Shared.DataModel.EnemyUnitModel strongestUnit = null;

                foreach (MissionDef.PregenEnemyUnitDef pregenEnemyUnitDef in units)
                {
                    Poker.Shared.DataModel.EnemyUnitModel unit = pregenEnemyUnitDef.GenerateUnit();
                    if(strongestUnit == null)
                    {
                        strongestUnit = unit;
                    }
                    else if (unit.VO.PvPWeight > strongestUnit.VO.PvPWeight)
                    {
                        strongestUnit = unit;
                    }
                }

                if(strongestUnit != null)
                {
                    return strongestUnit.VO.EnemyUnitDef.DisplayNameId;
                }
            }
            else
            {
                var units = TargetObject.BattleModel.BattlefieldModel.Waves[TargetObject.BattleModel.BattlefieldModel.CurrentWaveIndex].EnemyUnits;
                Poker.Shared.DataModel.EnemyUnitModel strongestUnit = null;

                foreach (EnemyUnitModel unit in units)
                {
                    if (strongestUnit == null)
                    {
                        strongestUnit = unit;
                    }
                    else if (unit.VO.PvPWeight > strongestUnit.VO.PvPWeight)
                    {
                        strongestUnit = unit;
                    }
                }

                if (strongestUnit != null)
                {
                    return strongestUnit.VO.EnemyUnitDef.DisplayNameId;
                }
            }

            return string.Empty;
        }

        public override void OnExit()
        {
            base.OnExit();
        }

    }
}
