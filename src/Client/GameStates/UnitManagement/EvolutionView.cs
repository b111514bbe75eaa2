/*
 * Drives the promotion screen for one unit: UpdateView pairs the unit with its promotion target,
 * reserves matching inventory units as materials and settles one status that decides what the
 * promote button does. The screen then moves through States via ChangeState, while animator events
 * received in OnAnimatorEvent chain the intro, the promotion sequence and the presentation of the
 * new unit. Init must run once before UpdateView, and UpdateView before Show, because later steps
 * use the widgets found in Init and the data set in UpdateView. PromoteEvent, CanceledEvent and
 * CompleteEvent report the outcome, and the public BeginEvoSequence starts the animated sequence.
 */
using Core;
using static Core.SpriteManager;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement {

    /// <summary>
    /// Implements IPointerClickHandler so a tap on the view can dismiss the presentation once the
    /// sequence is complete.
    /// </summary>
    public class EvolutionView: BaseUnitManagementView, IPointerClickHandler {
        /// <summary>
        /// OnAnimatorEvent matches on these strings, so they must equal the event data set on the
        /// animation clips.
        /// </summary>
        public const string ENTERED_SEQUENCE_EVENT_DATA = "enter_sequence_complete";
        public const string ENTERED_PRESENT_EVENT_DATA = "enter_present_complete";

        /// <summary>
        /// ChangeState only allows Off to PendingEvoConfirm and PendingEvoConfirm to SequenceBegun,
        /// while SequenceComplete is entered from any phase.
        /// </summary>
        public enum States {
            Off,
            PendingEvoConfirm,
            SequenceBegun,
            SequenceComplete
        }

        /// <summary>
        /// PlayAnimation hashes these member names as Animator state names, so each must match a
        /// state on layer 0 of viewAnimator exactly; renaming one breaks its animation.
        /// </summary>
        public enum AnimationStates {
            IdleOff,
            IdleEvoConfirm,

            EnterEvoSequence,
            IdleEvoSequence,

            EnterPresentNewUnit,
            IdlePresentNewUnit,
        }

        /// <summary>
        /// Only CanEvolve promotes straight away; WillExceedCost asks for confirmation and the rest
        /// block with a notice.
        /// </summary>
        private enum EvoStatuses {
            CanEvolve,

            MissingMaterials,
            NotEnoughCoins,
            NotMaxLevel,
            WillExceedCost
        }
        /// <summary>
        /// Starts at Off, its default value.
        /// </summary>
        private States currentState;

        private PlayerUnitVO baseUnitVO;
        private PlayerUnitVO evolvedUnitVO;
        /// <summary>
        /// Holds the required material unit ids, where repeats mean several copies, and the coin
        /// cost of the promotion.
        /// </summary>
        private FieldPromotionDef fieldPromotionDef;

        private Image baseUnitImage;
        private Image evoUnitImage;
        private SpriteProxy baseUnitSpriteProxy;
        private SpriteProxy evoUnitSpriteProxy;
        private GameObject baseUnitLoadSpinner;
        private GameObject evoUnitLoadSpinner;

        /// <summary>
        /// Five fixed slots filled in Init, each showing one distinct material type.
        /// </summary>
        private List<EvoMaterialCardContainer> materialContainers = new List<EvoMaterialCardContainer>();


        TextMeshProUGUI promoteCostLabel;

        private EvoBaseUnitAnimationController baseUnitAnimationController;
        private Animator sweetenerTextAnimator;
        private Animator continueTextAnimator;

        EvoStatsWidget evoStatsWidget;

        /// <summary>
        /// Reset to CanEvolve at the start of each UpdateView and then narrowed by its checks.
        /// </summary>
        private EvoStatuses currentEvoStatus = EvoStatuses.CanEvolve;
        /// <summary>
        /// Set by UpdateView's cost checks and read by OnClickPromote to pick which warnings to
        /// show.
        /// </summary>
        private bool willExceedDeckCost = false;
        private bool willExceedFortressCost = false;

        private QuickViewCardHighlightEffect quickViewCardHighlightEffect;

        public event Action PromoteEvent;
        public event Action CanceledEvent;

        public event Action CompleteEvent;
        public event Action<PlayerUnitVO> OnShowUnitInfoEvent;

        /// <summary>
        /// Every widget is found by its path under content, so renaming or moving a child in the
        /// prefab hierarchy makes these lookups fail. The fixed labels are localized once here.
        /// </summary>
        public override void Init(PlayerCompanyEditVO playerCompanyEditVO) {
            base.Init(playerCompanyEditVO);
            baseUnitImage = content.FindChildComponent<Image>("BaseUnitWidget/Content/UnitContainer/Unit");
            evoUnitImage = content.FindChildComponent<Image>("EvoUnitWidget/Content/UnitContainer/Unit");
            baseUnitLoadSpinner = content.FindChild("BaseUnitWidget/Content/Spinner").gameObject;
            evoUnitLoadSpinner = content.FindChild("EvoUnitWidget/Content/Spinner").gameObject;

            evoStatsWidget = content.FindChildComponent<EvoStatsWidget>("StatsWidget");
            promoteCostLabel = content.FindChildComponent<TextMeshProUGUI>("EvoButtonsWidget/ButtonBacking/GreenButton/Value");

            content.FindChildComponent<TextMeshProUGUI>("EvoButtonsWidget/ButtonBacking/GreenButton/Text").text = Localization.Get("promote");
            content.FindChildComponent<TextMeshProUGUI>("EvoButtonsWidget/ButtonBacking/YellowButton/Text").text = Localization.Get("cancel");

            baseUnitAnimationController = content.FindChildComponent<EvoBaseUnitAnimationController>("BaseUnitWidget/Content");
            baseUnitAnimationController.Init();

            sweetenerTextAnimator = content.FindChildComponent<Animator>("SweetenerTextWidget/LargeSweetenerText/LargeSweetenerTextContent");
            continueTextAnimator = content.FindChildComponent<Animator>("SweetenerTextWidget/ContinueText/ContinueTextContent");
            content.FindChildComponent<TextMeshProUGUI>("SweetenerTextWidget/LargeSweetenerText/LargeSweetenerTextContent/Text").text = Localization.Get("promoted");
            content.FindChildComponent<TextMeshProUGUI>("SweetenerTextWidget/ContinueText/ContinueTextContent/Text").text = Localization.Get("tap_to_continue");

            quickViewCardHighlightEffect = content.gameObject.GetComponent<QuickViewCardHighlightEffect>();

            helpButtonAnimator = transform.FindChildComponent<Animator>("Navigation/HelpButton");

            // Slots are named EvoHolderContainer1 to EvoHolderContainer5, so a list index is the
            // slot number minus one.
            for (int i = 1; i <= 5; i++) {
                materialContainers.Add(content.FindChildComponent<EvoMaterialCardContainer>("EvoInventoryWidget/Content/EvoHolderBacking/EvoHolderContainer" + i.ToString()));
            }
        }

        /// <summary>
        /// Promotion data on playerCompanyEditVO is cleared first so materials reserved for an
        /// earlier unit don't carry over. The evolved unit is a new PlayerUnitVO built from the
        /// target def id and feeds the sprite, name, stats and cost difference.
        /// </summary>
        public void UpdateView(PlayerUnitVO playerUnitVO) {
            base.UpdateView();
            playerCompanyEditVO.ClearPromotionData();

            playerCompanyEditVO.SelectedPromotionUnit = playerUnitVO;
            this.baseUnitVO = playerUnitVO;
            this.evolvedUnitVO = new PlayerUnitVO(string.Empty, baseUnitVO.PlayerUnitDef.PromotionTargetUnitID);
            this.fieldPromotionDef = FieldPromotionManager.GetFieldPromotionDef(baseUnitVO.PlayerUnitDef.PromotionTargetUnitID);

            // Setup unit sprites
            CleanupUnitSprites();

            // The previous sprites were freed just above, so these proxies replace them and are
            // freed later by CleanupUnitSprites.
            baseUnitSpriteProxy = InitUnitSprite(baseUnitImage, baseUnitVO, baseUnitLoadSpinner);
            evoUnitSpriteProxy = InitUnitSprite(evoUnitImage, evolvedUnitVO, evoUnitLoadSpinner);
            
            // Initialize the stats labels
            content.FindChildComponent<TextMeshProUGUI>("Content/BaseUnitStatsWidget/Name").text = Localization.Get(baseUnitVO.PlayerUnitDef.DisplayNameId);
            content.FindChildComponent<TextMeshProUGUI>("Content/EvoUnitStatsWidget/Name").text = Localization.Get(evolvedUnitVO.PlayerUnitDef.DisplayNameId);

            evoStatsWidget.Init(baseUnitVO, evolvedUnitVO);

            currentEvoStatus = EvoStatuses.CanEvolve;

            // Item may be placed into the fortress
            if (playerCompanyEditVO.IsUnitInFortress(baseUnitVO)) {
                // Promotion changes the unit's cost by the difference of the two defs. Example:
                // base cost 3 and evolved cost 5 give +2; a fortress at 18 reaches 20, which is
                // not above a limit of 20, while one at 19 reaches 21 and sets WillExceedCost. The
                // fortress total is compared against DeckCostLimit too.
                int cost = evolvedUnitVO.PlayerUnitDef.Cost - baseUnitVO.PlayerUnitDef.Cost;
                if ((playerCompanyEditVO.PlayerFortressVO.UserFortressStats.Cost + cost) > PlayerModel.Instance.DeckCostLimit) {
                    currentEvoStatus = EvoStatuses.WillExceedCost;
                    willExceedFortressCost = true;
                }
            }

            // Item may be in a deck
            foreach (PlayerCompanyVO company in PlayerModel.Instance.Companies) {
                // GetUnitIndex gives -1 when the unit isn't in that company. The loop stops at the
                // first deck that would go over, since one is enough to set the flag.
                if (company.GetUnitIndex(baseUnitVO) != -1) {
                    int cost = evolvedUnitVO.PlayerUnitDef.Cost - baseUnitVO.PlayerUnitDef.Cost;
                    if ((company.Deck.Cost + cost) > PlayerModel.Instance.DeckCostLimit) {
                        currentEvoStatus = EvoStatuses.WillExceedCost;
                        willExceedDeckCost = true;
                        break;
                    }
                }
            }

            // Runs after the cost checks, so a unit below max level reports NotMaxLevel even if a
            // cost limit would also be exceeded.
            if (!baseUnitVO.IsMaxLevel) {
                currentEvoStatus = EvoStatuses.NotMaxLevel;
            }

            // Counts repeats of each id while keeping first-seen order. Example: MaterialList A,
            // A, B gives materialMap A→2, B→1 and materialList A, B, so slot 0 asks for two A and
            // slot 1 for one B.
            StringIntegerMap materialMap = new StringIntegerMap();
            StringList materialList = new StringList();
            foreach (string materialUnitDefId in fieldPromotionDef.MaterialList) {
                if (materialMap.ContainsKey(materialUnitDefId) == false) {
                    materialMap.Add(materialUnitDefId, 1);
                    materialList.Add(materialUnitDefId);
                } else {
                    materialMap[materialUnitDefId]++;
                }
            }

            // Slots beyond the number of distinct ids are initialized with a null def and zero
            // counts, which leaves them empty.
            for (int index = 0; index < materialContainers.Count; index++) {
                if (index < materialList.Count) {
                    string materialUnitDefId = materialList[index];
                    PlayerUnitDef materialUnitDef = UnitManager.GetPlayerUnitDef(materialUnitDefId);
                    PlayerUnitVO.List materialList2 = playerCompanyEditVO.Inventory.GetUnits(materialUnitDefId);
                    int playerMaterialCount = materialList2.Count;
                    int requiredMaterialCount = materialMap[materialUnitDefId];

                    // Reserves up to the required number of owned units in inventory order; with 1
                    // owned and 2 required, 1 is reserved and the status below becomes
                    // MissingMaterials.
                    for (int countIndex = 0; countIndex < playerMaterialCount && countIndex < requiredMaterialCount; countIndex++) {
                        playerCompanyEditVO.PromotionMaterials.Add(materialList2[countIndex]);
                    }

                    // Only replaces CanEvolve, so NotMaxLevel and WillExceedCost set earlier take
                    // precedence over missing materials.
                    if (playerMaterialCount < requiredMaterialCount && currentEvoStatus == EvoStatuses.CanEvolve) {
                        currentEvoStatus = EvoStatuses.MissingMaterials;
                    }

                    bool showAvailableUnitCount = true;
                    materialContainers[index].Init(materialUnitDef, requiredMaterialCount, playerMaterialCount, showAvailableUnitCount, OnShowQuickViewPopup);
                } else {
                    materialContainers[index].Init(null, 0, 0, false, OnShowQuickViewPopup);
                }
            }

            // The coin check runs last and overrides CanEvolve and WillExceedCost, but leaves
            // NotMaxLevel and MissingMaterials in place. A cost equal to the player's coins
            // passes.
            if (currentEvoStatus == EvoStatuses.CanEvolve || currentEvoStatus == EvoStatuses.WillExceedCost) {
                if (fieldPromotionDef.Cost > PlayerModel.Instance.SoftCurrency) {
                    currentEvoStatus = EvoStatuses.NotEnoughCoins;
                }
            }

            // The cost is shown even when the player can't afford it.
            promoteCostLabel.text = fieldPromotionDef.Cost.ToString();
        }

        /// <summary>
        /// Requests the unit's full sprite asset; the callback shows the image and hides the
        /// spinner once the sprite is available. The returned proxy must be kept and later passed
        /// to SpriteManager.FreeSprite.
        /// </summary>
        private SpriteProxy InitUnitSprite(Image unitImage, PlayerUnitVO playerUnitVO, GameObject loadSpinner) {
            SpriteProxy result = SpriteManager.GetSprite(UnitManager.GetUnitFullAssetId(playerUnitVO.UnitDef.AssetKey), (sp) => {
                unitImage.sprite = sp.Sprite;
                unitImage.enabled = true;
                loadSpinner.SetActive(false);
            });

            // The spinner shows only while the proxy reports the sprite as not loaded, until the
            // callback turns it off.
            if (!result.Loaded) {
                loadSpinner.SetActive(true);
            }

            return result;
        }

        /// <summary>
        /// Hides both images and drops their sprites, then frees any held proxies. The fields are
        /// nulled afterwards so a later call, as from Dispose after UpdateView, frees nothing
        /// twice.
        /// </summary>
        private void CleanupUnitSprites() {
            baseUnitImage.enabled = false;
            evoUnitImage.enabled = false;

            if (baseUnitImage != null) {
                baseUnitImage.sprite = null;
            }
            if (evoUnitImage != null) {
                evoUnitImage.sprite = null;
            }

            if (baseUnitSpriteProxy != null) {
                SpriteManager.FreeSprite(baseUnitSpriteProxy);
                baseUnitSpriteProxy = null;
            }
            if (evoUnitSpriteProxy != null) {
                SpriteManager.FreeSprite(evoUnitSpriteProxy);
                evoUnitSpriteProxy = null;
            }
        }

        private int FindNextValidPromotionMaterial(PlayerUnitDef materialUnitDef) {
            PlayerUnitVO.List materialList = playerCompanyEditVO.Inventory.GetUnits(materialUnitDef.Id);
            bool foundEntry = false;
            int count = materialList.Count;
            foreach (PlayerUnitVO materialUnitVO in materialList) {
                if (playerCompanyEditVO.PromotionMaterials.Contains(materialUnitVO)) {
                    count -= 1;
                } else if (!foundEntry) {
                    playerCompanyEditVO.PromotionMaterials.Add(materialUnitVO);
                    foundEntry = true;
                }
            }
            return count;
        }

        /// <summary>
        /// Removes the ESC listener added in Show, stops any card pulse and releases the sprites
        /// and the stats widget before the base class tears down.
        /// </summary>
        public override void Dispose() {
            ESCKeyHandler.RemoveListener(OnClickCancel);
            quickViewCardHighlightEffect.StopPulseEffect();
            
            CleanupUnitSprites();

            if (evoStatsWidget != null) {
                evoStatsWidget.Dispose();
                evoStatsWidget = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Each guarded case returns early without changing currentState when the move isn't
        /// allowed, so a repeated Show or a second BeginEvoSequence does nothing.
        /// </summary>
        private void ChangeState(States state) {
            switch (state) {
                case States.PendingEvoConfirm:
                    if (currentState != States.Off) {
                        return;
                    }

                    baseUnitAnimationController.ShowPlatform();

                    PlayAnimation(AnimationStates.IdleEvoConfirm);

                    // The tutorial starts only while that FTUE event is reported as pending;
                    // BeginPromotionFTUE marks it complete.
                    if (FTUEManager.CheckEvent("FTUE_FIRST_VISIT_PROMOTION", false)) {
                        BeginPromotionFTUE();
                    }
                    break;
                case States.SequenceBegun:
                    if (currentState != States.PendingEvoConfirm) {
                        return;
                    }
                    // Hides the overlay UI and stops overlay raycasts during the sequence;
                    // SequenceComplete turns raycasts back on, and OnPointerClick restores
                    // navigation and HUD.
                    OverlayUI.Instance.HideAll();
                    OverlayUI.EnableAllGraphicRaycasters(false);
                    PlayAnimation(AnimationStates.EnterEvoSequence);
                    AudioManager.PlayAudio("ID_PROMOTION_SEQUENCE");
                    break;
                // No guard here; OnEvoComplete enters this when the base unit animation finishes.
                case States.SequenceComplete:
                    OverlayUI.EnableAllGraphicRaycasters(true);
                    PlayAnimation(AnimationStates.EnterPresentNewUnit);
                    AudioManager.PlayAudio("ID_PROMOTION_COMPLETE");
                    break;
            }

            // Reached only when the transition was accepted.
            currentState = state;
        }

        /// <summary>
        /// Blocks overlay input, waits half a second before opening the tutorial popup, and marks
        /// the event complete at once rather than when the popup closes. Input comes back in either
        /// callback.
        /// </summary>
        private void BeginPromotionFTUE() {
            OverlayUI.EnableGraphicRaycasters(false);

            DelayedCallController.DelayCall(0.5f, () => {
                OverlayUI.Instance.ShowFTUEPopup(FTUEManager.FindEvent("FTUE_FIRST_VISIT_PROMOTION"), OnFTUEComplete, OnFTUECompleteShowHelp, OnFTUEComplete);
            });

            FTUEManager.MarkFTUEEventComplete("FTUE_FIRST_VISIT_PROMOTION");
        }

        /// <summary>
        /// Serves two of the popup's callbacks; re-enables input and plays the help button's
        /// attention animation.
        /// </summary>
        private void OnFTUEComplete(BasePopupState popupState) {
            OverlayUI.EnableGraphicRaycasters(true);
            PlayHelpAttentionAnimation();
        }

        /// <summary>
        /// Opens the help menu and re-enables the input disabled by BeginPromotionFTUE.
        /// </summary>
        private void OnFTUECompleteShowHelp(BasePopupState popupState) {
            ShowHelpMenu();
            OverlayUI.EnableGraphicRaycasters(true);
        }

        /// <summary>
        /// The end of each enter clip switches to its idle clip, and the end of the sequence
        /// entrance also starts the material and base unit animations.
        /// </summary>
        protected override void OnAnimatorEvent(string data) {
            base.OnAnimatorEvent(data);

            switch (data) {
                case ENTERED_EVENT_DATA:
                    PlayAnimation(AnimationStates.IdleEvoConfirm);
                    break;

                case ENTERED_SEQUENCE_EVENT_DATA:
                    PlayAnimation(AnimationStates.IdleEvoSequence);
                    BeginEvoSequencePhaseTwo();
                    break;

                // The sweetener and continue texts start only once the new unit's entrance has
                // finished.
                case ENTERED_PRESENT_EVENT_DATA:
                    sweetenerTextAnimator.Play(Animator.StringToHash("Enter"), 0, 0.0f);
                    continueTextAnimator.Play(Animator.StringToHash("Enter"), 0, 0.0f);
                    PlayAnimation(AnimationStates.IdlePresentNewUnit);
                    break;
            }
        }

        /// <summary>
        /// Restarts the state from its first frame on layer 0, even if it is already playing.
        /// </summary>
        public void PlayAnimation(AnimationStates animationState) {
            viewAnimator.Play(Animator.StringToHash(animationState.ToString()), 0, 0.0f);
        }

        /// <summary>
        /// Enters PendingEvoConfirm, then reopens a quick view that was open when the screen was
        /// last left, using the top saved restore state.
        /// </summary>
        public override void Show() {
            base.Show();
            ChangeState(States.PendingEvoConfirm);

            // Passes false so the reopened popup doesn't push a second restore state for the same
            // view.
            if (QuickViewPopup.RestoreStates.Count > 0) {
                QuickViewPopup.RestoreState restoreState = QuickViewPopup.RestoreStates.Peek();
                OnShowQuickViewPopup(restoreState.playerUnitVO, restoreState.listIndex, false);
            }
            
            // Paired with the removals in OnClickPromote, OnConfirmPromotion, OnClickCancel and
            // Dispose.
            ESCKeyHandler.AddListener(OnClickCancel);
        }

        protected override void OnShow() {
            base.OnShow();
        }

        /// <summary>
        /// Blocking statuses show a one-button notice and stop; WillExceedCost asks for
        /// confirmation first, and CanEvolve raises PromoteEvent directly.
        /// </summary>
        public void OnClickPromote() {
            switch (currentEvoStatus) {
                case EvoStatuses.NotMaxLevel:
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("promotion_unit_not_max_level"), Localization.Get("ok"));
                    break;

                case EvoStatuses.MissingMaterials:
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("promotion_missing_materials"), Localization.Get("ok"));
                    break;

                case EvoStatuses.NotEnoughCoins:
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("promotion_not_enough_softcurrency"), Localization.Get("ok"));
                    break;

                case EvoStatuses.WillExceedCost:
                    // When both a deck and the fortress would go over, the deck warning's promote
                    // button opens the fortress warning, and only that one's promote button
                    // confirms.
                    if (willExceedDeckCost && willExceedFortressCost) {
                        OverlayUI.Instance.ShowSimpleNotif2BtnPopup(Localization.Get("confirm_promotion_will_exceed_deck_cost"), Localization.Get("cancel"), Localization.Get("promote"), null, OnConfirmDeckWillExceed);
                    } else if (willExceedDeckCost) {
                        OverlayUI.Instance.ShowSimpleNotif2BtnPopup(Localization.Get("confirm_promotion_will_exceed_deck_cost"), Localization.Get("cancel"), Localization.Get("promote"), null, OnConfirmPromotion);
                    } else if (willExceedFortressCost) {
                        OverlayUI.Instance.ShowSimpleNotif2BtnPopup(Localization.Get("confirm_promotion_will_exceed_fortress_cost"), Localization.Get("cancel"), Localization.Get("promote"), null, OnConfirmPromotion);
                    }
                    break;

                // The ESC listener is removed first so the cancel key can't fire while the
                // promotion proceeds.
                case EvoStatuses.CanEvolve:
                    ESCKeyHandler.RemoveListener(OnClickCancel);
                    PromoteEvent();
                    break;
            }
        }

        /// <summary>
        /// Second step of the double warning; it confirms through OnConfirmPromotion.
        /// </summary>
        private void OnConfirmDeckWillExceed(BasePopupState popupState) {
            OverlayUI.Instance.ShowSimpleNotif2BtnPopup(Localization.Get("confirm_promotion_will_exceed_fortress_cost"), Localization.Get("cancel"), Localization.Get("promote"), null, OnConfirmPromotion);
        }

        private void OnConfirmPromotion(BasePopupState popupState) {
            ESCKeyHandler.RemoveListener(OnClickCancel);
            PromoteEvent();
        }

        /// <summary>
        /// Has effect only while the view is in PendingEvoConfirm.
        /// </summary>
        public void BeginEvoSequence() {
            ChangeState(States.SequenceBegun);
        }

        /// <summary>
        /// Starts the material cards one after another: the nth active slot waits n×0.15 seconds,
        /// so three active slots start at 0, 0.15 and 0.3. Empty slots are skipped without using up
        /// a delay step.
        /// </summary>
        private void BeginEvoSequencePhaseTwo() {
            int index = 0;
            float delayInterval = 0.15f;
            for (int i = 0; i < materialContainers.Count; i++) {
                EvoMaterialCardContainer materialContainer = materialContainers[i];
                if (materialContainer.IsActive) {
                    materialContainer.ActivateEvolution((index++ * delayInterval));
                }
            }

            // The controller calls OnSwapUnits during its animation and OnEvoComplete at its end.
            baseUnitAnimationController.PerformEvolve(this.OnSwapUnits, this.OnEvoComplete);
        }

        /// <summary>
        /// Puts the evolved sprite on the base unit image so the base widget turns into the new
        /// unit during the sequence.
        /// </summary>
        private void OnSwapUnits() {
            // Sprite swap effect for evolution
            baseUnitImage.sprite = evoUnitImage.sprite;
        }

        private void OnEvoComplete() {
            ChangeState(States.SequenceComplete);
        }

        /// <summary>
        /// Does nothing while CanExit is false; otherwise unregisters ESC and raises CanceledEvent
        /// if it has listeners.
        /// </summary>
        public void OnClickCancel() {
            if (!CanExit) {
                return;
            }

            ESCKeyHandler.RemoveListener(OnClickCancel);

            if (CanceledEvent != null) {
                CanceledEvent();
            }
        }

        /// <summary>
        /// Builds the browsable list from the units held by the material slots and opens the quick
        /// view on the chosen one. Without an index, the position is found by reference in that
        /// list; a null unit, an empty list or a unit not in the list opens nothing.
        /// </summary>
        private void OnShowQuickViewPopup(PlayerUnitVO playerUnitVO, int playerUnitVOIndex = -1, bool pushRestoreState = true) {
            List<PlayerUnitVO> playerUnitVOs = new List<PlayerUnitVO>();
            for (int i = 0; i < materialContainers.Count; i++) {
                if (materialContainers[i].PlayerUnitVO != null) {
                    playerUnitVOs.Add(materialContainers[i].PlayerUnitVO);
                }
            }

            if (playerUnitVOs.Count == 0 || playerUnitVO == null) {
                return;
            }

            if (playerUnitVOIndex == -1) {
                playerUnitVOIndex = playerUnitVOs.IndexOf(playerUnitVO);
            }

            if (playerUnitVOIndex == -1) {
                return;
            }

            // The restore state, stored with an INVALID location, lets Show reopen the popup at
            // the same unit.
            if (pushRestoreState) {
                QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, QuickViewPopup.UnitLocations.INVALID, playerUnitVOIndex));
            }

            PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlayUI = OverlayUI.Instance;
            // The two callbacks keep the restore state in step with the popup.
            Hashtable data = new Hashtable();

            data.Add("playerUnitVOs", playerUnitVOs);
            data.Add("initialUnitVOIndex", playerUnitVOIndex);
            data.Add("unitManagementUI", State.UnitManagementUI);
            data.Add("hideCTAButtons", true);
            data.Add("popupClosedCallback", new Action<PlayerUnitVO>(OnQuickViewPopupClosed));
            data.Add("unitChangedCallback", new Action<PlayerUnitVO, int>(OnQuickViewUnitChanged));
            popupStateMachine.PushState(new QuickViewPopupState(overlayUI, stateData: data));
        }

        /// <summary>
        /// Pulses the material card of the unit last shown, then pops the restore state since the
        /// popup has closed.
        /// </summary>
        private void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO) {
            GameObject playerUnitVOContainerGO = GetContainerGameObjectFromPlayerUnitVO(playerUnitVO);
            if (playerUnitVOContainerGO != null) {
                quickViewCardHighlightEffect.PlayPulseEffect(playerUnitVOContainerGO);
            }

            if (QuickViewPopup.RestoreStates.Count > 0) {
                QuickViewPopup.RestoreStates.Pop();
            }
        }

        /// <summary>
        /// Keeps the top restore state on the unit now shown, so a later reopen starts there.
        /// </summary>
        private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex) {
            if (QuickViewPopup.RestoreStates.Count > 0) {
                QuickViewPopup.RestoreStates.Peek().playerUnitVO = playerUnitVO;
                QuickViewPopup.RestoreStates.Peek().listIndex = newIndex;
            }
        }

        /// <summary>
        /// Matches by reference against each slot's unit and returns null when no slot holds it.
        /// </summary>
        private GameObject GetContainerGameObjectFromPlayerUnitVO(PlayerUnitVO playerUnitVO) {
            for (int i = 0; i < materialContainers.Count; i++) {
                EvoMaterialCardContainer materialContainer = materialContainers[i];
                if (materialContainer == null) {
                    continue;
                }

                if (materialContainer.PlayerUnitVO == playerUnitVO) {
                    return materialContainer.Card.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Taps count only once the sequence is complete; they raise CompleteEvent and bring back
        /// the navigation and HUD hidden when the sequence began.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            if (currentState == States.SequenceComplete) {
                if (CompleteEvent != null) {
                    CompleteEvent();
                }
                OverlayUI.Instance.ShowNavigationAndHUD();
            }
        }

        /// <summary>
        /// Help opened from this view uses the Promotion location.
        /// </summary>
        public override FTUEHelpMenuDef.Locations HelpMenuLocation {
            get {
                return FTUEHelpMenuDef.Locations.Promotion;
            }
        }
    }
}
