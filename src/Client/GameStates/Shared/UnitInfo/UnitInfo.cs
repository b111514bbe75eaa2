/*
 * Drives a screen that shows one owned unit. Init finds the child widgets, animators and buttons
 * once and hides the canvas. Show then fills the screen for one unit, starts loading its sprite
 * and plays an enter animation, and Hide plays the matching exit. The animators report the end of
 * those clips as the strings "entered" and "exited", which turn on the back action, bring in the
 * remaining widgets after a reveal, raise ShownEvent or HiddenEvent, and turn the canvas off and
 * free the sprite. The currentlyActive flag lets each Show and Hide run only once per cycle, while
 * backEnabled and canSkipNewUnitReveal decide what the back action does. Callers must run Init
 * before Show, and Dispose to release the listeners, the widgets and the sprite.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Poker.Client.GameStates.Overlay;

using Core;

using Poker.Shared.DataModel;

using Poker.Client;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Client.FTUE;
using Poker.Client.Audio;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
    /// <summary>
    /// Expects a Canvas on the same object. Every child lookup uses a fixed path under this
    /// transform, so renaming or moving children in the hierarchy breaks Init.
    /// </summary>
    public class UnitInfo : MonoBehaviour
    {
        // Constants
        public const string LOG_CATEGORY = "Unit Info";

        // Data
        private PlayerUnitVO playerUnitVO;
        
        // UI Widgets
        private TextMeshProUGUI unitNameLabel;
        /// <summary>
        /// Holds the rarity name during a new-unit reveal. Show turns it on, and it is turned off
        /// when its exit clip reports "exited".
        /// </summary>
        private TextMeshProUGUI sweetenerTextLabel;
        private TextMeshProUGUI upgradeButtonLabel;
        private TextMeshProUGUI evolveButtonLabel;
        private TextMeshProUGUI readyToEvolveButtonLabel;
        private TextMeshProUGUI evolveLockedButtonLabel;

        // Animators
        private Animator hangarAnimator;
        /// <summary>
        /// Only Enter and Exit are ever played on this animator; its dispatcher reports the end of
        /// the exit clip.
        /// </summary>
        private Animator sweetenerTextAnimator;
        private Animator titleBarAnimator;
        private Animator buttonAnimator;
        private Animator unitAnimator;
        /// <summary>
        /// These relay animation event strings to the two handlers below, and are kept so that
        /// Dispose can unsubscribe.
        /// </summary>
        private AnimatorEventDispatcher hangarAnimatorEventDispatcher;
        private AnimatorEventDispatcher sweetenerTextAnimatorEventDispatcher;
        
        // Player Unit
        private Image unitImage;
        /// <summary>
        /// Stays active only while a requested sprite has not arrived yet.
        /// </summary>
        private GameObject loadSpinner;

        // Buttons
        private Button upgradeButton;
        /// <summary>
        /// Only one of these three promote buttons is active at a time, as chosen in Show from
        /// CanBePromoted and IsReadyToPromote.
        /// </summary>
        private Button evolveButton;
        private Button readyToEvolveButton;
        private Button evolveLockedButton;

        // Widgets
        private UnitInfoStatsWidget statsWidget;
        private UnitInfoStatsWidgetPromo statsWidgetPromo;
        /// <summary>
        /// Holds one header background per affinity. UpdateAffinity activates only the entry
        /// matching the unit's group, so a group with no key leaves every background off.
        /// </summary>
        private Dictionary<AffinityGroups, GameObject> affinityGOMap = new Dictionary<AffinityGroups, GameObject>();
        
        // State
        private Canvas canvas;
        
        /// <summary>
        /// True from Show until Hide. Show does nothing while it is true, and Hide does nothing
        /// while it is false.
        /// </summary>
        private bool currentlyActive;
        /// <summary>
        /// Set only by the "entered" event or by the delay after a skipped reveal. OnClickBack does
        /// nothing while it is false.
        /// </summary>
        private bool backEnabled;
        /// <summary>
        /// True only while a new-unit reveal is entering. The first back press then jumps to the
        /// end of the reveal instead of closing the screen.
        /// </summary>
        private bool canSkipNewUnitReveal;

        /// <summary>
        /// When false, the back action raises CompleteEvent but leaves the hiding to the caller.
        /// </summary>
        private bool autoHide = true;
        private bool showFirstTimeFTUE = true;

        /// <summary>
        /// Seconds after a skipped reveal before back works again, so a quick second press inside
        /// this window is ignored.
        /// </summary>
        [Range(0.0f, 5.0f)]
        public float postSkipNewUnitRevealClickBackDelay=0.5f;

        /// <summary>
        /// Handle to the requested unit sprite. CleanupUnitSprite frees it and sets it to null on
        /// each Show, on "exited" and in Dispose.
        /// </summary>
        private SpriteManager.SpriteProxy spriteProxy;

        /// <summary>
        /// Decides whether ShowAllWidgets brings in the button widget.
        /// </summary>
        private bool allowUpgradeEvo;
        private bool canPromote;
        /// <summary>
        /// Stores the last requested state, so ShowButtonWidget plays Enter or Exit only when the
        /// state changes.
        /// </summary>
        private bool buttonWidgetVisible;

        /// <summary>
        /// Kept so that the back action exits with the clip that matches the entry, and so the
        /// "entered" handler knows a reveal is running.
        /// </summary>
        private TransitionTypes currentTransitionType;

        // Anims
        public enum TransitionTypes
        {
            /// <summary>
            /// Each value picks an enter clip through GetEnterAnimationType and an exit clip
            /// through GetExitAnimationType.
            /// </summary>
            Zoom,
            Fade,
            NewUnitReveal, UnitObtained, Manual
        }

        // Animators
        private enum HangarAnimations
        {
            /// <summary>
            /// The names are passed through ToString to Animator.Play, so each one must match a
            /// state name in the hangar controller.
            /// </summary>
            IdleOff,
            ZoomEnter,
            ZoomExit,
            Idle,
            FadeEnter,
            FadeExit,
            NewUnitReveal
        }

        private enum SweetenerTextAnimations
        {
            Enter,
            Idle,
            Exit,
            IdleOff
        }

        private enum TitleBarAnimations
        {
            /// <summary>
            /// Passed by name to the Navigation animator, so they must match its state names.
            /// </summary>
            TitleBarEnter,
            TitleBarExit
        }

        private enum UnitAnimations
        {
            /// <summary>
            /// IdleFloat is used for promotion material and Idle for every other unit.
            /// </summary>
            Idle,
            IdleFloat
        }

        // Store unit image size delta
        private Vector2 imageSizeDelta;

        // Cache transform reference to cut down on GetComponent calls
        private Transform cachedTransform;

        // Store tab so we can remember last viewed tab if exiting and reentering without choosing a new unit
        private UnitInfoStatsWidget.Tabs initialStatTab;

        // Nav events
        public event System.Action CompleteEvent;
        /// <summary>
        /// ShownEvent fires on the hangar's "entered" event and HiddenEvent on its "exited" event.
        /// </summary>
        public event System.Action ShownEvent;
        public event System.Action HiddenEvent;
        public event System.Action<PlayerUnitVO> PromoteEvent;
        public event System.Action<PlayerUnitVO> UpgradeEvent;
        public event System.Action<PlayerUnitVO> ShowUnitInfoEvent;

        /// <summary>
        /// Silences only the hangar sounds in PlayHangarAnimation; the animations still play.
        /// </summary>
        private bool playAudio = true;

        /// <summary>
        /// Gates OnNavToPromotion, so the promotion stats widget can raise PromoteEvent only when
        /// Show passed true.
        /// </summary>
        private bool allowPromoViewNav = false;
        #region Init

        /// <summary>
        /// Must run exactly once before Show. A second call would throw on the duplicate keys given
        /// to Dictionary.Add and would subscribe the animator handlers again.
        /// </summary>
        public void Init()
        {
            cachedTransform = transform;

            canvas = GetComponent<Canvas>();
            canvas.worldCamera = UIContainer.Instance.UICamera;
            // The camera comes from the UIContainer singleton, so this mask applies everywhere
            // that camera is used.
            canvas.worldCamera.cullingMask = 1 << LayerMask.NameToLayer("UI");
            canvas.worldCamera.gameObject.SetActive(true);

            //Assign maps for Game Object initialization

            affinityGOMap.Add(AffinityGroups.None,    cachedTransform.FindChild("Navigation/TopBackground/None").gameObject);
            affinityGOMap.Add(AffinityGroups.Rock,    cachedTransform.FindChild("Navigation/TopBackground/Red").gameObject);
            affinityGOMap.Add(AffinityGroups.Paper,   cachedTransform.FindChild("Navigation/TopBackground/Blue").gameObject);
            affinityGOMap.Add(AffinityGroups.Scissors,cachedTransform.FindChild("Navigation/TopBackground/Green").gameObject);

            unitNameLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/TitleBar/Title/TitleText");

            sweetenerTextLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/LargeSweetenerTextWidget/Content/Text");

            upgradeButtonLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/Content/Button1/Text");
            evolveButtonLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/Content/Button2/Text");
            readyToEvolveButtonLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/Content/Button2_Green/Text");
            evolveLockedButtonLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ButtonsWidget/Content/Button2Locked/Text");

            hangarAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/HangarWidget/Content");
            // The dispatcher must sit on the same object as the hangar animator, because its
            // events mark when the enter and exit clips finish.
            hangarAnimatorEventDispatcher = hangarAnimator.gameObject.GetComponent<AnimatorEventDispatcher>();
            hangarAnimatorEventDispatcher.AnimatorEvent += OnHangerAnimationEvent;

            sweetenerTextAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/LargeSweetenerTextWidget/Content");
            sweetenerTextAnimatorEventDispatcher = sweetenerTextAnimator.gameObject.GetComponent<AnimatorEventDispatcher>();
            sweetenerTextAnimatorEventDispatcher.AnimatorEvent += OnSweetenerTextAnimationEvent;

            titleBarAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Navigation");
            buttonAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/ButtonsWidget/Content");

            unitImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Content/HangarWidget/Content/UnitContainer/Unit");
            
            if (unitImage != null)
            {
                // Store image size so we can reapply for different sized images
                imageSizeDelta = unitImage.rectTransform.sizeDelta;
            }

            unitAnimator = unitImage.GetComponent<Animator>();
            // Hidden here; Show turns it on only when the sprite is not yet loaded.
            loadSpinner = cachedTransform.FindChild("Content/HangarWidget/Content/Spinner").gameObject;
            loadSpinner.SetActive(false);

            upgradeButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Content/Button1");
            evolveButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Content/Button2");
            readyToEvolveButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Content/Button2_Green");
            evolveLockedButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonsWidget/Content/Button2Locked");

            //Load localization strings

            evolveButtonLabel.text = Localization.Get("promote");
            readyToEvolveButtonLabel.text = Localization.Get("promote");
            evolveLockedButtonLabel.text = Localization.Get("promote");

            statsWidget = GameObjectUtils.FindChildComponent<UnitInfoStatsWidget>(cachedTransform, "Content/StatsWidget");
            statsWidget.Init();

            statsWidgetPromo = GameObjectUtils.FindChildComponent<UnitInfoStatsWidgetPromo>(cachedTransform, "Content/StatsWidgetPromo");
            statsWidgetPromo.Init();

            // The screen stays invisible until Show turns the canvas on.
            canvas.enabled = false;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Does nothing while the screen is active. Otherwise it stores the options, picks the
        /// promote button, loads the sprite, fills the name, affinity and buttons, turns the canvas
        /// on, routes the ESC key to OnClickBack and starts the enter clip.
        /// </summary>
        public void Show(PlayerUnitVO playerUnitVO, TransitionTypes transitionType, bool allowUpgradeEvo, bool autoHide, bool showFirstTimeFTUE, UnitInfoStatsWidget.Tabs statTab, bool playAudio, bool allowPromoViewNav = false)
        {
            if (currentlyActive)
            {
                return;
            }

            this.initialStatTab = statTab;
            this.playAudio = playAudio;

            this.allowPromoViewNav = allowPromoViewNav;

            // For example, CanBePromoted true with IsReadyToPromote false leaves only the plain
            // promote button active, while CanBePromoted false shows only the locked button.
            canPromote = playerUnitVO.PlayerUnitDef.CanBePromoted;
            if (canPromote)
            {
                if (playerUnitVO.IsReadyToPromote)
                {
                    evolveButton.gameObject.SetActive(false);
                    evolveLockedButton.gameObject.SetActive(false);
                    readyToEvolveButton.gameObject.SetActive(true);
                }
                else
                {
                    evolveButton.gameObject.SetActive(true);
                    evolveLockedButton.gameObject.SetActive(false);
                    readyToEvolveButton.gameObject.SetActive(false);
                }
            }
            else
            {
                evolveButton.gameObject.SetActive(false);
                evolveLockedButton.gameObject.SetActive(true);
                readyToEvolveButton.gameObject.SetActive(false);
            }

            currentTransitionType = transitionType;
            this.allowUpgradeEvo = allowUpgradeEvo;
            this.autoHide = autoHide;
            this.showFirstTimeFTUE = showFirstTimeFTUE;
            this.playerUnitVO = playerUnitVO;

            // Frees the previous unit's sprite before requesting the new one, so only one proxy is
            // held at a time.
            CleanupUnitSprite();

            unitImage.enabled = false;
            // If unitImage is gone when the sprite arrives, the sprite is freed instead of shown.
            // The callback uses the playerUnitVO passed to this call.
            spriteProxy = SpriteManager.GetSprite(UnitManager.GetUnitFullAssetId(playerUnitVO.UnitDef.AssetKey), (spriteProxySprite) =>
            {
                if (unitImage != null)
                {
                    unitImage.sprite = spriteProxySprite.Sprite;
                    ((RectTransform)unitImage.transform).sizeDelta = imageSizeDelta;

                    if (IsPromoMaterial)
                    {
                        unitImage.SetNativeSize();
                    }

                    unitImage.enabled = true;

                    loadSpinner.SetActive(false);

                    PlayUnitIdleAnimation(playerUnitVO);
                }
                else
                    SpriteManager.FreeSprite(spriteProxySprite);
            });

            // When the sprite is already loaded the spinner never appears; otherwise the callback
            // hides it once the sprite arrives.
            if (!spriteProxy.Loaded)
            {
                loadSpinner.SetActive(true);
            }

            unitNameLabel.text = Localization.Get(playerUnitVO.PlayerUnitDef.DisplayNameId);
            UpdateAffinity();
            UpdateButtons();

            canvas.enabled = true;

            // Forces the layout to rebuild for the new text and buttons before any widget starts
            // to animate.
            Canvas.ForceUpdateCanvases();

            // Zoom and Fade show every widget at once. A reveal shows only the rarity text, and
            // the other widgets wait for "entered".
            if (currentTransitionType != TransitionTypes.NewUnitReveal)
            {
                ShowAllWidgets();
            }
            else
            {
                sweetenerTextLabel.enabled = true;
                ShowSweetenerText(Localization.Get(playerUnitVO.PlayerUnitDef.RarityNameId));

                canSkipNewUnitReveal = true;
            }

            currentlyActive = true;
            // Back stays off until the enter clip reports "entered", so the screen cannot close
            // part way through its entry.
            backEnabled = false;

            // Removed again in Hide, OnClickBack and Dispose.
            ESCKeyHandler.AddListener(OnClickBack);

            PlayHangarAnimation(GetEnterAnimationType(transitionType));
        }

        /// <summary>
        /// Turns the image off and releases the sprite proxy. Runs on Show, on "exited" and in
        /// Dispose.
        /// </summary>
        private void CleanupUnitSprite()
        {
            unitImage.enabled = false;

            if (unitImage != null)
            {
                unitImage.sprite = null;
            }

            if (spriteProxy != null)
            {
                SpriteManager.FreeSprite(spriteProxy);
                spriteProxy = null;
            }
        }

        /// <summary>
        /// Runs right away for Zoom and Fade, and on "entered" for a reveal. Promotion material
        /// never gets the button widget.
        /// </summary>
        private void ShowAllWidgets()
        {
            PlayTitleBarAnimation(TitleBarAnimations.TitleBarEnter);

            if (!IsPromoMaterial)
            {
                ShowButtonWidget(allowUpgradeEvo);
            }

            ShowStatsWidget(playerUnitVO);
        }

        /// <summary>
        /// The promotion widget receives OnNavToPromotion as its callback, and the regular widget
        /// opens on initialStatTab.
        /// </summary>
        private void ShowStatsWidget(PlayerUnitVO playerUnitVO)
        {
            if (IsPromoMaterial)
            {
                statsWidgetPromo.Show(playerUnitVO, OnNavToPromotion);
            }
            else
            {
                statsWidget.Show(playerUnitVO, initialStatTab);
            }
        }

        /// <summary>
        /// Clears currentlyActive at once. The canvas stays on and the sprite stays loaded until
        /// the hangar exit clip reports "exited".
        /// </summary>
        public void Hide(TransitionTypes transitionType)
        {
            if (!currentlyActive)
                return;

            backEnabled = false;
            currentlyActive = false;

            // A reveal has no exit clip of its own, so it leaves with FadeExit.
            PlayHangarAnimation(GetExitAnimationType(transitionType));

            PlayTitleBarAnimation(TitleBarAnimations.TitleBarExit);

            if (!IsPromoMaterial)
            {
                ShowButtonWidget(false);
            }

            HideStatsWidget(playerUnitVO);

            ESCKeyHandler.RemoveListener(OnClickBack);
        }

        /// <summary>
        /// Chooses between the two stats widgets the same way ShowStatsWidget does, using
        /// IsPromoMaterial for the current unit.
        /// </summary>
        public void HideStatsWidget(PlayerUnitVO playerUnitVO)
        {
            if (IsPromoMaterial)
            {
                statsWidgetPromo.Hide();
            }
            else
            {
                statsWidget.Hide();
            }
        }

        /// <summary>
        /// Each reference is set to null after it is released, so a second call skips those steps
        /// and only the sprite cleanup runs again.
        /// </summary>
        public void Dispose()
        {
            ESCKeyHandler.RemoveListener(OnClickBack);

            if (hangarAnimatorEventDispatcher != null)
            {
                hangarAnimatorEventDispatcher.AnimatorEvent -= OnHangerAnimationEvent;
                hangarAnimatorEventDispatcher = null;
            }

            if (sweetenerTextAnimatorEventDispatcher != null)
            {
                sweetenerTextAnimatorEventDispatcher.AnimatorEvent -= OnSweetenerTextAnimationEvent;
                sweetenerTextAnimatorEventDispatcher = null;
            }

            if (statsWidget != null)
            {
                statsWidget.Dispose();
                statsWidget = null;
            }

            if (statsWidgetPromo != null)
            {
                statsWidgetPromo.Dispose();
                statsWidgetPromo = null;
            }

            CleanupUnitSprite();
        }

        #endregion

        #region Private Methods

        private void UpdateAffinity()
        {
            foreach (AffinityGroups group in affinityGOMap.Keys)
            {
                affinityGOMap[group].SetActive(playerUnitVO.PlayerUnitDef.AffinityGroup == group);
            }
        }

        /// <summary>
        /// The upgrade button is greyed out and not clickable once the unit is at its maximum
        /// level.
        /// </summary>
        private void UpdateButtons()
        {
            bool upgradeEnabled = !playerUnitVO.IsMaxLevel;

            SetButtonState(upgradeButton, upgradeButtonLabel, upgradeEnabled, Localization.Get("upgrade"));
        }

        /// <summary>
        /// Puts a TextMesh Pro colour tag in front of the text, with one colour for enabled and
        /// another for disabled, and sets whether the button is clickable. For example, enabled
        /// false with "Upgrade" gives the second tag followed by "Upgrade", on a button that cannot
        /// be clicked.
        /// </summary>
        private void SetButtonState(Button button, TextMeshProUGUI label, bool enabled, string text)
        {
            if (enabled)
            {
                label.text = "<#764212>" + text;
            }
            else
            {
                label.text = "<#323232>" + text;
            }

            button.interactable = enabled;
        }

        /// <summary>
        /// Calling it twice with the same value does nothing the second time. Showing refreshes the
        /// button labels before the Enter clip plays.
        /// </summary>
        private void ShowButtonWidget(bool show)
        {
            if (buttonWidgetVisible != show)
            {
                buttonWidgetVisible = show;

                if (show)
                {
                    UpdateButtons();
                }

                buttonAnimator.Play(show ? Animator.StringToHash("Enter") : Animator.StringToHash("Exit"));
            }
        }
#endregion

        #region Sweetener Text

        private void ShowSweetenerText(string text)
        {
            sweetenerTextLabel.text = text;

            PlaySweetenerTextAnimation(SweetenerTextAnimations.Enter);
        }

        private void HideSweetenerText()
        {
            PlaySweetenerTextAnimation(SweetenerTextAnimations.Exit);
        }

        #endregion

        #region Events

        /// <summary>
        /// Has three outcomes. During a reveal it skips to the end. While back is off it does
        /// nothing. Otherwise it hides the screen if autoHide is set, stops listening to ESC and
        /// raises CompleteEvent.
        /// </summary>
        public void OnClickBack()
        {
            if (canSkipNewUnitReveal)
            {
                // Jumps the reveal clip to its end at normalized time 1, then calls the handler
                // directly so the "entered" steps run right away.
                hangarAnimator.Play(HangarAnimations.NewUnitReveal.ToString(), 0, 1.0f);
                OnHangerAnimationEvent("entered");
                canSkipNewUnitReveal = false;        
                
                // The handler has just set back to true, so it is turned off again here until the
                // delay ends.
                backEnabled = false;
                DelayedCallController.DelayCall(postSkipNewUnitRevealClickBackDelay, EnableClickBack);
                
                return;
            }
            
            if (backEnabled == false)
            {
                return;
            }
            
            if (autoHide)
            {
                Hide(currentTransitionType);
            }
            
            ESCKeyHandler.RemoveListener(OnClickBack);

            if (CompleteEvent != null)
            {
                CompleteEvent();
            }
        }
        
        /// <summary>
        /// canPromote is set in Show. A unit that cannot be promoted gets a one-button notice, and
        /// PromoteEvent is not raised.
        /// </summary>
        public void OnClickedPromote()
        {
            if (!canPromote)
            {
                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("promotion_unit_cannot_be_promoted"), Localization.Get("ok"));
                return;
            }

            if (PromoteEvent != null)
            {
                PromoteEvent(playerUnitVO);
            }
        }

        public void OnClickedUpgrade()
        {
            if (UpgradeEvent != null)
            {
                UpgradeEvent(playerUnitVO);
            }
        }

        /// <summary>
        /// Given to the promotion stats widget as its navigation callback. It raises PromoteEvent
        /// only when allowPromoViewNav is true.
        /// </summary>
        private void OnNavToPromotion(PlayerUnitVO playerUnitVO)
        {
            if (PromoteEvent != null && allowPromoViewNav)
            {
                PromoteEvent(playerUnitVO);
            }
        }
        

        /// <summary>
        /// Receives the animation event strings from the hangar. Only "entered" and "exited" do
        /// anything; all other strings are ignored.
        /// </summary>
        private void OnHangerAnimationEvent(string data)
        {
            switch (data)
            {
                case "entered":
                    if (ShownEvent != null)
                    {
                        ShownEvent();
                    }

                    if (showFirstTimeFTUE)
                    {
                        TryShowAcquiredClassRevealFTUE();
                    }

                    // A reveal brings in the deferred widgets now and plays the exit of the rarity
                    // text.
                    if (currentTransitionType == TransitionTypes.NewUnitReveal)
                    {
                        ShowAllWidgets();
                        HideSweetenerText();
                    }

                    backEnabled = true;
                    canSkipNewUnitReveal = false;

                    break;

                case "exited":
                    if (HiddenEvent != null)
                    {
                        HiddenEvent();
                    }

                    // The canvas is turned off and the sprite freed only here, after the exit clip
                    // has finished.
                    canvas.enabled = false;
                    CleanupUnitSprite();
                    break;
            }
        }

        /// <summary>
        /// Turning the label off after its exit clip keeps the rarity text hidden until the next
        /// reveal turns it on again.
        /// </summary>
        private void OnSweetenerTextAnimationEvent(string data)
        {
            switch (data)
            {
                case "exited":
                    sweetenerTextLabel.enabled = false;
                    break;
            }
        }

        private void EnableClickBack()
        {
            backEnabled = true;
        }

        /// <summary>
        /// Reads the tip size (300 by default), the side (Top by default) and the hand-tap flag
        /// from the event. It converts the target's world position to a screen point with the UI
        /// camera.
        /// </summary>
        private void ShowFTUETip(string eventId, Transform targetTransform)
        {
            FTUEEvent ftueEvent = FTUEManager.FindEvent(eventId);

            int tipSize = ftueEvent.GetActionDataInt("tip_size", 300);
            FTUETip.Sides tipSide = EnumUtils.StringToEnum(ftueEvent.GetActionDataString("tip_side", string.Empty), FTUETip.Sides.Top);

            FTUETip.Show(UIContainer.Instance.UICamera.WorldToScreenPoint(targetTransform.position), tipSize, tipSide, ftueEvent.BodyStringId, ftueEvent.GetActionDataBool("show_hand_tap", false));
        }

        /// <summary>
        /// Returns false when the unit's class has no event. Otherwise it marks the event complete
        /// at once and schedules the popup, so the event counts as seen even if the screen closes
        /// during the delay.
        /// </summary>
        private bool TryShowAcquiredClassRevealFTUE()
        {
            FTUEEvent ftueEvent = FTUEManager.FindAcquiredClassEvent(playerUnitVO.PlayerUnitDef.UnitClass);
            if (ftueEvent == null)
            {
                // There is no FTUE event for this class reveal
                return false;
            }

            FTUEManager.MarkFTUEEventComplete(ftueEvent.Key);

            // let the icon sink in for a second then show the acquired class reveal FTUE
            const float delay = 0.5f;
            DelayedCallController.DelayCall(delay, () =>
            {
                OverlayUI.Instance.ShowFTUEPopup(ftueEvent);
            });

            return true;
        }
        #endregion

        #region Animators

        /// <summary>
        /// Only ZoomEnter, FadeEnter and NewUnitReveal make a sound, and only while playAudio is
        /// true. Every clip starts from time 0.
        /// </summary>
        private void PlayHangarAnimation (HangarAnimations animation)
        {
            if (playAudio)
            {
                switch (animation)
                {
                    case HangarAnimations.ZoomEnter:
                    case HangarAnimations.FadeEnter:
                        AudioManager.PlayAudio("ID_CARD_REVEAL_KNOWN");
                        break;
                    case HangarAnimations.NewUnitReveal:
                        // A reveal plays the unit's own RevealAudioQueue instead of the shared
                        // known-card sound.
                        AudioManager.PlayAudio(playerUnitVO.RevealAudioQueue);
                        break;
                }
            }

            hangarAnimator.Play(animation.ToString(), 0, 0);
        }

        private void PlaySweetenerTextAnimation (SweetenerTextAnimations animation)
        {
            sweetenerTextAnimator.Play(animation.ToString(), 0, 0);
        }

        private void PlayTitleBarAnimation(TitleBarAnimations animation)
        {
            titleBarAnimator.Play(animation.ToString(), 0, 0);
        }

        private void PlayUnitIdleAnimation(PlayerUnitVO playerUnitVO)
        {
            if (IsPromoMaterial)
            {
                unitAnimator.Play(UnitAnimations.IdleFloat.ToString(), 0, 0);
            }
            else
            {
                unitAnimator.Play(UnitAnimations.Idle.ToString(), 0, 0);
            }
        }

        #endregion

        #region Type Getters

        /// <summary>
        /// Any value not listed falls back to FadeEnter.
        /// </summary>
        private HangarAnimations GetEnterAnimationType(TransitionTypes transitionType)
        {
            switch (transitionType)
            {
                case TransitionTypes.Fade:
                    return HangarAnimations.FadeEnter;
                case TransitionTypes.NewUnitReveal:
                    return HangarAnimations.NewUnitReveal;
                case TransitionTypes.Zoom:
                    return HangarAnimations.ZoomEnter;
                default:
                    return HangarAnimations.FadeEnter;
            }
        }

        /// <summary>
        /// Any value not listed falls back to FadeExit.
        /// </summary>
        private HangarAnimations GetExitAnimationType(TransitionTypes transitionType)
        {
            switch (transitionType)
            {
                case TransitionTypes.Fade:
                case TransitionTypes.NewUnitReveal:
                    return HangarAnimations.FadeExit;
                case TransitionTypes.Zoom:
                    return HangarAnimations.ZoomExit;
                default:
                    return HangarAnimations.FadeExit;
            }
        }

        #endregion

        #region Properties

        public TransitionTypes CurrentTransitionType
        {
            get
            {
                return currentTransitionType;
            }
        }

        /// <summary>
        /// Returns the regular stats widget's current tab; the promotion widget is not consulted.
        /// </summary>
        public UnitInfoStatsWidget.Tabs GetLastTab()
        {
            return statsWidget.ActiveTab;
        }

        public bool CurrentlyActive
        {
            get
            {
                return currentlyActive;
            }
        }

        /// <summary>
        /// Compares UnitClass to "promotion" without regard to case. With no unit set, such as
        /// before the first Show, it logs an error and returns false.
        /// </summary>
        public bool IsPromoMaterial
        {
            get
            {
                if (playerUnitVO != null)
                {
                    return playerUnitVO.UnitDef.UnitClass.ToLower() == "promotion";
                }
                Core.Logger.LogError(LOG_CATEGORY, "PlayerUnitVO is null!");
                return false;
            }
        }

        public bool AllowPromoViewNav
        {
            get
            {
                return allowPromoViewNav;
            }
        }

        #endregion
    }
}
