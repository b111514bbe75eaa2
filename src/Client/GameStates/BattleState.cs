/*
 * Runs one battle as a game state, from asset preload to the results screen. The constructor
 * resolves the mission from the passed battle info. OnPreloadAssets starts two load sets, and only
 * when both callbacks have counted in does the base preload-complete path continue. OnInitialize
 * then builds the battle controller, whose events drive the rest: view ready, home button toggles
 * and battle complete. Battle complete branches into a PvP server sync, a PvE win with analytics,
 * optional chip mastery and an end-battle call, or a PvE loss. Every branch ends on the post-game,
 * mission select or landing state, and OnExit tears down the controller and the shared skill
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Client.GameStates.Battle;
using Poker.Client.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.Analytics;
using Poker.Client.API;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Landing;
using Poker.Client.Audio;
using Poker.Client.UI;
using Logger = Core.Logger;

namespace Poker.Client.GameStates
{
    /// <summary>
    /// Game state bound to BattleUI that owns one battle's controller, mission data and preload
    /// bookkeeping for as long as the state is active.
    /// </summary>
    public class BattleState : GameState<BattleUI>
    {
        /// <summary>
        /// Category passed to every Logger call in this state.
        /// </summary>
        private const string LOG_CATEGORY = "Battle State";

        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed battle state,
        /// including after that state has exited.
        /// </summary>
        public static BattleState Instance;

        /// <summary>
        /// Created in OnInitialize and destroyed in OnExit; most handlers below read the battle
        /// model and results through it.
        /// </summary>
        private BattleController battleController;
        /// <summary>
        /// Built in the constructor from the mission definition, then walked by OnPreloadAssets and
        /// handed to the controller.
        /// </summary>
        private MissionVO missionVO;
        /// <summary>
        /// Taken from the "battleInfo" entry of the state data; its IsPvP flag selects the branch
        /// in most end-of-battle methods.
        /// </summary>
        private BattleInfo battleInfo;

        /// <summary>
        /// Handle for the FTUE dialog load set, cleared to null once that set's callback has
        /// unloaded it.
        /// </summary>
        private AssetManager.AssetLoadProxy ftuePrefabsAssetLoadProxy;

        /// <summary>
        /// Counts finished load sets; CheckAllPreloadsComplete compares it with
        /// numTotalPreloadSets.
        /// </summary>
        private int numCompletedPreloadSets = 0;
        /// <summary>
        /// Must equal the number of PreloadAssetManagerAssets calls in OnPreloadAssets (units and
        /// FTUE dialogs); if it were higher, preload would never finish.
        /// </summary>
        private int numTotalPreloadSets = 2;

        /// <summary>
        /// Constructor.
        /// </summary>
        public BattleState( GameStateController targetObject, Hashtable stateData ) : base(targetObject, stateData)
        {
            // Published before anything else, so code reached later through the static Instance
            // sees this state.
            Instance = this;

            // A missing or wrongly typed entry yields null here, and the next line then
            // dereferences it.
            battleInfo = stateData["battleInfo"] as BattleInfo;

            // Finds the mission by the id carried in the battle info; MissionVO wraps it for wave
            // and enemy access.
            var missionDef = MissionManager.FindMissionDef(battleInfo.MissionId);
            if (missionDef == null)
            {
                Logger.LogError(LOG_CATEGORY, "Unable to locate battlefield");

            }

            missionVO = new MissionVO(missionDef);
        }

        public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            // One list of asset ids is reused for both load sets; it is cleared between the two
            // calls.
            StringList assetIdsToLoad = new StringList();

            // These enemy and player lists are filled while collecting assets and then passed to
            // FindFXActionsToLoad so effects are chosen per matchup.
            var enemyUnitModels = new List<EnemyUnitModel>();
            var playerUnitVOs = new List<PlayerUnitVO>();

            // Find all the assets we'll need to load in this mission (maps, enemies, and their card backs)
            foreach (BattlefieldWaveVO waveModel in missionVO.Waves)
            {
                // environment 
                if (missionVO.MissionDef.HasPregenWaves)
                {
                    // Missions with pregenerated waves take their environment chunk from the
                    // pregen definition, others from the regular wave definition.
                    assetIdsToLoad.Add(waveModel.PregenWaveDef.EnvironmentChunk.AssetID);
                }
                else
                {
                    assetIdsToLoad.Add(waveModel.WaveDef.EnvironmentChunk.AssetID);
                }

                // enemy units
                foreach (EnemyUnitModel enemyModel in waveModel.EnemyUnits)
                {
                    // Adds the enemy unit's full asset id and records the model for the effect
                    // pass.
                    assetIdsToLoad.Add(UnitManager.GetUnitFullAssetId(enemyModel.VO.UnitDef.AssetKey));
                    enemyUnitModels.Add(enemyModel);

                    // drop unit's asset key
                    if (enemyModel.VO.DropUnitVO != null && !string.IsNullOrEmpty(enemyModel.VO.DropUnitVO.PlayerUnitId))
                    {
                        // An enemy that drops a player unit needs that unit's card back ready, so
                        // it can be shown when the drop appears.
                        var playerUnitDef = UnitManager.GetPlayerUnitDef(enemyModel.VO.DropUnitVO.PlayerUnitId);
                        if (playerUnitDef != null && !string.IsNullOrEmpty(playerUnitDef.CardBackAssetKey))
                        {
                            assetIdsToLoad.Add(playerUnitDef.CardBackAssetKey);
                        }
                    }
                }
            }

            // Get the list of assets to load for this Player's deck and cardbacks, ally commander
            PlayerCompanyVO playerCompanyVO = PlayerModel.Instance.ActiveCompanyVO;
            // Player deck units contribute their portrait and, when set, a card back.
            foreach (PlayerUnitVO playerUnitVO in playerCompanyVO.GetUnitsInDeck(true))
            {
                assetIdsToLoad.Add(UnitManager.GetUnitPortraitAssetId(playerUnitVO.UnitDef.AssetKey));
                playerUnitVOs.Add(playerUnitVO);

                if (!string.IsNullOrEmpty(playerUnitVO.PlayerUnitDef.CardBackAssetKey))
                {
                    assetIdsToLoad.Add(playerUnitVO.PlayerUnitDef.CardBackAssetKey);
                }
            }
            
            if (battleInfo.AlliedCommander != null)
            {
                // The allied commander is loaded like a deck unit and joins playerUnitVOs, so its
                // attack effects are also included.
                assetIdsToLoad.Add(UnitManager.GetUnitPortraitAssetId(battleInfo.AlliedCommander.PlayerUnitVO.UnitDef.AssetKey));
                playerUnitVOs.Add(battleInfo.AlliedCommander.PlayerUnitVO);

                if (!string.IsNullOrEmpty(battleInfo.AlliedCommander.PlayerUnitVO.PlayerUnitDef.CardBackAssetKey))
                {
                    assetIdsToLoad.Add(battleInfo.AlliedCommander.PlayerUnitVO.PlayerUnitDef.CardBackAssetKey);
                }
            }

            // The environment definition appends its own keys into the shared list; a missing
            // definition just adds nothing.
            BattlefieldEnvironmentDef environmentDef = MissionManager.FindEnvironmentDef(missionVO.MissionDef.EnvironmentId);
            if(environmentDef != null)
            {
                environmentDef.AddAssetKeys(assetIdsToLoad);
            }

            // Add FX Actions
            if (UnityEngine.Application.isEditor)
            {
                // In the editor every asset from bundles matching "bundle_fxaction" is loaded, so
                // any effect can play; builds load only the effects this matchup needs.
                assetIdsToLoad.AddRange(FindAllFXActionsToLoad());
            }
            else
            {
                assetIdsToLoad.AddRange(FindFXActionsToLoad(enemyUnitModels, playerUnitVOs)); 
            }

            // Issue the actual load command
            assetLoadProxy = PreloadAssetManagerAssets(assetIdsToLoad, UnitsPreloaded);

            // load FTUE dialogs too
            assetIdsToLoad.Clear();
            // Second load set, FTUE dialog prefabs for the "Battle" context, reported through
            // FTUEDialogsPreloaded.
            assetIdsToLoad.AddRange(FTUEManager.GetFTUEDialogPreloadAssetKeys("Battle"));
            ftuePrefabsAssetLoadProxy = PreloadAssetManagerAssets(assetIdsToLoad, FTUEDialogsPreloaded);
        }

        /// <summary>
        /// Builds the list of effect asset ids for a battle by pairing every enemy with every
        /// player unit. The dictionary works as a set keyed by path, so a path shared by many pairs
        /// appears once; for example 3 enemies and 5 player units give 15 impact lookups, but
        /// identical impact paths are added only once. Bundle-listed ids added to returnVal
        /// directly are not checked against the dictionary.
        /// </summary>
        public StringList FindFXActionsToLoad(List<EnemyUnitModel> enemyUnitModels, List<PlayerUnitVO> playerUnitVOs)
        {
            StringList returnVal = new StringList();
            Dictionary<string, string> assetsToLoad = new Dictionary<string, string>();
            // The common effect bundle is always included, and the PvP bundle only in PvP battles.
            returnVal.AddRange(AssetManager.FindAssetsIdsByBundleId("bundle_fxaction_common"));

            if (battleInfo.IsPvP)
            {
                returnVal.AddRange(AssetManager.FindAssetsIdsByBundleId("bundle_fxaction_pvp"));
            }
            //Add all the possible enemy FX actions. Because sometimes we don't know in advance which enemies and what sort of effects they will have
            //(example destructible cover)
            for(int i = 0; i<enemyUnitModels.Count; i++)
            {
                EnemyUnitModel enemy = enemyUnitModels[i];
                string enemyActionType = null; 
                // An enemy whose primary action type is "Unknown" is treated as "LightPistol" for
                // impact lookups.
                if (enemy.VO.UnitDef.PrimaryUnitActionType == "Unknown")
                {
                    //Assume that we have enamy with no clear action type is a projectile unit without any predefined FX
                    enemyActionType = "LightPistol";
                }
                else
                {
                    enemyActionType = enemy.VO.UnitDef.PrimaryUnitActionType.ToString();
                }
                // The enemy's material decides which impact effect plays when player units hit it.
                string enemyMaterialType = enemy.VO.EnemyUnitDef.UnitMaterialType;
                
                // Any skill effect with visual effects on this enemy adds each effect's asset
                // path; null skill models, effects, definitions or entries are skipped.
                if (enemy.SkillModel != null && enemy.SkillModel.SkillEffects != null)
                {
                    for (int j = 0; j < enemy.SkillModel.SkillEffects.Count; ++j)
                    {
                        SkillEffect skillEffect = enemy.SkillModel.SkillEffects[j];
                        if (skillEffect != null && skillEffect.Def != null && skillEffect.Def.VisualFx != null)
                        {
                            foreach (SkillEffectVisualFxDef fx in skillEffect.Def.VisualFx)
                            {
                                if (fx != null)
                                {
                                    // Enemy and player effect paths all get a "Resources/" prefix,
                                    // unlike the bundle ids above.
                                    string path = "Resources/" + fx.AssetPath;
                                    if (!assetsToLoad.ContainsKey(path))
                                    {
                                        assetsToLoad.Add(path, path);
                                    }
                                }
                            }
                        }
                    }
                }

                //IMPORTANT - enemies FX actions are loaded from resources folder
                string introAssetKey = "Resources/"+enemy.VO.IntroFXActionAssetKey;
                if (!assetsToLoad.ContainsKey(introAssetKey))
                {
                    assetsToLoad.Add(introAssetKey, introAssetKey);
                }

                for(int j = 0; j<playerUnitVOs.Count; j++)
                {
                    PlayerUnitVO player = playerUnitVOs[j];
                    string playerActionType = player.PlayerUnitDef.PrimaryUnitActionType.ToString();
                    // Player units are always treated as "Flesh" for the impact lookup.
                    string playerMaterialType = "Flesh";

                    //On player FX actions
                    UnitMaterialTypeDef material = UnitManager.GetUnitMaterialType(playerMaterialType, enemyActionType);
                    if (material != null)
                    {
                        //IMPORTANT - enemies FX actions are loaded from resources folder
                        string impactAssetKeyOnPlayer = "Resources/"+material.ImpactAssetOnPlayer;
                        if (!assetsToLoad.ContainsKey(impactAssetKeyOnPlayer))
                        {
                            assetsToLoad.Add(impactAssetKeyOnPlayer, impactAssetKeyOnPlayer);
                        }
                    }

                    //On enemy FX actions
                    material = UnitManager.GetUnitMaterialType(enemyMaterialType, playerActionType);
                    if (material != null)
                    {
                        //IMPORTANT - enemies FX actions are loaded from resources folder
                        string impactAssetKeyOnEnemy = "Resources/"+material.ImpactAssetOnEnemy;
                        if (!assetsToLoad.ContainsKey(impactAssetKeyOnEnemy))
                        {
                            assetsToLoad.Add(impactAssetKeyOnEnemy, impactAssetKeyOnEnemy);
                        }
                    }
                }
            }

            //Add all the possible player action and skill FX
            for (int j = 0; j < playerUnitVOs.Count; j++)
            {
                PlayerUnitVO player = playerUnitVOs[j];
                // Each player unit's primary action effect is added when one is defined for its
                // action type.
                string action = UnitManager.GetPlayerActionAsset(player.PlayerUnitDef.PrimaryUnitActionType);
                if (action != null)
                {
                    //IMPORTANT - enemies FX actions are loaded from resources folder
                    string actionAsset = "Resources/"+action;
                    if (!assetsToLoad.ContainsKey(actionAsset))
                    {
                        assetsToLoad.Add(actionAsset, actionAsset);
                    }
                }


                // Visual effects of the player unit's progressive skill are added as well; the
                // loop assumes a non-null list comes back.
                List<SkillEffectVisualFxDef> skillFX = SkillManager.GetVisualFxFromSkill(player.PlayerUnitDef.ProgressiveSkillItem.SkillId);

                for(int k = 0; k<skillFX.Count; k++)
                {
                    SkillEffectVisualFxDef fx = skillFX[k];
                    if (fx != null)
                    {
                        //IMPORTANT - enemies FX actions are loaded from resources folder
                        string path = "Resources/" + fx.AssetPath;
                        if (!assetsToLoad.ContainsKey(path))
                        {
                            assetsToLoad.Add(path, path);
                        }
                    }
                }
            }
            
            // The deduplicated per-unit paths are appended after the bundle ids.
            foreach(string asset in assetsToLoad.Keys)
            {
                returnVal.Add(asset);
            }

            return returnVal;
        }

        private StringList FindAllFXActionsToLoad()
        {
            StringList returnVal = new StringList();
            // Keyword match over bundle ids, so every effect bundle is included regardless of the
            // matchup.
            returnVal.AddRange(AssetManager.FindAssetIdsByBundleKeyword("bundle_fxaction"));

            return returnVal;

        }

        public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            // The base initialization runs first, which is what makes the ui behind the UI
            // property available to the subscriptions below.
            base.OnInitialize(lastStateName, lastStateData, stateMachine);

            // Both UI subscriptions are removed again in OnExit; ChipMasteryComplete is also
            // dropped by its own handler after firing once.
            UI.HomeClicked += OnClickHome;
            UI.ChipMasteryComplete += OnChipMasteryComplete;

            // Create the Battle model
            battleController = ObjectManager.Instantiate("Battle/BattleView").GetComponent<BattleController>();
            battleController.InitializedEvent += OnBattleViewInitialized;
            battleController.BattleCompleteEvent += OnBattleComplete;
            battleController.EnableHomeButtonEvent += OnEnableHomeButton;
            battleController.Initialize(UI, missionVO, battleInfo);
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);

            // Checks that the state data holds a BattleInfo under "battleInfo".
            AssertStateData(new List<StateDataValidator>()
            {
                new StateDataValidator("battleInfo", typeof(BattleInfo)),
            });

            if (battleInfo.IsPvP == false)
            {
                var missionDef = MissionManager.FindMissionDef(battleInfo.MissionId);
                // The room id is "story:" or "specops:" followed by the mission id, the same
                // format GetMissionIdEventValue builds for the end events.
                string missionIdMetric = (missionDef.MissionSetDef.MissionSetType == MissionSetType.STORY) ? "story:" : "specops:";
                missionIdMetric += missionDef.Id;

                var startEvent = GameEventTracker.RecordGameEvent("ROUND_START");
                startEvent.AddPayload("premium_curr_balance", PlayerModel.Instance.GetCurrencyAmtByType(PlayerModel.CurrencyTypes.Premium));
                startEvent.AddPayload("level_cd", PlayerModel.Instance.Level);
                startEvent.AddPayload("room_id", missionIdMetric);

                // detect if a mission is new, checking before updating our CPLD
                if (missionDef != null && missionDef.MissionSetDef.MissionSetType == (MissionSetType.STORY))
                {
                    battleInfo.IsMissionNew = PlayerModel.Instance.IsMissionNew(battleInfo.MissionId);
                }
            }
            else
            {
                // PvP start events use the fixed room id "pvp:starter".
                GameEvent startEvent = GameEventTracker.RecordGameEvent("ROUND_START");
                startEvent.AddPayload("premium_curr_balance", PlayerModel.Instance.GetCurrencyAmtByType(PlayerModel.CurrencyTypes.Premium));
                startEvent.AddPayload("level_cd", PlayerModel.Instance.Level);
                startEvent.AddPayload("room_id", "pvp:starter");
            }

            // Update local "have attempted" status
            PlayerModel.Instance.MarkMissionAttempted(battleInfo.MissionId);

            // Each battle entry adds one "mission_attempted_" record for this mission, so counts
            // read at the end of the battle include the current attempt; a count of 1 therefore
            // means this is the first attempt.
            LocalActionTracker.TrackAction("mission_attempted_" + battleController.BattleInfo.MissionId, ServerTimestampManager.Now);

            // ESC acts like the home button; the listener is removed in OnExit.
            ESCKeyHandler.AddListener(OnClickHome);
        }

        private void UnitsPreloaded(AssetManager.AssetLoadProxy assetLoadProxy)
        {
            // Either callback may arrive first; each one increments and then checks the shared
            // counter.
            numCompletedPreloadSets++;
            CheckAllPreloadsComplete();
        }

        private void FTUEDialogsPreloaded(AssetManager.AssetLoadProxy assetLoadProxy)
        {
            // Once its set has loaded, the FTUE load handle is released and unused resources are
            // unloaded; the field is nulled so this happens at most once.
            if (ftuePrefabsAssetLoadProxy != null)
            {
                AssetManager.UnloadAssets(ftuePrefabsAssetLoadProxy.LoadHandle);
                Resources.UnloadUnusedAssets();
                ftuePrefabsAssetLoadProxy = null;
            }

            numCompletedPreloadSets++;
            CheckAllPreloadsComplete();
        }

        private void CheckAllPreloadsComplete()
        {
            // Uses >= rather than ==, so an extra callback still reaches the completion path.
            if (numCompletedPreloadSets >= numTotalPreloadSets)
            {
                // Continues the base preload flow once both sets are done.
                OnAssetManagerPreloadComplete(null);
            }
        }

        private void OnBattleViewInitialized()
        {
            // Unsubscribes itself, so the view setup below runs at most once.
            battleController.InitializedEvent -= OnBattleViewInitialized;

            // The UI needs the battle model and the PvP flag before the base state is told
            // initialization is complete; overlays are hidden at the same time.
            this.UI.InitView(battleController.BattleModel, battleController.BattleInfo.IsPvP);
            TargetObject.Overlay.HideAll();
            this.OnInitializeComplete();

            Logger.Log(LOG_CATEGORY, "BattleView initialized");
        }

        private void OnBattleComplete()
        {
            // Unsubscribing first makes this handler run at most once per battle, even when called
            // directly from quit or the instant win and loss paths.
            battleController.BattleCompleteEvent -= OnBattleComplete;

            BattleResultVO results = battleController.BattleModel.BattleResultVO;
            // Time scale is reset, since battle speed-up may have changed it, and music is stopped
            // before the win or lose stinger plays.
            Time.timeScale = 1.0f;
            AudioManager.StopMusic();

            if (results.WonBattle)
            {
                AudioManager.PlayAudio("ID_WIN_STINGER", 0.0f);
            }
            else
            {
                AudioManager.PlayAudio("ID_LOSE_STINGER", 0.0f);
            }

            // PvP results always go through the server whether won or lost; PvE splits into the
            // win and loss flows.
            if (battleInfo.IsPvP)
            {
                EndPvP(results);
            }
            else
            {
                if (results.WonBattle)
                {
                    EndPvEWon(results);
                }
                else
                {
                    EndPvELost();
                }
            }

            Logger.Log(LOG_CATEGORY, "Battle complete");
        }

        private void EndPvP(BattleResultVO results)
        {
            // The handler is declared before being assigned so the lambda can unsubscribe itself
            // when the loading doors report they are shown.
            Action onDoorsClosed = null;
            onDoorsClosed = delegate
            {
                OverlayUI.Instance.LoadingPanelShown -= onDoorsClosed;

                // The PvP end call is sent only after the doors close; its callbacks decide what
                // the results screen shows.
                PvPAPI.Instance.EndPvPBattle(results, OnEndPvPBattleSuccess, OnEndPvPBattleFailure);
            };
            // Subscribes before showing the doors so the shown event cannot fire before the
            // handler is attached.
            OverlayUI.Instance.LoadingPanelShown += onDoorsClosed;
            OverlayUI.Instance.ShowLoadingDoors(true);
        }

        private void EndPvEWon(BattleResultVO results)
        {
            // does the player already have this complete?
            bool isMissionPreviouslyCompleted = PlayerModel.Instance.IsMissionSetComplete(results.MissionSetDef.Id);
            bool hasMissionPreviouslyWon = PlayerModel.Instance.IsMissionComplete(results.MissionDef.Id);

            PlayerModel.Instance.MarkMissionComplete(results.MissionDef.Id);

            bool isMissionSetNowComplete = PlayerModel.Instance.IsMissionSetComplete(results.MissionSetDef.Id);
            if (!isMissionPreviouslyCompleted && isMissionSetNowComplete)
            {
                // Flags the results so later screens can tell the mission set was completed by
                // this win.
                results.MissionSetFirstComplete = true;
            }

            var roundEndEvent = GameEventTracker.RecordGameEvent("ROUND_END");
            roundEndEvent.AddPayload("level_cd", PlayerModel.Instance.Level);
            roundEndEvent.AddPayload("room_id", GetMissionIdEventValue());
            roundEndEvent.AddPayload("premium_curr_balance", PlayerModel.Instance.GetCurrencyAmtByType(PlayerModel.CurrencyTypes.Premium));
            roundEndEvent.AddPayload("result_type", "win"); 

            // First-win analytics fire only when this mission had never been won before.
            if (!hasMissionPreviouslyWon)
            {
                SetupMissionPayload();

                int attempts = LocalActionTracker.ActionTracker.GetTimesCompleted("mission_attempted_" + battleController.BattleInfo.MissionId);
                // The attempts count is added to the shared payload after SetupMissionPayload
                // fills it, so it travels with the first-win events.
                GameEventTracker.SharedEventPayloadInput.Add("attempts", attempts.ToString());

                GameEventTracker.RecordGameEventImmediateMultiPayload("gameplay.mission.firstwin." + battleController.BattleInfo.MissionId, GameEventTracker.SharedEventPayloadInput);

                // fire an extra first *attempt* win if noted correctly
                if (attempts == 1)
                {
                    GameEventTracker.RecordGameEventImmediateMultiPayload("gameplay.mission.firstattemptwin." + battleController.BattleInfo.MissionId, GameEventTracker.SharedEventPayloadInput);
                }
            }

            // The shared payload dictionary is reused, so it is cleared before the chip balance
            // event gets its own two fields.
            GameEventTracker.SharedEventPayloadInput.Clear();

            GameEventTracker.SharedEventPayloadInput.Add("player level", PlayerModel.Instance.Level.ToString());
            GameEventTracker.SharedEventPayloadInput.Add("chip balance", battleController.BattleModel.PokerModel.ChipCount.ToString());

            GameEventTracker.RecordGameEventImmediateMultiPayload("gameplay.mission.chipBalance." + battleController.BattleInfo.MissionId, GameEventTracker.SharedEventPayloadInput);


            // Both values are cast to float so the ratio is not cut to zero by integer division.
            // Example: 15 HP of 100 gives 0.15, below the default 0.2 threshold, so a close-call
            // event is recorded.
            if (((float)battleController.BattleModel.PlayerCompanyBattleModel.CurrentHP / (float)battleController.BattleModel.PlayerCompanyBattleModel.MaxHP) < GameSettings.GetFloat("Battlefield", "closecall_percentage", .2f))
            {
                GameEventTracker.RecordGameEvent("gameplay.mission.closecall", "mission id", battleController.MissionId);
            }

            // When chip mastery is available, its reward is computed into the results and the UI
            // sequence runs; OnChipMasteryComplete later makes the end-battle call. Otherwise the
            // call is made at once.
            if (battleController.BattleModel.ChipMasteryModel.CanPerformChipMastery())
            {
                battleController.BattleModel.ChipMasteryModel.CalculateFinalAccumulatedChips();
                battleController.BattleModel.BattleResultVO.ChipMasteryReward = battleController.BattleModel.ChipMasteryModel.ChipMasteryReward;

                // this will trigger the chip mastery sequence
                // and eventually call InvokeEndBattleAPICall
                UI.BeginChipMasterySequence();
            }
            else
            {
                // end battle API call
                InvokeEndBattleAPICall();
            }
        }

        // Convenience prop for building consistent metrics payloads below
        private string GetMissionIdEventValue()
        {
            // Gives the same room id format as OnEnter: "pvp:starter" for PvP, otherwise a story
            // or specops prefix plus the mission id.
            if (battleInfo.IsPvP)
            {
                return "pvp:starter"; }
            
            var missionDef = MissionManager.FindMissionDef(battleInfo.MissionId);
            var roomId = (missionDef.MissionSetDef.MissionSetType == MissionSetType.STORY) ? "story:" : "specops:";
            roomId += missionDef.Id;
            return roomId;
        }

        private void EndPvELost()
        {
            GameEvent roundEndEvent = GameEventTracker.RecordGameEvent("ROUND_END");
            roundEndEvent.AddPayload("room_id", GetMissionIdEventValue());
            roundEndEvent.AddPayload("level_cd", PlayerModel.Instance.Level);
            roundEndEvent.AddPayload("premium_curr_balance", PlayerModel.Instance.GetCurrencyAmtByType(PlayerModel.CurrencyTypes.Premium));
            roundEndEvent.AddPayload("result_type", "lose"); 

            // The deck versus mission affinity value becomes part of the event name, for example
            // "gameplay.deckVmissionaffinty.strong".
            var deckVsAffinityTrackingValue = GetDeckVsAffinityTrackingValue();

            GameEventTracker.RecordGameEventImmediate("gameplay.deckVmissionaffinty." + deckVsAffinityTrackingValue, "player level", PlayerModel.Instance.Level.ToString());
            // This relies on the attempt recorded in OnEnter, so 1 means the first attempt was
            // lost.
            int attempts = LocalActionTracker.ActionTracker.GetTimesCompleted("mission_attempted_" + battleController.BattleInfo.MissionId);
            if (attempts == 1)  
            {
                SetupMissionPayload();
                GameEventTracker.RecordGameEventImmediateMultiPayload("gameplay.mission.firstattemptloss." + battleController.BattleInfo.MissionId, GameEventTracker.SharedEventPayloadInput);
            }

            // PvE losses skip the server call and open the post-game navigator; its callback
            // returns to mission select on this mission.
            TargetObject.Overlay.ShowNavigator(NavigatorPopup.NavigatorTypes.PostGame, delegate
            {
                this.TargetObject.ShowMissionSelect(battleInfo.MissionId);
            });
        }

        private void SetupMissionPayload()
        {
            // Clears the shared static payload and refills it with mission, level and deck stats;
            // callers may add more fields before recording events.
            GameEventTracker.SharedEventPayloadInput.Clear();

            GameEventTracker.SharedEventPayloadInput.Add("mission id", battleController.BattleModel.MissionVO.MissionDef.Id);
            GameEventTracker.SharedEventPayloadInput.Add("player level", PlayerModel.Instance.Level.ToString());
            GameEventTracker.SharedEventPayloadInput.Add("unit count", battleController.BattleModel.PlayerCompanyBattleModel.PlayerCompanyVO.GetUnitsInDeck(false).Count.ToString());
            GameEventTracker.SharedEventPayloadInput.Add("deck atk", battleController.BattleModel.PlayerCompanyBattleModel.PlayerCompanyVO.Attack.ToString());
            GameEventTracker.SharedEventPayloadInput.Add("deck def", battleController.BattleModel.PlayerCompanyBattleModel.PlayerCompanyVO.Defense.ToString());
            GameEventTracker.SharedEventPayloadInput.Add("deck heal", battleController.BattleModel.PlayerCompanyBattleModel.PlayerCompanyVO.Recovery.ToString());
            GameEventTracker.SharedEventPayloadInput.Add("deck hp", battleController.BattleModel.PlayerCompanyBattleModel.PlayerCompanyVO.HP.ToString());
            GameEventTracker.SharedEventPayloadInput.Add("ace id", battleController.BattleModel.PlayerCompanyBattleModel.PlayerCompanyVO.GetUnit(FaceValues.Ace).UnitId);
            // Uses "none" when no allied commander took part.
            string ally = battleController.BattleInfo.AlliedCommander != null ? battleController.BattleInfo.AlliedCommander.PlayerUnitVO.UnitId : "none";
            GameEventTracker.SharedEventPayloadInput.Add("ally id", ally);

            GameEventTracker.SharedEventPayloadInput.Add("deck v mission affinity", GetDeckVsAffinityTrackingValue());
        }
		
        //NOTE: this will return weak, neutral only if mission has only 1 affinity type and it is matches the player deck affinity type
        private string GetDeckVsAffinityTrackingValue()
        {
            // Returns "unknown" unless the mission has exactly one active affinity among Rock,
            // Paper and Scissors. Otherwise the deck's affinity is the most common one among deck
            // units, and the deck is "neutral" if it matches, "strong" if it counters the mission
            // (Paper beats Rock, Scissors beats Paper, Rock beats Scissors) and "weak" if not.
            MissionDef missionDef = MissionManager.FindMissionDef(battleController.BattleInfo.MissionId);
            if (missionDef != null)
            {
                bool rockEnabled = Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Rock) > -1;
                bool paperEnabled = Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Paper) > -1;
                bool scissorsEnabled = Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Scissors) > -1;

                int numActiveAffinities = 0;

                if(rockEnabled)
                {
                    numActiveAffinities++;
                }
                if(paperEnabled)
                {
                    numActiveAffinities++;
                }
                if(scissorsEnabled)
                {
                    numActiveAffinities++;
                }

                if (numActiveAffinities == 1)
                {
                    // The single active affinity is read from the first entry of the mission's
                    // list.
                    AffinityGroups missionAffinity = missionDef.ActiveAffinityGroups[0];
                    PlayerUnitVO.List playerDeck = PlayerModel.Instance.ActiveCompanyVO.GetUnitsInDeck(false);
                    int numPaper = 0;
                    int numRock = 0;
                    int numScissors = 0;
                    foreach (PlayerUnitVO playerUnit in playerDeck)
                    {
                        if (playerUnit.UnitDef.AffinityGroup == AffinityGroups.Rock)
                        {
                            numRock++;
                        }
                        else if (playerUnit.UnitDef.AffinityGroup == AffinityGroups.Paper)
                        {
                            numPaper++;
                        }
                        else if (playerUnit.UnitDef.AffinityGroup == AffinityGroups.Scissors)
                        {
                            numScissors++;
                        }
                    }
                    // The three checks run in order and later matches overwrite earlier ones, so
                    // ties go to Scissors, then Paper. Example: 3 Rock, 3 Paper and 1 Scissors
                    // gives Paper; an empty deck (all zero) gives Scissors.
                    AffinityGroups playerDeckAffinity = AffinityGroups.None;
                    if (numRock >= numPaper && numRock >= numScissors)
                    {
                        playerDeckAffinity = AffinityGroups.Rock;
                    }
                    if (numPaper >= numRock && numPaper >= numScissors)
                    {
                        playerDeckAffinity = AffinityGroups.Paper;
                    }
                    if (numScissors >= numRock && numScissors >= numPaper)
                    {
                        playerDeckAffinity = AffinityGroups.Scissors;
                    }

                    if (playerDeckAffinity != AffinityGroups.None)
                    {
                        if (missionAffinity == playerDeckAffinity)
                        {
                            return "neutral";
                        }
                        else if ((missionAffinity == AffinityGroups.Rock && playerDeckAffinity == AffinityGroups.Paper) ||
                            (missionAffinity == AffinityGroups.Paper && playerDeckAffinity == AffinityGroups.Scissors) ||
                            (missionAffinity == AffinityGroups.Scissors && playerDeckAffinity == AffinityGroups.Rock))
                        {
                            return "strong";
                        }
                        else
                        {
                            return "weak";
                        }
                    }
                }
            }

            return "unknown";
        }

        private void OnChipMasteryComplete()
        {
            // Unsubscribes so the end-battle call cannot be made twice for one battle.
            UI.ChipMasteryComplete -= OnChipMasteryComplete;

            // end battle API call
            InvokeEndBattleAPICall();
        }

        private void InvokeEndBattleAPICall()
        {
            // The loading doors stay up while the end-battle request is in flight; the success
            // path moves on to the post-game state.
            OverlayUI.Instance.ShowLoadingDoors(true);

            var results = battleController.BattleModel.BattleResultVO;
            AlliedCommander commander = battleController.BattleInfo.AlliedCommander;
            // An empty string is sent when there is no allied commander.
            string allyId = (commander == null) ? string.Empty : commander.PlayerProfile.Id; 

            BattleAPI.Instance.EndBattle(
                results,
                allyId,
                delegate(BattleAPI.BattleResult success)
                {
                    // Victory achievements are granted only after the server accepts the result.
                    if (results.WonBattle)
                    {
                        GrantVictoryAchievements();
                    }

                    // Checks the first-battle FTUE event and only then the second; because of the
                    // else-if, at most one of them is marked complete per battle.
                    if (FTUEManager.CheckEvent("FTUE_FIRST_BATTLE_COMPLETE", false))
                    {
                        FTUEManager.MarkFTUEEventComplete("FTUE_FIRST_BATTLE_COMPLETE");
                    }
                    else if (FTUEManager.CheckEvent("FTUE_SECOND_BATTLE_COMPLETE", false))
                    {
                        FTUEManager.MarkFTUEEventComplete("FTUE_SECOND_BATTLE_COMPLETE");
                    }

                    this.TargetObject.ShowPostGameState(results, false);
                },
                delegate(string failure)
                {
                    // On failure the error is only logged.
                    Logger.LogError(@"End Battle API call failed for mission " + results.MissionDef.Id);
                }
            );
        }

        private void GrantVictoryAchievements()
        {
            // Grant "win_with_no_facecards" achievement if player didn't use any face card units during a battle
            if (battleController.BattleModel.BattleResultVO.NumFaceCardsPlayed == 0)
            {
                AchievementManager.MarkAchievementComplete(@"win_with_no_facecards");
            }

            // Grant "win_only_medics" achievement if player didn't use any units in his deck that are not classified as medics
            var useNonMedic = false;
            PlayerUnitVO unit;
            // Joker is passed to the enum helper together with FaceValues, so the deck scan below
            // runs over the helper's returned values.
            List<FaceValues> enumList = new List<FaceValues>();
            enumList.Add(FaceValues.Joker);
            List<FaceValues> faceValues = Core.EnumUtils.GetValues<FaceValues>(enumList);
            
            foreach (FaceValues faceValue in faceValues)
            {
                unit = battleController.BattleModel.PlayerCompanyBattleModel.PlayerCompanyVO.Deck.GetUnit(faceValue);
                // Empty slots are ignored; any filled slot whose unit class is not "Medic" ends
                // the scan and rules the achievement out.
                if (unit.IsEmpty == false && unit.PlayerUnitDef.UnitClass != @"Medic")
                {
                    // player uses at least one unit that's a non medic in his deck, just break out.
                    useNonMedic = true;
                    break;
                }
            }

            if (useNonMedic == false)
            {
                AchievementManager.MarkAchievementComplete(@"win_only_medics");
            }

            // Grant "win_pvp" achievement if won the battle in PvP, otherwise update mission completion achievements
            if (battleInfo.IsPvP)
            {
                AchievementManager.MarkAchievementComplete(@"win_pvp");
            }
            else
            {
                AchievementManager.UpdateMissionCompletionAchievements();
            }
        }

        private void OnEndPvPBattleSuccess(JSONObject response, PlayerProfile opponentProfile)
        {
            BattleResultVO results = battleController.BattleModel.BattleResultVO;
            
            // Modify battle data for display using server-calculated numbers
            JSONObject resultsJson = response.GetField("validatedResults");
            
            int endOfBattleXp = JSONUtils.Integer(resultsJson, "totalXP");
            int endOfBattleSoft = JSONUtils.Integer(resultsJson, "totalSoftCurrency");
            int endOfBattlePvP = JSONUtils.Integer(resultsJson, "totalPvPCurrency");

            // Gains are server total minus local value, never negative. Example: server soft
            // currency 500 and local 420 give 80; if the server shows less than the local value,
            // the gain is 0 and no currency is added.
            int deltaXp = Mathf.Max(0, endOfBattleXp - PlayerModel.Instance.XP);
            int deltaSoft = Mathf.Max(0, endOfBattleSoft - PlayerModel.Instance.SoftCurrency);
            int deltaPvP = Mathf.Max(0, endOfBattlePvP - PlayerModel.Instance.PvPCurrency);

            // The displayed rewards are replaced with the server-based gains.
            results.PvPOverride(deltaXp, deltaSoft, deltaPvP);

            // Update currency
            PlayerModel.Instance.XP = endOfBattleXp;
            PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.Soft, deltaSoft);
            PlayerModel.Instance.AddCurrency(PlayerModel.CurrencyTypes.PvP, deltaPvP);

            // Update energy data
            if (resultsJson.HasField("energyData"))
            {
                PlayerModel.Instance.UpdateEnergyFromServer(resultsJson["energyData"]);
            }

            // All achievements regarding winning battles
            if (results.WonBattle)
            {
                GrantVictoryAchievements();

                // Update leaderboard
                var leaderboard = LeaderboardManager.GetLeaderboardDef("leaderboard_pvp_wins");
                if (leaderboard != null)
                {
                    // The win is recorded first, so the total count of "leaderboard_pvp_wins"
                    // actions, this win included, is posted as the score.
                    PlayerModel.Instance.ActionTracker.TrackAction("leaderboard_pvp_wins", ServerTimestampManager.Now);
                    var score = PlayerModel.Instance.ActionTracker.GetTimesCompleted("leaderboard_pvp_wins");
                    LeaderboardManager.SetLeaderboardScore(leaderboard.Id, score);
                }
                else
                {
                    Logger.LogError(LOG_CATEGORY, "Could not find definition for leaderboard with id: leaderboard_pvp_wins");
                }
            }

            // Show the post-game screen
            TargetObject.ShowPostGameState(results, battleInfo.IsPvP);
        }
        /// <summary>
        /// When the PvP end call fails, the results screen still opens, with rewards set to zero.
        /// </summary>
        private void OnEndPvPBattleFailure(string response)
        {
            BattleResultVO results = battleController.BattleModel.BattleResultVO;
            results.PvPOverride(0, 0, 0);
            TargetObject.ShowPostGameState(results, battleInfo.IsPvP);
        }

        /// <summary>
        /// Passes the controller's home button enable or disable signal on to the UI.
        /// </summary>
        void OnEnableHomeButton(bool enabled)
        {
            this.UI.EnableHomeButton(enabled);
        }

        void OnClickHome()
        {
            // Home clicks and ESC presses are ignored unless the quit popup may be shown.
            if (!CanShowQuitPopup)
            {
                return;
            }
            
            var quitDataDict = new Hashtable();
            // The popup calls these actions on continue or quit; continue does nothing.
            quitDataDict.Add("continueCallback", new Action(OnQuitCanceled));
            quitDataDict.Add("quitCallback", new Action(OnQuitConfirmed));
            
            OverlayUI.Instance.PopupStateMachine.PushState(new QuitConfirmationPopupState(OverlayUI.Instance, quitDataDict));
        }

        /// <summary>
        /// True only when the home button is active and enabled, unit info is not open and the
        /// overlay popup state machine is empty, which keeps the quit popup from stacking over
        /// other popups.
        /// </summary>
        public bool CanShowQuitPopup
        {
            get
            {
                bool allPopupsClosed = OverlayUI.Instance.IsPopupStateMachineEmpty == true;
                return ui.HomeButtonActive && ui.HomeButtonEnabled && ui.UnitInfo.CurrentlyActive == false && allPopupsClosed;
            }
        }

        private void OnQuitConfirmed()
        {
            // A quit is recorded as a loss with the quit flag set before either flow runs.
            battleController.BattleModel.BattleResultVO.QuitBattle = true;
            battleController.BattleModel.BattleResultVO.WonBattle = false;

            if (battleInfo.IsPvP)
            {
                // NOTE: For PvP we launch the normal BattleCompleteEvent flow in order to sync battle results w/the server
                OnBattleComplete();
            }
            else
            {
                // For PvE, send the player back to landing.
                stateMachine.ChangeState(new LandingState (TargetObject, null));
                // PvE quits change straight to the landing state without an end-battle call; the
                // lose stinger plays after the state change.
                AudioManager.PlayAudio("ID_LOSE_STINGER", 0.0f);
            }
        }

        private void OnQuitCanceled()
        {
            // Do nothing
        }

        /// <summary>
        /// Restores normal speed after any battle speed-up; OnBattleComplete resets it too.
        /// </summary>
        public void ResetBattleAnimationSpeed()
        {
            UnityEngine.Time.timeScale = 1.0f;
        }

        public void InstantLoss()
        {
            // Does nothing once the landing state is current, since the battle is already over.
            var currentState = stateMachine.CurrentState;
            if (currentState is LandingState)
            {
                return;
            }

            BattleResultVO results = battleController.BattleModel.BattleResultVO;
            results.WonBattle = false;
            OnBattleComplete();
        }

        public void InstantWin()
        {
            // Same landing-state guard as InstantLoss.
            var currentState = stateMachine.CurrentState;
            if (currentState is LandingState)
            {
                return;
            }

            BattleResultVO results = battleController.BattleModel.BattleResultVO;
            results.WonBattle = true;

            int numDrops = 0;
            foreach (EnemyUnitModel enemyModel in battleController.BattleModel.BattlefieldModel.AllEnemyUnits)
            {
                // Each enemy in the battlefield's enemy list counts as defeated and yields its own
                // XP plus the mission's per-enemy XP. Example: XP yield 10 and XpPerEnemy 5 add 15
                // for that enemy; coins follow the same rule.
                results.AddXP(enemyModel.VO.XpYield + battleController.BattleModel.BattlefieldModel.MissionDef.XpPerEnemy);
                results.AddCoinsEarned(enemyModel.VO.CoinYield + battleController.BattleModel.BattlefieldModel.MissionDef.CoinPerEnemy);
                results.AddEnemiesDefeated(1);

                // Enemies without a drop add rewards but no dropped unit.
                if (enemyModel.VO.DropUnitVO == null)
                {
                    continue;
                }

                results.AddDroppedUnit(enemyModel.VO.DropUnitVO);
                numDrops++;
            }

            // All waves are credited at once, then the normal battle-complete flow runs with these
            // results.
            results.AddWavesDefeated(battleController.BattleModel.BattlefieldModel.Waves.Count);
            Logger.Log(LOG_CATEGORY, "Created " + numDrops + " unit drops");

            OnBattleComplete();
        }

        private void OnClickShowDebugPanel()
        {
            var currentState = stateMachine.CurrentState;
            if (currentState is LandingState)
            {
                return;
            }

            // Toggles the active state of a child named "DebugPanel" under the battle UI, if one
            // exists.
            var debugPanelTransform = this.UI.transform.FindChild("DebugPanel");
            if (debugPanelTransform != null)
            {
                debugPanelTransform.gameObject.SetActive(!debugPanelTransform.gameObject.activeSelf);
            }
        }

        public override void OnExit()
        {
            // The ESC listener is removed first so a late key press cannot open the quit popup
            // during teardown.
            ESCKeyHandler.RemoveListener(OnClickHome);

            // Make sure we clean up the battle model.
            if (battleController != null)
            {

                // Handlers are detached before Dispose so the controller cannot call back into
                // this exiting state.
                battleController.InitializedEvent -= OnBattleViewInitialized;
                battleController.BattleCompleteEvent -= OnBattleComplete;
                battleController.EnableHomeButtonEvent -= OnEnableHomeButton;

                battleController.Dispose();

                // kill my controller game object
                UnityEngine.Object.Destroy(battleController.gameObject);
            }

            // Static skill model and activated skill lists are cleared so the next battle does not
            // inherit them.
            Poker.Shared.Managers.SkillManager.ClearSkillModelLists();
            SkillEffect.ClearActivatedSkills();

            // The base exit runs before the UI handlers are removed; UI still reads the ui field
            // at that point.
            base.OnExit();
            UI.HomeClicked -= OnClickHome;
            UI.ChipMasteryComplete -= OnChipMasteryComplete;

            // Puts time scale back to 1 in case the battle left it changed.
            ResetBattleAnimationSpeed();

            // Dispose of the battle bundle
            ObjectManager.FlushPool(string.Empty);
            MemoryUtils.Dump();
        }

        public override string GetUIPath()
        {
            // Resource path of the UI prefab that backs this state.
            return "UI/BattleUI";
        }

        public override bool ShowLoadingDoors
        {
            // Entering and leaving this state uses the loading doors rather than the simple loader
            // below.
            get
            {
                return true;
            }
        }

        public override bool ShowSimpleLoader
        {
            get
            {
                return false;
            }
        }

        public override AudioDef.LoadPreferences AudioLoadPreference
        {
            // Requests the battle audio load preference for this state.
            get
            {
                return AudioDef.LoadPreferences.Battle;
            }
        }

        public override bool ForceInternetConnectionCheck
        {
            // This state does not force an internet connection check on entry.
            get
            {
                return false;
            }
        }

        public override bool HandlesDataRefresh
        {
            // Returns false, so this state declares that it does not handle data refresh itself.
            get
            {
                return false;
            }
        }

        public BattleUI UI
        {
            // Typed access to the base ui field, used by the handlers and by the CanShowQuitPopup
            // checks.
            get
            {
                return this.ui;
            }
        }
    }
}
