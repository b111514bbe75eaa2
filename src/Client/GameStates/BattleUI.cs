/*
 * Drives the battle HUD. Init looks up every child widget by path and hides the optional ones.
 * InitView then binds a BattleModel, fills in health and chips, and subscribes to stat, bet, boost
 * and chip-mastery events, which Dispose later removes. Rewards are shown by spawning icons at a
 * screen point, moving that point into this canvas, and tweening the icons to the top-bar coin or
 * crate icon or to the chip stack; arrival callbacks destroy each icon and tween the matching
 * counter toward the model's total. Each frame Update tests touches against living enemies to set
 * the battlefield target, while boss intros, the help menu and chip mastery each hold a one-shot
 * callback that is cleared before it runs.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;
using Poker.Shared.Managers;
using Poker.Client.Audio;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Analytics;
using Poker.Shared.DataModel;
using Poker.Client.UI;
using TMPro;

namespace Poker.Client.GameStates {
    /// <summary>
    /// Init must run before InitView, and InitView before Dispose or any method that reads
    /// battleModel, because those members dereference the fields these two set.
    /// </summary>
    public class BattleUI : BaseGameStateUI<BattleState> {
        /// <summary>
        /// Category passed to Core.Logger when the boss page finishes with no completion callback
        /// stored.
        /// </summary>
        public const string LOG_CATEGORY = "Battle UI";

        // Define animation clip lengths here for anything we are not keeping track of from external logic
        private const float BOSS_PAGE_VISIBLE_SECONDS = 2.0f;

        // Events
        public event BaseUI.ClickNotifDelegate HomeClicked;
        /// <summary>
        /// Raised once, when the last crate from TweenCratesToHUD lands. OnCrateTweened clears the
        /// subscriber list before invoking it, so each batch of crates needs a fresh subscription.
        /// </summary>
        public event System.Action CratesTweened;
        /// <summary>
        /// A plain delegate field rather than an event. OnChipMasteryComplete invokes it after the
        /// mastery view reports that it has finished.
        /// </summary>
        public System.Action ChipMasteryComplete;

        /// <summary>
        /// Crates still in flight. OnCrateTweened uses the list becoming empty to tell which
        /// arrival is the last one.
        /// </summary>
        private List<RectTransformTweener> cratesToTween = new List<RectTransformTweener>();

        // User Interface Components
        private BattleModel battleModel;

        private Button homeButton;

        private RectTransform coinIcon;
        private RectTransform crateIcon;

        private TweeningIntegerTextMesh coinsEarnedLabel;
        private TweeningIntegerTextMesh unitsCapturedLabel;
        private TweeningIntegerTextMesh pvpPointsEarnedLabel;

        private BuffBar buffBar;
        private StatusFlyout statusFlyout;

        private Slider hpSlider;
        private TextMeshProUGUI hpLabel;
        /// <summary>
        /// HP value currently shown on the bar, which lags the model's CurrentHP while a tween
        /// runs. UpdateHP starts each tween from this value.
        /// </summary>
        private int currentHP;
        /// <summary>
        /// Seconds that a change of the full bar takes; smaller changes take proportionally less
        /// time.
        /// </summary>
        private float hpBarTweenTime = 1.5f;

        private BoostPanel boostPanel;

        private TweeningIntegerTextMesh chipLabel;
        private Animator chipLabelAnimator;
        private RectTransform chipStackRectTransform;
        /// <summary>
        /// Serves both as the chip label's tween time and as the delay before the chip container
        /// goes back to its idle clip.
        /// </summary>
        private float chipLabelTweenTime = 0.5f;

        private BetPanel betPanel;
        private BetChipStack betChipStack;

        private Animator veilAnimator;
        /// <summary>
        /// Records whether Enter was played last, so repeated ShowVeil or HideVeil calls don't
        /// restart the same clip.
        /// </summary>
        private bool veilActive = false;

        private Crosshair crosshair;
        private RectTransform disableBetInfoPanel;

        private BattleUnitInfo unitInfo;
        private SkillTriggeredInfo skillTriggeredInfo;

        private Animator healAnimator;
        private AnimatorEventDispatcher healAnimatorEventDispatcher;

        private SkillPanel skillPanel;

        /// <summary>
        /// False while the help menu is open, so touches can't pick enemy targets behind it.
        /// </summary>
        private bool targetingActive = true;

        private Animator helpButtonAnimator;
        /// <summary>
        /// Holds the callback passed to ShowHelpMenu; it runs once when the overlay closes.
        /// </summary>
        private System.Action helpMenuClosedCallback;

        /// <summary>
        /// Indexed by PlayerModel.BattleAnimationSpeedIndex; the speed button steps through these
        /// values in order and wraps.
        /// </summary>
        private readonly float[] battleAnimationSpeeds = {1.0f, 1.5f};
        private float currentBattleAnimationSpeed = 1.0f;

        private TextMeshProUGUI battleAnimationSpeedText;
        private ChipMasteryView chipMasteryView;

        // Variables for the Boss Battle Intro sequence
        private Transform bossBannerTransform;
        private Animator bossBannerAnimator;
        private Transform bossPageTransform;
        private Animator bossPageAnimator;
        private AnimatorEventDispatcher bossPageAnimatorEventDispatcher;
        /// <summary>
        /// Set once the exit clip starts, so the skip button and the delayed automatic exit can't
        /// restart it; PlayBossPageEnterAnim resets it.
        /// </summary>
        private bool playingBossPageExitAnimation = false;
        /// <summary>
        /// Completion callback for the current boss intro. It is taken and cleared on the exited
        /// event, so it runs at most once per entry.
        /// </summary>
        private System.Action onBossPageAnimCompleteCallback;
        private Button bossPageSkipButton;

        // Cache the transform for efficiency
        private Transform cachedTransform;

        /// <summary>
        /// Set by UpdateChipStyle. Selects the black sprite for newly spawned flying chips and is
        /// passed on to the chip mastery sequence.
        /// </summary>
        private bool useBlackChip = false;

        /// <summary>
        /// Lets the targeting analytics event be recorded only for the first enemy the player
        /// selects while this UI exists.
        /// </summary>
        private bool swrveTrackEnemyTargeted = true;

        public BattleUI() {
        }

        private void Awake() {
            InitCamera();
        }

        /// <summary>
        /// Every lookup uses a fixed child path, so these fields depend on the prefab hierarchy
        /// matching the paths exactly.
        /// </summary>
        public override void Init() {
            base.Init();

            cachedTransform = transform;

            homeButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "TopPanel/LeftButtonsGroup/CloseButton");
            coinIcon = cachedTransform.Find("TopPanel/CoinContainer/Icon") as RectTransform;
            crateIcon = cachedTransform.Find("TopPanel/UnitContainer/Icon") as RectTransform;
            coinsEarnedLabel = GameObjectUtils.FindChildComponent<TweeningIntegerTextMesh>(cachedTransform, "TopPanel/CoinContainer/Text");
            coinsEarnedLabel.Init(0.5f, 0, false);

            unitsCapturedLabel = GameObjectUtils.FindChildComponent<TweeningIntegerTextMesh>(cachedTransform, "TopPanel/UnitContainer/Text");
            unitsCapturedLabel.Init(400f, 0, true);

            pvpPointsEarnedLabel = GameObjectUtils.FindChildComponent<TweeningIntegerTextMesh>(cachedTransform, "TopPanel/PvPPointsContainer/Text");
            pvpPointsEarnedLabel.Init(0.5f, 0, false);

            hpSlider = GameObjectUtils.FindChildComponent<Slider>(cachedTransform, "MiddlePanel/HealthBar/Fill");
            // The slider works in the range 0 to 1, so SetHP feeds it the HP fraction rather than
            // raw HP.
            hpSlider.minValue = 0f;
            hpSlider.maxValue = 1f;
            hpLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "MiddlePanel/HealthBar/HealthAmount");
            healAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "MiddlePanel/HealthBar");
            healAnimator.StopPlayback();
            healAnimatorEventDispatcher = healAnimator.gameObject.GetComponent<AnimatorEventDispatcher>();
            // The health bar's animator events arrive in OnHPUpdateAnimationEvent, which chooses
            // the matching idle clip.
            healAnimatorEventDispatcher.AnimatorEvent += OnHPUpdateAnimationEvent;

            boostPanel = GameObjectUtils.FindChildComponent<BoostPanel>(cachedTransform, "BottomPanel");
            buffBar = GameObjectUtils.FindChildComponent<BuffBar>(cachedTransform, "MiddlePanel/StatusBar");
            statusFlyout = GameObjectUtils.FindChildComponent<StatusFlyout>(cachedTransform, "StatusEffectFlyout");

            chipLabel = GameObjectUtils.FindChildComponent<TweeningIntegerTextMesh>(cachedTransform, "BottomPanel/ChipsContainer/ChipAmount");
            chipLabelAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "BottomPanel/ChipsContainer");

            helpButtonAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "TopPanel/HelpButton");

            // This one requirement decides which bet panel child is used and whether the
            // disabled-betting notice is shown.
            bool enableBetting = PlayerRequirementManager.CheckRequirement("enable_betting", false);

            if (enableBetting) {
                betPanel = GameObjectUtils.FindChildComponent<BetPanel>(cachedTransform, "BetPanel");
            } else {
                betPanel = GameObjectUtils.FindChildComponent<BetPanel>(cachedTransform, "BetPanel_NoBet");
            }

            betChipStack = GameObjectUtils.FindChildComponent<BetChipStack>(cachedTransform, "BetStack");
            chipStackRectTransform = cachedTransform.Find("BottomPanel/ChipsContainer/ChipstackIcon") as RectTransform;

            veilAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Veil");
            veilAnimator.gameObject.SetActive(false);

            // The crosshair is spawned rather than found. It is then moved to the first sibling
            // slot so the rest of this UI draws above it, and it stays hidden until
            // ShowTargetCrosshair.
            crosshair = ObjectManager.Instantiate("UI/Battle/Crosshair/Crosshair").GetComponent<Crosshair>();
            crosshair.transform.SetParent(transform);
            crosshair.transform.SetAsFirstSibling();
            GameObjectUtils.ResetTransform(crosshair.gameObject);
            crosshair.gameObject.SetActive(false);

            unitInfo = GameObjectUtils.FindChildComponent<BattleUnitInfo>(cachedTransform, "BattleUnitInfo");
            unitInfo.Init();

            skillTriggeredInfo = GameObjectUtils.FindChildComponent<SkillTriggeredInfo>(cachedTransform, "SkillTriggeredInfo");
            skillTriggeredInfo.Init();

            disableBetInfoPanel = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "BottomPanel/DisableBetInfoPanel");

            //Show disable bet notice until Bet Stack available when not enabled
            if(disableBetInfoPanel && (enableBetting == false)){
                disableBetInfoPanel.gameObject.SetActive(true);
            }

            // Hide the close button until the player has closed the tutorial
            if (PlayerRequirementManager.CheckRequirement("enable_battle_close_button", false) == false) {
                GameObjectUtils.FindChildComponent<Button>(cachedTransform, "TopPanel/LeftButtonsGroup/CloseButton").gameObject.SetActive(false);
            }

            // Both boss overlays start inactive. The page's animator events drive its timed exit
            // and cleanup in OnBossPageAnimatorEvent.
            bossBannerTransform = cachedTransform.FindChild("BossBanner");
            bossBannerAnimator = GameObjectUtils.FindChildComponent<Animator>(bossBannerTransform, "Content");
            bossBannerTransform.gameObject.SetActive(false);

            bossPageTransform = cachedTransform.FindChild("BossPage");
            bossPageAnimator = GameObjectUtils.FindChildComponent<Animator>(bossPageTransform, "Content");
            bossPageAnimatorEventDispatcher = bossPageAnimator.gameObject.GetComponent<AnimatorEventDispatcher>();
            bossPageAnimatorEventDispatcher.AnimatorEvent += OnBossPageAnimatorEvent;
            bossPageSkipButton = GameObjectUtils.FindChildComponent<Button>(bossPageAnimator.transform, "SkipButton");
            bossPageTransform.gameObject.SetActive(false);

            chipMasteryView = GameObjectUtils.FindChildComponent<ChipMasteryView>(cachedTransform, "ChipMastery");

            skillPanel = this.GetComponentInChildren<SkillPanel>();
            skillPanel.Show(false);

            battleAnimationSpeedText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "TopPanel/LeftButtonsGroup/BattleSpeedButton/Button/SpeedText");
            // Applies the player's saved speed index as soon as the screen is built, which also
            // sets the global Time.timeScale.
            SetBattleAnimationSpeed();
        }

        /// <summary>
        /// Expects to run once after Init. The handlers it subscribes are the ones Dispose removes.
        /// </summary>
        public void InitView(BattleModel battleModel, bool isPvP) {
            this.battleModel = battleModel;

            // Starts the bar full at the rounded-up max HP, whatever the model's current HP is.
            // For example, a max of 99.2 shows 100 of 100 with the slider at 1.
            SetHP((int) Mathf.Ceil(battleModel.PlayerCompanyBattleModel.BattleStats["HP"].MaxValue));

            boostPanel.Init(battleModel);
            buffBar.Init();
            statusFlyout.Init();

            betPanel.Init(battleModel.PokerModel);
            betPanel.Hide(false);

            betChipStack.Init(battleModel.PokerModel);
            betChipStack.Hide(false);

            // Seeds the chip label with the model's count, so later tweens animate only the
            // changes.
            chipLabel.Init(chipLabelTweenTime, battleModel.PokerModel.ChipCount, false);

            battleModel.PlayerCompanyBattleModel.BattleStats.StatChanged += OnHPStatChanged;

            transform.FindChild("TopPanel/PvPPointsContainer").gameObject.SetActive(isPvP);

            betPanel.BetChanged += OnBetChanged;

            BoostManager.Activated += OnBoostActivated;

            // The mastery view reports progress through these events, so the top bar and chip
            // label update while it plays. The view stays hidden until BeginChipMasterySequence.
            chipMasteryView.Initialize(battleModel.ChipMasteryModel);
            chipMasteryView.TopHudCoinLabelUpdate += this.UpdateCoins;
            chipMasteryView.TopHudCrateLabelUpdate += this.UpdateUnitsCaptured;
            chipMasteryView.ChipMasteryChipLabelUpdate += OnTweenChipLabel;
            chipMasteryView.ChipMasteryComplete += OnChipMasteryComplete;
            chipMasteryView.gameObject.SetActive(false);

            // The black chip style is used when the player's initial chip delta is positive.
            UpdateChipStyle(PlayerModel.Instance.InitialChipDelta > 0);
        }

        /// <summary>
        /// Swaps which chip stack icon is visible. chipStackRectTransform always refers to the
        /// regular icon, so flying chips aim at its position in either style. The null check lets
        /// this run before betChipStack has been found.
        /// </summary>
        public void UpdateChipStyle(bool useBlack) {
            useBlackChip = useBlack;
            transform.FindChild("BottomPanel/ChipsContainer/ChipstackIcon").gameObject.SetActive(!useBlack);
            transform.FindChild("BottomPanel/ChipsContainer/ChipstackIcon_Black").gameObject.SetActive(useBlack);

            if (betChipStack != null) {
                betChipStack.UpdateChipStyle(useBlack);
            }
        }

        /// <summary>
        /// Any boost activation refreshes the chip label from the poker model's count.
        /// </summary>
        private void OnBoostActivated(Boost boost) {
            UpdateChipLabel();
        }

        /// <summary>
        /// Releases the child panels and unhooks every handler added in Init and InitView; the
        /// status flyout's object is also destroyed. The last four lines use battleModel and the
        /// dispatchers without null checks, so InitView must have run.
        /// </summary>
        public override void Dispose() {
            base.Dispose();

            if (boostPanel != null) {
                boostPanel.Dispose();
                boostPanel = null;
            }

            if (buffBar != null) {
                buffBar.Dispose();
                buffBar = null;
            }

            if (statusFlyout != null) {
                statusFlyout.Dispose();
                Destroy(statusFlyout.gameObject);
                statusFlyout = null;
            }

            if (unitInfo != null) {
                unitInfo.Dispose();
                unitInfo = null;
            }

            if (betPanel != null) {
                betPanel.BetChanged -= OnBetChanged;
                betPanel.Dispose();
                betPanel = null;
            }

            if (chipMasteryView != null) {
                chipMasteryView.TopHudCoinLabelUpdate -= this.UpdateCoins;
                chipMasteryView.TopHudCrateLabelUpdate -= this.UpdateUnitsCaptured;
                chipMasteryView.ChipMasteryChipLabelUpdate -= OnTweenChipLabel;
                chipMasteryView.ChipMasteryComplete -= OnChipMasteryComplete;
                chipMasteryView.Dispose();
                chipMasteryView = null;
            }

            battleModel.PlayerCompanyBattleModel.BattleStats.StatChanged -= OnHPStatChanged;
            BoostManager.Activated -= OnBoostActivated;
            bossPageAnimatorEventDispatcher.AnimatorEvent -= OnBossPageAnimatorEvent;
            healAnimatorEventDispatcher.AnimatorEvent -= OnHPUpdateAnimationEvent;
        }

        /// <summary>
        /// Polls touch input every frame for enemy targeting.
        /// </summary>
        public void Update() {
            OnCheckForEnemyTargeting();
        }

        /// <summary>
        /// Activates the veil object on first use and always restarts Enter from frame 0. The flag
        /// turns a second call into a no-op until HideVeil runs.
        /// </summary>
        public void ShowVeil() {
            if (veilActive) {
                return;
            }

            if (!veilAnimator.gameObject.activeSelf) {
                veilAnimator.gameObject.SetActive(true);
            }

            veilAnimator.Play("Enter", 0, 0f);
            veilActive = true;
        }

        /// <summary>
        /// Plays Exit but leaves the veil object active, so a later ShowVeil skips SetActive and
        /// only replays Enter.
        /// </summary>
        public void HideVeil() {
            if (!veilActive) {
                return;
            }

            veilAnimator.Play("Exit", 0, 0f);
            veilActive = false;
        }

        /// <summary>
        /// Spawns a pile of coin icons at screenPosition and flies them to the top-bar coin icon.
        /// Flight times are whole seconds (2, 3 or 4), and the sideways offset is a whole number
        /// between 230 and 250.
        /// </summary>
        public void TweenCoinsToHUD(Vector3 screenPosition, int coinsEarned, bool coinsModifiedBySkill) {
            int coinsPerIcon = 20;
            int pileSize = 10;

            if (coinsModifiedBySkill) {
                coinsPerIcon = 5;
                pileSize = 100;
            }

            float sourceXOffset = 230f;
            float sourceXOffsetRange = 250f;
            float minTime = 2f;
            float maxTime = 4f;

            float height = 20f;

            // Integer division runs before CeilToInt. So 45 coins gives 2, which is raised to the
            // minimum of 5, and 300 gives 15, which is capped at 10. With a skill the divisor is 5
            // and the cap is 100, so 300 gives 60 icons. Zero coins still gives 5 icons.
            int count = Mathf.CeilToInt(coinsEarned / coinsPerIcon);
            count = Mathf.Clamp(count, 5, pileSize);

            for (int i = 0; i < count; i++) {
                RectTransformTweener tween = ObjectManager.Instantiate("UI/Misc/CoinIcon").GetComponent<RectTransformTweener>();
                tween.RectTransform.SetParent(transform);
                GameObjectUtils.ResetTransform(tween.gameObject);
                // This must come after SetParent, because the screen point is projected onto the
                // parent's plane.
                SetRectTransformPositionFromScreenSpace(tween.RectTransform, screenPosition);

                //Scale the source object down to the size of the end estination.  This 
                // is okay because we have changed our resolution so that the thumbnails 
                // are much larger thatn what we actually show
                tween.RectTransform.sizeDelta = Vector2.zero;

                // The coin created first, which is not always the first to land since flight times
                // are random, updates the counter. Every coin is destroyed when it lands.
                RectTransformTweener.TweenCompleteDelegate reachedCB = (i == 0) ? OnFirstCoinArrived : OnCoinArrived;

                //Tween the coin to the parent position, sending it to the pile of earnined coins
                tween.TweenTo(coinIcon.position,
                              true,
                              Mathf.RoundToInt(Random.Range(minTime, maxTime)),
                              height,
                              Mathf.RoundToInt(Random.Range(sourceXOffset, sourceXOffsetRange)),
                              true,
                              0f,
                              iTween.EaseType.easeInSine,
                              Mathf.RoundToInt(coinIcon.sizeDelta.x),
                              Mathf.RoundToInt(coinIcon.sizeDelta.y),
                              reachedCB);
                              
            }
        }

        private void OnCoinArrived(RectTransformTweener tweener) {
            Destroy(tweener.gameObject);
        }

        /// <summary>
        /// Tweens the counter straight to the battle result's CoinsEarned total, so the label
        /// reaches its final value while the other coins are still flying.
        /// </summary>
        private void OnFirstCoinArrived(RectTransformTweener tweener) {
            OnCoinArrived(tweener);

            //Update the total coins earned
            coinsEarnedLabel.TweenToValue(battleModel.BattleResultVO.CoinsEarned);
        }

        /// <summary>
        /// Describes one captured crate to fly: its start point on screen, the prefab to spawn, and
        /// an optional asset key for a card-back sprite.
        /// </summary>
        public struct CrateCollectionData {
            public readonly Vector3 ScreenSpacePosition;
            public readonly string PrefabPath;
            public readonly string CardBackAssetKey;

            public CrateCollectionData(Vector3 screenSpacePosition, string prefabPath, string cardBackAssetKey = null) {
                this.ScreenSpacePosition = screenSpacePosition;
                this.PrefabPath = prefabPath;
                this.CardBackAssetKey = cardBackAssetKey;
            }
        }

        /// <summary>
        /// Each crate flies in an arc 200 high to the crate icon and is tracked in cratesToTween.
        /// The capture sound plays once per call. An empty list still plays the sound but never
        /// raises CratesTweened, since no arrival callback runs.
        /// </summary>
        public void TweenCratesToHUD(List<CrateCollectionData> crateCollectionData) {
            float height = 200f;

            foreach (var crateData in crateCollectionData) {
                RectTransformTweener tween = ObjectManager.Instantiate(crateData.PrefabPath).GetComponent<RectTransformTweener>();

                // The card-back override applies only when a key is given, the prefab has an Image
                // and the asset resolves to a Sprite. Otherwise the prefab's own sprite stays.
                if (!string.IsNullOrEmpty(crateData.CardBackAssetKey)) {
                    Image image = tween.GetComponent<Image>();
                    if (image != null) {
                        Sprite sprite = AssetManager.GetObject(crateData.CardBackAssetKey) as Sprite;

                        if (sprite != null) {
                            image.sprite = sprite;
                        }
                    }
                }

                tween.RectTransform.SetParent(transform);
                GameObjectUtils.ResetTransform(tween.gameObject);
                SetRectTransformPositionFromScreenSpace(tween.RectTransform, crateData.ScreenSpacePosition);

                cratesToTween.Add(tween);

                tween.TweenTo(crateIcon.position,
                              false,
                              0,
                              0,
                              height,
                              true,
                              0f,
                              iTween.EaseType.easeInSine,
                              Mathf.RoundToInt(crateIcon.sizeDelta.x),
                              Mathf.RoundToInt(crateIcon.sizeDelta.y),
                              OnCrateTweened);
            }

            AudioManager.PlayAudio("ID_ENEMY_CAPTURED");
        }

        /// <summary>
        /// Ignores tweeners that aren't in the list. Each arrival before the last adds one to the
        /// captured label. When the last crate lands and someone is subscribed, the label instead
        /// tweens to the true DroppedUnitVOs count and CratesTweened fires. With three crates the
        /// label goes up by one, up by one again, then to the model's total.
        /// </summary>
        private void OnCrateTweened(RectTransformTweener crateTweener) {
            int index = cratesToTween.IndexOf(crateTweener);

            if (index == -1) {
                return;
            }

            cratesToTween.RemoveAt(index);
            Destroy(crateTweener.gameObject);

            if (cratesToTween.Count == 0 && CratesTweened != null) {
                UpdateUnitsCaptured();

                var callback = CratesTweened;

                // Cleared before invoking, so a handler can subscribe again for the next batch
                // without being called from here.
                CratesTweened = null;

                callback();
            } else {
                unitsCapturedLabel.TweenToValue(unitsCapturedLabel.CurrentValue + 1);
            }
        }

        /// <summary>
        /// Uses the same flight pattern as the coins: 20 chips per icon, 5 to 10 icons, a fixed
        /// 34-pixel end size, and a sideways offset between 250 and 270 that is not rounded.
        /// </summary>
        public void TweenChipsToChipStack(Vector3 screenPosition, int chipsEarned) {
            int chipWidth = 34;
            int chipHeight = 34;
            int chipsPerIcon = 20;
            int pileSize = 10;

            float sourceXOffset = 250f;
            float sourceXOffsetRange = 270f;
            float minTime = 2f;
            float maxTime = 4f;

            float height = 20f;

            int count = Mathf.CeilToInt(chipsEarned / chipsPerIcon);
            count = Mathf.Clamp(count, 5, pileSize);

            for (var i = 0; i < count; i++) {
                RectTransformTweener tween = ObjectManager.Instantiate("UI/Misc/PokerChipIcon").GetComponent<RectTransformTweener>();
                // The black sprite is loaded for each icon; otherwise the prefab's default chip
                // sprite is kept.
                if (useBlackChip) {
                    tween.GetComponent<Image>().sprite = ResourceManager<Sprite>.LoadAndGet("UI/Battle/ChipSprites/icon_chip_black");
                }

                tween.RectTransform.SetParent(transform);
                GameObjectUtils.ResetTransform(tween.gameObject);
                SetRectTransformPositionFromScreenSpace(tween.RectTransform, screenPosition);

                //Scale the source object down to the size of the end estination.  This
                // is okay because we have changed our resolution so that the thumbnails
                // are much larger thatn what we actually show
                tween.RectTransform.sizeDelta = Vector2.zero;

                // Only the chip created first triggers the label update and win flash. The others
                // are simply destroyed when they land.
                RectTransformTweener.TweenCompleteDelegate reachedCB = (i == 0) ? OnFirstChipArrived : OnChipArrived;

                tween.TweenTo(chipStackRectTransform.position,
                              true,
                              Mathf.RoundToInt(Random.Range(minTime, maxTime)),
                              height,
                              Random.Range(sourceXOffset, sourceXOffsetRange),
                              true,
                              0f,
                              iTween.EaseType.easeInSine,
                              chipWidth,
                              chipHeight,
                              reachedCB);
            }
        }

        private void OnChipArrived(RectTransformTweener tweener) {
            Destroy(tweener.gameObject);
        }

        private void OnFirstChipArrived(RectTransformTweener tweener) {
            OnChipArrived(tweener);

            PlayWinChipsAnimation();
        }

        /// <summary>
        /// Refreshes the bet stack and the chip label from the poker model; OnBetChanged calls it
        /// for every change on the bet panel.
        /// </summary>
        public void UpdateBettingUI() {
            betChipStack.UpdateBet();
            UpdateChipLabel();
        }

        /// <summary>
        /// The last argument runs during the win animation and flashes the chip container while the
        /// label tweens.
        /// </summary>
        public void ShowBetWin(int chipsEarned, int totalChips, System.Action completeCallback) {
            betChipStack.ShowWinAnimation(chipsEarned, totalChips, completeCallback, PlayWinChipsAnimation);
        }

        /// <summary>
        /// A push reuses the win animation with zero chips earned and only refreshes the label,
        /// with no flash.
        /// </summary>
        public void ShowBetPush(int totalChips, System.Action completeCallback) {
            betChipStack.ShowWinAnimation(0, totalChips, completeCallback, UpdateChipLabel);
        }

        /// <summary>
        /// The lose animation takes no mid-point hook, so the label is updated right away.
        /// </summary>
        public void ShowBetLose(System.Action completeCallback) {
            betChipStack.ShowLoseAnimation(completeCallback);
            UpdateChipLabel();
        }

        private void UpdateChipLabel() {
            chipLabel.TweenToValue(battleModel.PokerModel.ChipCount);
        }

        /// <summary>
        /// Tweens the label to the model's count while the win clip plays. After chipLabelTweenTime
        /// (0.5 s), a delayed call puts the container back to idle.
        /// </summary>
        private void PlayWinChipsAnimation() {
            chipLabel.TweenToValue(battleModel.PokerModel.ChipCount);
            chipLabelAnimator.Play("ChipsContainer_WinChips", 0, 0f);
            DelayedCallController.DelayCall(chipLabelTweenTime, OnChipLabelUpdated);
        }

        private void OnChipLabelUpdated() {
            chipLabelAnimator.Play("ChipsContainer_Idle", 0, 0f);
        }

        private void OnBetChanged(int delta) {
            UpdateBettingUI();
        }

        /// <summary>
        /// The mastery view pushes its own chip values here instead of the model's count.
        /// </summary>
        private void OnTweenChipLabel(int value) {
            chipLabel.TweenToValue(value);
        }

        /// <summary>
        /// Projects a screen point through the UI camera onto the plane of the transform's parent,
        /// so the transform must be parented first.
        /// </summary>
        private void SetRectTransformPositionFromScreenSpace(RectTransform rectTransform, Vector3 screenPosition) {
            var globalPosition = Vector3.zero;

            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                                rectTransform.parent as RectTransform,
                                screenPosition,
                                UIContainer.Instance.UICamera,
                                out globalPosition);

            rectTransform.position = globalPosition;
        }

        /// <summary>
        /// An optional callback is added to the label's Complete event before the tween starts. The
        /// target is always the battle result's total, never a delta.
        /// </summary>
        public void UpdateCoins(System.Action completeCallback = null) {
            if (completeCallback != null) {
                coinsEarnedLabel.Complete += completeCallback;
            }
            coinsEarnedLabel.TweenToValue(battleModel.BattleResultVO.CoinsEarned);
        }

        /// <summary>
        /// Same pattern as UpdateCoins, aimed at the PvP points total, whose container is visible
        /// only in PvP battles.
        /// </summary>
        public void UpdatePvPPoints(System.Action completeCallback = null) {
            if (completeCallback != null) {
                pvpPointsEarnedLabel.Complete += completeCallback;
            }
            pvpPointsEarnedLabel.TweenToValue(battleModel.BattleResultVO.PvpEventPointsEarned);
        }

        /// <summary>
        /// Tweens the label to the number of dropped units; OnCrateTweened also calls it when the
        /// last crate lands.
        /// </summary>
        public void UpdateUnitsCaptured(System.Action completeCallback = null) {
            if (completeCallback != null) {
                unitsCapturedLabel.Complete += completeCallback;
            }
            unitsCapturedLabel.TweenToValue(battleModel.BattleResultVO.DroppedUnitVOs.Count);
        }

        /// <summary>
        /// Animates the bar from the displayed HP to the model's current HP. The time scales with
        /// the change: with MaxHP 200, losing 50 takes 1.5 × 0.25 = 0.375 s. iTween calls SetHP on
        /// this object at each step, which keeps currentHP and the label in step with the bar.
        /// </summary>
        public void UpdateHP() {
            // Stopping first keeps two value tweens from calling SetHP at once. The new tween
            // starts from whatever was last displayed.
            iTween.Stop(hpSlider.gameObject);

            float hpDelta = battleModel.PlayerCompanyBattleModel.CurrentHP - currentHP;

            // A zero change plays neither clip but still starts a tween of zero length.
            if (hpDelta > 0) {
                healAnimator.Play("AddHealth", 0, 0f);
            } else if (hpDelta < 0) {
                healAnimator.Play("RemoveHealth", 0, 0f);
            }

            float deltaAbs = Mathf.Abs(hpDelta);
            float deltaPercent = deltaAbs / battleModel.PlayerCompanyBattleModel.MaxHP;
            float tweenTime = hpBarTweenTime * deltaPercent;

            Hashtable ht = new Hashtable();
            ht.Add("time", tweenTime);
            ht.Add("from", currentHP);
            ht.Add("to", battleModel.PlayerCompanyBattleModel.CurrentHP);
            ht.Add("onupdate", "SetHP");
            ht.Add("onupdatetarget", gameObject);
            ht.Add("easeType", iTween.EaseType.linear);
            iTween.ValueTo(hpSlider.gameObject, ht);
        }

        /// <summary>
        /// Max HP is read again and rounded up on every call, so a change to max HP rescales the
        /// bar at once; for example, 45 of 150 gives 0.3. HP above max is clamped for the slider,
        /// but the label shows the raw numbers.
        /// </summary>
        public void SetHP(int hp) {
            currentHP = hp;
            int maxHP = (int)Mathf.Ceil(battleModel.PlayerCompanyBattleModel.BattleStats["HP"].MaxValue);
            hpSlider.value = Mathf.Clamp01((float)currentHP / maxHP);
            hpLabel.text = Localization.Get("percentage", new StringList() { currentHP.ToString(), maxHP.ToString() });
        }

        /// <summary>
        /// Only the HP stat drives the bar; changes to other stats are ignored.
        /// </summary>
        private void OnHPStatChanged(BattleStat stat) {
            if (stat.Name != "HP") {
                return;
            }

            UpdateHP();
        }

        /// <summary>
        /// Runs on the health bar's animator events and settles on an idle clip using the displayed
        /// HP. At or below 15%, such as 30 of 200, the low-health idle plays.
        /// </summary>
        public void OnHPUpdateAnimationEvent(string data) {
            int maxHP = (int)Mathf.Ceil(battleModel.PlayerCompanyBattleModel.BattleStats["HP"].MaxValue);
            float normalizedHP = (float)currentHP / maxHP;

            if (normalizedHP <= .15f)
            {
                healAnimator.Play("LowHealthIdle");
            }
            else
            {
                healAnimator.Play("Idle");
            }
        }

        /// <summary>
        /// Toggles only the Button component, so the button stays visible but stops taking clicks.
        /// HomeButtonActive also turns false, because IsActive checks whether the component is
        /// enabled.
        /// </summary>
        public void EnableHomeButton(bool enabled) {
            homeButton.enabled = enabled;
        }

        public bool HomeButtonEnabled {
            get { return homeButton.enabled; }
        }

        public bool HomeButtonActive {
            get { return homeButton.IsActive(); }
        }

        /// <summary>
        /// Shows the crosshair on first use, then converts the screen point into the space of the
        /// crosshair's parent before aiming it.
        /// </summary>
        public void ShowTargetCrosshair(Vector3 screenPosition) {
            if (!crosshair.gameObject.activeSelf) {
                crosshair.gameObject.SetActive(true);
            }

            var target = Vector3.zero;

            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                                crosshair.transform.parent as RectTransform,
                                screenPosition,
                                UIContainer.Instance.UICamera,
                                out target);

           crosshair.SetTargetPosition(target);
        }

        /// <summary>
        /// Hide is called only while the crosshair is visible and aiming, so repeated calls do
        /// nothing.
        /// </summary>
        public void HideTargetCrosshair() {
            if (!crosshair.gameObject.activeSelf || !crosshair.Aiming) {
                return;
            }

            crosshair.Hide();
        }

        public void OnClickHome() {
            if (HomeClicked != null) {
                HomeClicked();
            }
        }

        public void OnClickEnemyTargetingArea() {
        }

        /// <summary>
        /// A touch counts only when the help menu is closed, a battlefield view exists and its
        /// targeting mode is on. For each living enemy, a touch on any card in hand ends the whole
        /// check, so cards take priority over enemies behind them. Otherwise, a touch that began
        /// this frame and whose ray hits the enemy's box collider selects that enemy. If several
        /// colliders are hit, the last one in the list becomes the target.
        /// </summary>
        public void OnCheckForEnemyTargeting() {
            if(!TouchTracker.HasTouchOccurredThisFrame()){
                return;
            }

            //Check enemy selection only if clicking enemy Collider since a button will cover the unit
            if (this.targetingActive && BattleController.Instance != null && BattleController.Instance.BattlefieldView != null &&
                BattleController.Instance.BattlefieldView.TargetingActive) { // We have an enemy targeting zone up, allow selection of any enemy!
                Vector2 touchLocation = TouchTracker.GetTouchLocation();

                // The ray is built from the battlefield camera, not the UI camera, because the
                // enemy colliders are tested against it.
                Ray hitTestRay = BattleController.Instance.BattlefieldView.BattlefieldCamera.ScreenPointToRay(touchLocation);

                // Browse through our enemies, see if you can find the click that has been clicked.);
                List<EnemyUnitView> enemyUnitViews = BattleController.Instance.BattlefieldView.EnemyUnitViews;

                for (int i = 0; i < enemyUnitViews.Count; i++) {
                    //If the enemy is dead then we don't want the player to be able to select them
                    if (!enemyUnitViews[i].EnemyUnitModel.IsDead) {

                        //Double check that our location is not down at the Hand Active Cards that we draw up from bottom..
                        List<CardView> cardsInHand = BattleController.Instance.PokerView.HandCardViews;

                        for (int j = 0; j < cardsInHand.Count; j++) {
                            if (cardsInHand[j].HitTest(touchLocation, false, true)) {
                                return;
                            }
                        }

                        if (TouchTracker.HasTouchPhaseOccurred(TouchPhase.Began) && TouchTracker.TouchHitObject(enemyUnitViews[i].BoxCollider, hitTestRay)) {
                            // The analytics event is sent with the player's level and only once,
                            // after which the flag blocks it.
                            if (swrveTrackEnemyTargeted) {
                                swrveTrackEnemyTargeted = false;
                                GameEventTracker.RecordGameEventImmediate("gameplay.targeting.set", "player level", PlayerModel.Instance.Level.ToString());
                            }
                            //Tell our battlefield about it.
                            BattleController.Instance.BattlefieldView.SetSelectedTarget(enemyUnitViews[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null-guarded, so it does nothing if the help button wasn't found.
        /// </summary>
        public void PlayHelpAttentionAnimation() {
            if (helpButtonAnimator != null) {
                helpButtonAnimator.Play("NoticeMe", 0, 0f);
            }
        }

        public void OnShowHelpMenu() {
            ShowHelpMenu(null);
        }

        /// <summary>
        /// Blocks enemy targeting and card dragging until the overlay calls OnHelpMenuClosed. A
        /// callback from an earlier call that hasn't run yet is replaced.
        /// </summary>
        public void ShowHelpMenu(System.Action closedCallback) {
            helpMenuClosedCallback = closedCallback;
            targetingActive = false;
            CardDragDrop.Enabled = false;
            OverlayUI.Instance.ShowHelpMenu(FTUEHelpMenuDef.Locations.Battle, OnHelpMenuClosed);
        }

        /// <summary>
        /// Restores input and runs the stored callback once. The field is cleared first, so a
        /// callback that reopens the menu keeps its own new callback.
        /// </summary>
        public void OnHelpMenuClosed() {
            targetingActive = true;
            CardDragDrop.Enabled = true;

            if (helpMenuClosedCallback != null) {
                var callback = helpMenuClosedCallback;
                helpMenuClosedCallback = null;
                callback();
            }
        }

        public void ShowSkillTriggerDialog(CardView cardView) {
            skillTriggeredInfo.Show(cardView);
        }

        public void HideSkillTriggerDialog() {
            skillTriggeredInfo.Hide();
        }

        /// <summary>
        /// The banner shows the given text with its announce clip. PlayBossPageEnterAnim hides it
        /// again.
        /// </summary>
        public void PlayBossBannerAnim(string insertText) {
            bossBannerTransform.gameObject.SetActive(true);
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(bossBannerAnimator.transform, "Text").text = insertText;
            bossBannerAnimator.Play("BossAnnounce", 0, 0f);
        }

        /// <summary>
        /// Hides the banner and fills the page with the enemy's localized name and its battlefield
        /// sprite at native size. It then adds the skip listener and plays Enter. The callback runs
        /// when the animator reports exited.
        /// </summary>
        public void PlayBossPageEnterAnim(EnemyUnitView enemyUnitView, System.Action onBossPageAnimComplete) {
            bossBannerTransform.gameObject.SetActive(false);
            bossPageTransform.gameObject.SetActive(true);
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(bossPageAnimator.transform, "Name").text = Localization.Get(enemyUnitView.EnemyUnitModel.VO.EnemyUnitDef.DisplayNameId);

            Transform unitTransform = bossPageAnimator.transform.FindChild("UnitContainer/Unit");
            unitTransform.gameObject.GetComponent<Image>().sprite = GameObjectUtils.FindChildComponent<SpriteRenderer>(enemyUnitView.transform, "Sprite").sprite;
            unitTransform.gameObject.GetComponent<Image>().SetNativeSize();
            bossPageSkipButton.onClick.AddListener(OnBossPageSkipButtonClicked);

            playingBossPageExitAnimation = false;
            onBossPageAnimCompleteCallback = onBossPageAnimComplete;
            bossPageAnimator.Play("Enter", 0, 0f);
        }

        /// <summary>
        /// The first call plays Exit; later calls do nothing until the next entry resets the flag.
        /// </summary>
        public void PlayBossPageExitAnim() {
            if (!playingBossPageExitAnimation) {
                playingBossPageExitAnimation = true;
                bossPageAnimator.Play("Exit", 0, 0f);
            }
        }

        /// <summary>
        /// "entered" schedules the automatic exit after BOSS_PAGE_VISIBLE_SECONDS. "exited" removes
        /// the skip listener, runs the stored callback once, clears the boss sprite and hides the
        /// page. A skip during the wait also leads here, and the delayed exit call that fires later
        /// finds the flag already set.
        /// </summary>
        private void OnBossPageAnimatorEvent(string data) {
            if (data == "entered") {
                // Kick off a delayed exit call immediately after the unit enters
                DelayedCallController.DelayCall(BOSS_PAGE_VISIBLE_SECONDS, PlayBossPageExitAnim);
            } else if (data == "exited") {
                // Clean up the skip button listeners and hide the page once the sequence has finished (either normally or by skipping)
                bossPageSkipButton.onClick.RemoveAllListeners();
                if (onBossPageAnimCompleteCallback != null) {
                    System.Action cachedAction = onBossPageAnimCompleteCallback;
                    onBossPageAnimCompleteCallback = null;
                    cachedAction();
                } else {
                    Core.Logger.LogError(LOG_CATEGORY, "BossPageAnim complete callback is null!");
                }

                Transform unitTransform = bossPageAnimator.transform.FindChild("UnitContainer/Unit");
                // Clearing the sprite drops the boss image, so the next entry starts blank until
                // its sprite is assigned.
                unitTransform.gameObject.GetComponent<Image>().sprite = null;

                bossPageTransform.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A skip simply starts the exit early; cleanup still waits for the exited event.
        /// </summary>
        private void OnBossPageSkipButtonClicked() {
            PlayBossPageExitAnim();
        }

        /// <summary>
        /// Opens the status effect flyout that InitView initialised.
        /// </summary>
        public void OnShowStatusFlyout() {
            statusFlyout.Show();
        }

        //Button to change the current battle speed.  Currently we have only
        //two speeds 1x and 1.5x -- additional speeds can added  as needed.
        //Player's last selected speed is load on battle start.
        public void OnClickBattleAnimationSpeedButton() {
            // With two speeds, index 0 becomes 1 and index 1 wraps back to 0. The choice is stored
            // on PlayerModel, and Init applies it at the start of the next battle.
            int newCurrentSpeedIndex = (PlayerModel.Instance.BattleAnimationSpeedIndex + 1) % (battleAnimationSpeeds.Length);
            PlayerModel.Instance.BattleAnimationSpeedIndex = newCurrentSpeedIndex;
            SetBattleAnimationSpeed();
        }

        //Triger to update the Time.scale for the current battle to the chosen speed
        public void SetBattleAnimationSpeed() {
            currentBattleAnimationSpeed = battleAnimationSpeeds[PlayerModel.Instance.BattleAnimationSpeedIndex];
            // Time.timeScale is global, so scaled-time animation and movement across the game
            // speed up, not only this screen.
            Time.timeScale = currentBattleAnimationSpeed;
            battleAnimationSpeedText.text = (PlayerModel.Instance.BattleAnimationSpeedIndex + 1).ToString() + "x";
        }

        /// <summary>
        /// Dims the screen, then gives the mastery view the chip stack, coin and crate icons it
        /// flies rewards toward, plus the chip style.
        /// </summary>
        public void BeginChipMasterySequence() {
            ShowVeil();
            chipMasteryView.gameObject.SetActive(true);
            chipMasteryView.BeginSequence(chipStackRectTransform, coinIcon, crateIcon, useBlackChip);
        }

        /// <summary>
        /// Disables tap-to-continue and drops the chip label and completion handlers, so a repeated
        /// completion event is ignored. The coin and crate handlers stay until Dispose, and then
        /// ChipMasteryComplete is notified.
        /// </summary>
        public void OnChipMasteryComplete() {
            chipMasteryView.EnableTapToContinueButton(false);
            chipMasteryView.ChipMasteryChipLabelUpdate -= OnTweenChipLabel;
            chipMasteryView.ChipMasteryComplete -= OnChipMasteryComplete;

            if (ChipMasteryComplete != null) {
                ChipMasteryComplete();
            }
        }

        /// <summary>
        /// These accessors expose the panels found in Init to battle logic; they return null before
        /// Init, and the panels cleared in Dispose return null after it.
        /// </summary>
        public BetPanel BetPanel {
            get { return betPanel; }
        }

        public BoostPanel BoostPanel {
            get { return boostPanel; }
        }

        public BetChipStack BetChipStack {
            get { return betChipStack; }
        }

        public BattleUnitInfo UnitInfo {
            get { return unitInfo; }
        }

        public SkillPanel SkillPanel {
            get { return skillPanel; }
        }

        public SkillTriggeredInfo SkillTriggeredInfo {
            get { return skillTriggeredInfo; }
        }

    }
}
