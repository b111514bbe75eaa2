/*
 * Builds the mission-choice popup and reports whether the player picked battle, auto-raid or
 * cancel. Initialize must run before Show: it fills every label, icon, meter and loot slot from
 * the mission, mastery and player data, and starts async loads of the boss and environment
 * sprites. The unanimated Show path calls OnTweenedIn directly; OnTweenedIn registers Escape
 * (unless the second-mission tip is shown) and initializes loot cards whose portraits were not yet
 * loaded. Every button path ends in CallCallback, which hands the chosen mode to the caller once.
 * Tapping a collected loot unit suspends this popup under a quick-view state, and Resume brings it
 * back.
 */
using Core;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Poker.Client.UI
{
    public class MissionSelectPopup : AnimatedPopup
    {
        #region Public Types
        public enum MissionModes
        {
            Battle,
            Auto,
            Cancel
        }

        /// <summary>
        /// Receives the player's choice; CallCallback clears the stored callback first, so it fires
        /// at most once per Initialize.
        /// </summary>
        public delegate void ModeSelectedCallback(MissionModes selectedMode);
        #endregion

        #region Public Static Vars
        public const string LOG_CATEGORY = "Mission Select Popup";
        /// <summary>
        /// Returned by GetUniqueID as this popup's identifier.
        /// </summary>
        public static readonly string UniqueID = "UI/Popup/MissionModeSelectPopup/MissionModeSelectPopup";
        #endregion

        #region Private Vars
        /// <summary>
        /// Set by Initialize and cleared by CallCallback before invoking, so clicks after a choice
        /// deliver nothing.
        /// </summary>
        private ModeSelectedCallback callback;
        private MissionDef missionDef;
        private GameObject loadingSpinner;
        private EnemyUnitDef bossUnit;
        private Image bossImage;
        /// <summary>
        /// Proxies returned by SpriteManager.GetSprite; Dispose frees each with FreeSprite.
        /// </summary>
        private SpriteManager.SpriteProxy bossSpriteProxy;
        private Image backgroundImage;
        private SpriteManager.SpriteProxy backgroundSpriteProxy;
        private Slider chipMasterySlider;
        private ChipMasteryDef chipMasteryDef;
        /// <summary>
        /// Chips already earned toward chip mastery for this mission, drawn against ChipsRequired
        /// on the meter.
        /// </summary>
        private int accumulatedChipMasteryChips;
        /// <summary>
        /// True when InitialChipDelta is positive; selects the black chipstack icon instead of the
        /// normal one.
        /// </summary>
        private bool useBlackChips;
        /// <summary>
        /// Cards that show a collected unit; each is disposed in Dispose.
        /// </summary>
        private List<UICard> lootCards = new List<UICard>();
        /// <summary>
        /// Cards whose portrait sprite was not loaded during Initialize; OnTweenedIn calls Init on
        /// each and then clears the map.
        /// </summary>
        private Dictionary<UICard, BaseUnitDef> cardsToInitialize = new Dictionary<UICard, BaseUnitDef>();
        /// <summary>
        /// Collected loot units in slot order, handed to the quick-view state so it can page
        /// between them.
        /// </summary>
        private List<PlayerUnitVO> quickViewUnitList;
        private PlayerUnitVO curQuickViewUnit;
        /// <summary>
        /// When false, Show skips the intro tween and jumps straight to the resting animation
        /// states.
        /// </summary>
        private bool animateIntro = true;
        /// <summary>
        /// The popup state that was current when Initialize ran; OnLootItemClicked suspends this
        /// stored state rather than whatever is current at click time.
        /// </summary>
        private State<OverlayUI> state;

        /// <summary>
        /// Holds one entry per slot, including empty and unknown ones, so Dispose can unsubscribe
        /// every click handler.
        /// </summary>
        private List<MissionSelectPopupLootItem> lootItemList;
        #endregion

        #region Constructor
        public MissionSelectPopup()
        {
        }
        #endregion

        #region Public Functions
        public MissionSelectPopup Initialize(string missionId, bool animateIntro, ModeSelectedCallback callback)
        {
            // Need to Initialize Popup First.
            Initialize();
            state = OverlayUI.Instance.PopupStateMachine.CurrentState;
            this.callback = callback;
            this.animateIntro = animateIntro;
            gameObject.SetActive(true);

            // missionId must name an existing mission, because every label below reads missionDef
            // directly.
            missionDef = MissionManager.FindMissionDef(missionId);
            chipMasteryDef = MissionManager.GetChipMasteryDef(missionId);
            accumulatedChipMasteryChips = PlayerModel.Instance.GetChipMasterChipCount(missionId);

            // Update the Title
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/MissionInfo/Content/TitleContainer/Title").text = missionDef.Name;

            // Wave Text
            TextMeshProUGUI waveText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/MissionInfo/Content/Layout/Waves");
            // The localized waves_count string receives the wave count as its single argument.
            waveText.text = Localization.Get(
                "waves_count",
                new StringList { missionDef.WaveCount.ToString() });

            // Primary Types
            cachedTransform.Find("Content/MissionInfo/Content/Layout/Red").gameObject.SetActive(
                Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Rock) != -1);
            // Each affinity icon is shown only when its group appears in ActiveAffinityGroups: Red
            // for Rock on the line above, Green for Scissors, Blue for Paper.
            cachedTransform.Find("Content/MissionInfo/Content/Layout/Green").gameObject.SetActive(
                Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Scissors) != -1);
            cachedTransform.Find("Content/MissionInfo/Content/Layout/Blue").gameObject.SetActive(
                Radical.IndexOf(missionDef.ActiveAffinityGroups, AffinityGroups.Paper) != -1);

            loadingSpinner = cachedTransform.Find("Content/MissionInfoScroller/Content/ImageMask/Spinner").gameObject;
            // The spinner stays visible until both the boss (when there is one) and environment
            // sprites have arrived; see TryHideLoadingSpinner.
            loadingSpinner.SetActive(true);

            // Chip Mastery
            useBlackChips = PlayerModel.Instance.InitialChipDelta > 0;

            // Boss Image
            Image glowImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Content/MissionInfoScroller/Content/ImageMask/Glow");
            // The glow and boss image start hidden so no stale sprite shows while loading. The
            // glow is turned back on only when a boss unit exists.
            glowImage.enabled = false;

            bossImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Content/MissionInfoScroller/Content/ImageMask/Boss");
            bossImage.enabled = false;
            bossImage.sprite = null;

            // Without a boss unit, the name and label are blanked and no boss sprite is requested.
            bossUnit = UnitManager.GetEnemyUnitDef(missionDef.BossEnemyUnitId);
            if (bossUnit == null)
            {
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/MissionInfoScroller/Content/BossValue").text = string.Empty;
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/MissionInfoScroller/Content/Label").text = string.Empty;
            }
            else
            {
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/MissionInfoScroller/Content/BossValue").text = Localization.Get(bossUnit.DisplayNameId);

                string bossUnitSpriteId = UnitManager.GetUnitFullAssetId(bossUnit.AssetKey);
                // The sprite loads asynchronously. OnBossImageLoaded assigns it when ready, and
                // the proxy is kept so Dispose can free it.
                bossSpriteProxy = SpriteManager.GetSprite(bossUnitSpriteId, OnBossImageLoaded);

                // Set glow color
                Color glowColor = glowImage.color;
                // Takes the boss affinity's color but keeps the glow's authored alpha. For
                // example, a glow authored at alpha 0.5 stays half transparent in the new hue.
                Color chosenColor = UnitManager.GetAffinityDef(bossUnit.AffinityGroup).Color;
                chosenColor.a = glowColor.a;
                glowImage.color = chosenColor;
                glowImage.enabled = true;
            }

            // Background Image
            backgroundImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Content/MissionInfoScroller/Content/ImageMask/Environment");
            backgroundImage.enabled = false;
            backgroundImage.sprite = null;

            // Follows the same async pattern as the boss sprite; OnBackgroundImageLoaded fills the
            // image in.
            backgroundSpriteProxy = SpriteManager.GetSprite(missionDef.ImageAssetKey, OnBackgroundImageLoaded);

            // Battle Wins = Yellow
            bool hasWonBattleBefore = PlayerModel.Instance.HasBeatenBattlefield(missionDef.Id);

            // Autoplayable missions use the AutoActive layout, which has raid buttons. Other
            // missions use AutoInactive, which has only battle buttons. Both branches build the
            // same mastery meter under their own root.
            if (missionDef.Autoplayable)
            {
                cachedTransform.Find("Content/AutoActive").gameObject.SetActive(true);
                cachedTransform.Find("Content/AutoInactive").gameObject.SetActive(false);

                chipMasterySlider = GameObjectUtils.FindChildComponent<Slider>(cachedTransform, "Content/AutoActive/Meter/Fill");

                // An invalid mastery def hides the whole meter, so the slider and text are left
                // untouched.
                if (!ChipMasteryManager.IsChipMasteryValid(chipMasteryDef))
                {
                    cachedTransform.Find("Content/AutoActive/Meter").gameObject.SetActive(false);
                }
                else
                {
                    chipMasterySlider.minValue = 0.0f;
                    // Worked example: 30 chips of 50 required puts the slider at 30 on a 0 to 50
                    // range, and the percentage text receives "30" and "50".
                    chipMasterySlider.maxValue = chipMasteryDef.ChipsRequired;
                    chipMasterySlider.value = accumulatedChipMasteryChips;

                    TextMeshProUGUI text = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/AutoActive/Meter/Text");
                    text.text = Localization.Get(
                        "percentage",
                        new StringList {
                            accumulatedChipMasteryChips.ToString(),
                            chipMasteryDef.ChipsRequired.ToString() });

                    cachedTransform.Find("Content/AutoActive/Meter/ChipstackIcon").gameObject.SetActive(!useBlackChips);
                    cachedTransform.Find("Content/AutoActive/Meter/ChipstackIcon_Black").gameObject.SetActive(useBlackChips);
                }

                // The mission's win fraction, adjusted by the tracked per-mission delta, is scaled
                // to a whole percent: 0.874 becomes 87.
                int autoPlayEasePercentage = Mathf.RoundToInt(100 * missionDef.GetAutoplayWinPercentage(PlayerAutoplayTracker.GetWinPercentageDelta(missionDef.Id)));
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/AutoActive/RaidSuccessRate/Value").text = Localization.Get(
                    "value_percent",
                    new StringList { autoPlayEasePercentage.ToString() });

                // Before the first win, only the first-battle button (EnergyCost) and the locked
                // raid button show. After it, the replay button (ReplayEnergyCost), the live raid
                // button (AutoplayEnergyCost) and the raid success rate appear instead.
                cachedTransform.Find("Content/AutoActive/BattleYellow").gameObject.SetActive(hasWonBattleBefore);
                cachedTransform.Find("Content/AutoActive/BattleGreen").gameObject.SetActive(!hasWonBattleBefore);
                cachedTransform.Find("Content/AutoActive/AutoYellow").gameObject.SetActive(hasWonBattleBefore);
                cachedTransform.Find("Content/AutoActive/AutoLocked").gameObject.SetActive(!hasWonBattleBefore);
                cachedTransform.Find("Content/AutoActive/RaidSuccessRate").gameObject.SetActive(hasWonBattleBefore);
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/AutoActive/BattleGreen/Layout/EnergyValue").text = missionDef.EnergyCost.ToString();
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/AutoActive/BattleYellow/Layout/EnergyValue").text = missionDef.ReplayEnergyCost.ToString();
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/AutoActive/AutoYellow/Layout/EnergyValue").text = missionDef.AutoplayEnergyCost.ToString();
            }
            else
            {
                cachedTransform.Find("Content/AutoInactive").gameObject.SetActive(true);
                cachedTransform.Find("Content/AutoActive").gameObject.SetActive(false);

                // Same mastery meter setup as the autoplayable branch, under the AutoInactive
                // root.
                chipMasterySlider = GameObjectUtils.FindChildComponent<Slider>(cachedTransform, "Content/AutoInactive/Meter/Fill");

                if (!ChipMasteryManager.IsChipMasteryValid(chipMasteryDef))
                {
                    cachedTransform.Find("Content/AutoInactive/Meter").gameObject.SetActive(false);
                }
                else
                {
                    chipMasterySlider.minValue = 0.0f;
                    chipMasterySlider.maxValue = chipMasteryDef.ChipsRequired;
                    chipMasterySlider.value = accumulatedChipMasteryChips;

                    TextMeshProUGUI text = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/AutoInactive/Meter/Text");
                    text.text = Localization.Get(
                        "percentage",
                        new StringList {
                            accumulatedChipMasteryChips.ToString(),
                            chipMasteryDef.ChipsRequired.ToString() });

                    cachedTransform.Find("Content/AutoInactive/Meter/ChipstackIcon").gameObject.SetActive(!useBlackChips);
                    cachedTransform.Find("Content/AutoInactive/Meter/ChipstackIcon_Black").gameObject.SetActive(useBlackChips);
                }

                // The battle button follows the same first-win rule as above; this layout has no
                // raid buttons or success rate.
                cachedTransform.Find("Content/AutoInactive/BattleYellow").gameObject.SetActive(hasWonBattleBefore);
                cachedTransform.Find("Content/AutoInactive/BattleGreen").gameObject.SetActive(!hasWonBattleBefore);
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/AutoInactive/BattleGreen/Layout/EnergyValue").text = missionDef.EnergyCost.ToString();
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/AutoInactive/BattleYellow/Layout/EnergyValue").text = missionDef.ReplayEnergyCost.ToString();
            }

            // LOOT
            Transform lootRootContainerTransform = cachedTransform.Find("Content/MissionInfoScroller/Content/LootGrid");
            // The existing LootRow child acts as a template: it is cloned for each row and hidden
            // once the loop ends.
            GameObject lootRowPrefab = lootRootContainerTransform.Find("LootRow").gameObject;

            ItemDropDef[] lootItemDropDefArray = GetLoot();

            int itemCount = lootItemDropDefArray.Length;
            // Slots are laid out five per row, and the last row is always filled out. For example,
            // 7 drops give 2 rows and 10 slots, and slots 7 to 9 show as empty.
            int rowCount = Mathf.CeilToInt(itemCount / 5.0f);
            int totalRowItemCount = rowCount * 5;

            quickViewUnitList = new List<PlayerUnitVO>();
            lootItemList = new List<MissionSelectPopupLootItem>();

            Transform currentRow = null;
            for (int i = 0; i < totalRowItemCount; i++)
            {
                int index = i % 5;
                // A new row is cloned at every fifth slot; the null check covers the very first
                // slot.
                if (index == 0 || currentRow == null)
                {
                    currentRow = ObjectManager.Instantiate(lootRowPrefab).transform;
                    currentRow.SetParent(lootRootContainerTransform, false);
                }

                string lootItemKey = "LootItem" + index;
                MissionSelectPopupLootItem lootItem = GameObjectUtils.FindChildComponent<MissionSelectPopupLootItem>(currentRow, lootItemKey);
                lootItemList.Add(lootItem);
                // Unsubscribing first keeps the handler from being attached twice to the same
                // slot.
                lootItem.ClickedEvent -= OnLootItemClicked;
                lootItem.ClickedEvent += OnLootItemClicked;
                UICard item = GameObjectUtils.FindChildComponent<UICard>(currentRow, lootItemKey + "/UICard");
                GameObject empty = currentRow.Find(lootItemKey + "/Empty").gameObject;
                GameObject unknown = currentRow.Find(lootItemKey + "/Unknown").gameObject;

                // Slots past the real drops are blank and carry no unit, so clicking them only
                // logs.
                if (i >= itemCount)
                {
                    item.gameObject.SetActive(false);
                    empty.SetActive(true);
                    unknown.SetActive(false);
                    lootItem.Initialize(null);
                }
                else
                {
                    PlayerUnitDef unitDef = UnitManager.GetPlayerUnitDef(lootItemDropDefArray[i].ItemDropId);

                    // A drop id that is not a player unit also renders as an empty slot.
                    if (unitDef == null)
                    {
                        item.gameObject.SetActive(false);
                        empty.SetActive(true);
                        unknown.SetActive(false);
                        lootItem.Initialize(null);
                    }
                    else if (PlayerModel.Instance.Inventory.UnitHistoryVO.UnitHasBeenCollected(unitDef.Id))
                    {
                        // A unit the player has already collected shows its card and joins the
                        // quick-view list. Its unit value is built from the def id with the
                        // literal instance id "-1".
                        item.gameObject.SetActive(true);
                        empty.SetActive(false);
                        unknown.SetActive(false);
                        PlayerUnitVO playerUnitVO = new PlayerUnitVO("-1", unitDef.Id);
                        lootItem.Initialize(playerUnitVO);
                        quickViewUnitList.Add(playerUnitVO);

                        lootCards.Add(item);

                        // The sprite id depends on which portrait size the card draws, so the
                        // loaded check tests the sprite the card will actually use.
                        string spriteId = (item.UseSmallPortrait) ? UnitManager.GetUnitPortraitSmallAssetId(unitDef.AssetKey) : UnitManager.GetUnitPortraitAssetId(unitDef.AssetKey);

                        if (SpriteManager.IsSpriteLoaded(spriteId))
                        {
                            item.Init(unitDef);
                        }
                        else
                        {
                            // Deferred to OnTweenedIn, which calls Init on each deferred card.
                            cardsToInitialize.Add(item, unitDef);
                        }
                    }
                    else
                    {
                        // An uncollected unit shows the Unknown placeholder and stays out of the
                        // quick-view list, so clicking it only logs.
                        item.gameObject.SetActive(false);
                        empty.SetActive(false);
                        unknown.SetActive(true);
                        lootItem.Initialize(null);
                    }
                }
            }

            // Hides the template row after cloning, so only the clones remain visible.
            lootRowPrefab.SetActive(false);

            // Returns this popup so the caller can chain further calls.
            return this;
        }

        public override void Show()
        {
            if (animateIntro)
            {
                base.Show();
                Client.Audio.AudioManager.PlayAudio("ID_WHOOSH_1", 0f);
            }
            else
            {
                // Without the intro, both animators jump to their end states at time zero.
                // OnTweenedIn is then called after 0.25 seconds, so FTUE, Escape and deferred-card
                // setup still run.
                if (VeilAnimator != null)
                {
                    VeilAnimator.Play("Enter", 0, 0.0f);
                }

                if (ContentAnimator != null)
                {
                    ContentAnimator.Play("Idle", 0, 0.0f);
                }

                DelayedCallController.DelayCall(0.25f, OnTweenedIn);
            }
        }

        public override void Hide(PopupHideCompleteDelegate onHideComplete)
        {
            base.Hide(onHideComplete);
            Client.Audio.AudioManager.PlayAudio("ID_WHOOSH_1", 0f);
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Shows the second-mission tip only when that FTUE event is pending and its mission_id
        /// matches this mission. The tip points at the first-battle button of whichever layout is
        /// active, takes its width from tip_size (default 250) and its placement from tip_side
        /// (default Top). Returns true when the tip is shown, which makes OnTweenedIn skip
        /// registering Escape.
        /// </summary>
        private bool TryShowSecondMissionFTUE()
        {
            if (FTUEManager.CheckEvent("FTUE_CONFIRM_SECOND_MISSION", false))
            {
                FTUEEvent ftueEvent = FTUEManager.FindEvent("FTUE_CONFIRM_SECOND_MISSION");
                if (ftueEvent != null && missionDef.Id == ftueEvent.GetActionDataString("mission_id", string.Empty))
                {
                    RectTransform target;
                    if (missionDef.Autoplayable)
                    {
                        target = cachedTransform.Find("Content/AutoActive/BattleGreen") as RectTransform;
                    }
                    else
                    {
                        target = cachedTransform.Find("Content/AutoInactive/BattleGreen") as RectTransform;
                    }

                    // Show Tip
                    int width = ftueEvent.GetActionDataInt("tip_size", 250);
                    FTUETip.Sides side = EnumUtils.StringToEnum(ftueEvent.GetActionDataString("tip_side", string.Empty), FTUETip.Sides.Top);
                    FTUETip.Show(target.position, width, side, ftueEvent.BodyStringId, ftueEvent.GetActionDataBool("show_hand_tap", false));

                    // Disable Buttons
                    target.GetComponent<Button>().interactable = true;
                    // While the tip shows, the replay, raid, locked-raid and close buttons ignore
                    // taps.
                    GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/AutoActive/BattleYellow").interactable = false;
                    GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/AutoActive/AutoYellow").interactable = false;
                    GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/AutoActive/AutoLocked").interactable = false;
                    GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/CloseButton").interactable = false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects this mission's drops, keeps only the first def for each ItemDropId, and sorts
        /// the result with ItemDropDef.RaritySort. A null or empty lookup returns an empty array,
        /// and Initialize then builds no loot rows.
        /// </summary>
        private ItemDropDef[] GetLoot()
        {
            ItemDropDef[] itemDropDefArray = ItemDropManager.FindItemDropDefs_ByLocationId(missionDef.Id, ItemDropDef.LocationTypeEnum.Mission);
            if (itemDropDefArray == null || itemDropDefArray.Length == 0)
            {
                return new ItemDropDef[0];
            }

            List<ItemDropDef> itemDropDefList = new List<ItemDropDef>(itemDropDefArray.Length);
            Dictionary<string, ItemDropDef> idToItemDropDef = new Dictionary<string, ItemDropDef>();
            for (int i = 0; i < itemDropDefArray.Length; i++)
            {
                ItemDropDef itemDropDef = itemDropDefArray[i];
                if (!idToItemDropDef.ContainsKey(itemDropDef.ItemDropId))
                {
                    idToItemDropDef.Add(itemDropDef.ItemDropId, itemDropDef);
                    itemDropDefList.Add(itemDropDef);
                }
            }

            itemDropDefList.Sort(ItemDropDef.RaritySort);
            return itemDropDefList.ToArray();
        }
        #endregion

        #region Public Overrides

        public override void Dispose()
        {
            // Escape is unregistered first so it cannot report a choice from a disposed popup.
            ESCKeyHandler.RemoveListener(OnClickedCancel);

            // Nulling the image fields also turns a late OnBossImageLoaded or
            // OnBackgroundImageLoaded into a no-op, since both check their image first.
            if (bossImage != null)
            {
                bossImage.sprite = null;
                bossImage = null;
            }
            if (bossSpriteProxy != null)
            {
                SpriteManager.FreeSprite(bossSpriteProxy);
            }

            if (backgroundImage != null)
            {
                backgroundImage.sprite = null;
                backgroundImage = null;
            }
            if (backgroundSpriteProxy != null)
            {
                SpriteManager.FreeSprite(backgroundSpriteProxy);
            }

            for (int i = 0; i < lootCards.Count; i++)
            {
                lootCards[i].Dispose();
            }

            if (lootItemList != null)
            {
                for (int i = 0; i < lootItemList.Count; i++)
                {
                    // Each slot is unsubscribed before disposal so it can no longer call back into
                    // this popup.
                    lootItemList[i].ClickedEvent -= OnLootItemClicked;
                    lootItemList[i].Dispose();
                }

                lootItemList.Clear();
                lootItemList = null;
            }

            if (quickViewUnitList != null)
            {
                quickViewUnitList.Clear();
                quickViewUnitList = null;
            }

            base.Dispose();
        }

        public override string GetUniqueID()
        {
            return UniqueID;
        }

        private void OnLootItemClicked(MissionSelectPopupLootItem lootItem)
        {
            // Only collected loot slots carry a unit; empty and unknown slots just log.
            if (lootItem.PlayerUnitVO != null)
            {
                OnLootItemClicked(lootItem.PlayerUnitVO);
            }
            else
            {
                Core.Logger.Log(LOG_CATEGORY, "OnLootItemClicked: lootItem.PlayerUnitVO is null.");
            }
        }

        /// <summary>
        /// Suspends and hides this popup, then pushes a quick-view state over it that opens at the
        /// clicked unit's index in quickViewUnitList. Escape is unregistered here, and Resume adds
        /// it back.
        /// </summary>
        private void OnLootItemClicked(PlayerUnitVO playerUnitVO)
        {
            Core.Logger.Log(LOG_CATEGORY, "OnLootItemClicked: " + playerUnitVO.ToString());

            curQuickViewUnit = playerUnitVO;

            ESCKeyHandler.RemoveListener(OnClickedCancel);

            state.Suspend();

            this.gameObject.SetActive(false);
            PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlayUI = OverlayUI.Instance;
            Hashtable properties = new Hashtable();
            properties.Add("playerUnitVOs", quickViewUnitList);
            properties.Add("initialUnitVOIndex", quickViewUnitList.IndexOf(curQuickViewUnit));
            properties.Add("suspendOnShowUnitInfo", true);
            properties.Add("restoreHUDStateOnHideUnitInfo", true);
            properties.Add("popupClosedCallback", new Action<PlayerUnitVO>(OnQuickViewPopupClosed));
            // The unit-changed callback keeps curQuickViewUnit in step as the player pages through
            // the quick view.
            properties.Add("unitChangedCallback", new Action<PlayerUnitVO, int>(OnQuickViewUnitChanged));
            popupStateMachine.PushState(new QuickViewPopupState(overlayUI, properties));
        }

        private void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
        {
        }

        private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
        {
            curQuickViewUnit = playerUnitVO;
        }

        /// <summary>
        /// Undoes OnLootItemClicked: re-registers Escape, reactivates the object and plays Show
        /// again.
        /// </summary>
        public void Resume()
        {
            ESCKeyHandler.AddListener(OnClickedCancel);

            this.gameObject.SetActive(true);

            Show();
        }

        #endregion

        #region Protected Functions
        public void OnClickedPlay()
        {
            // If the second-mission tip is still pending, this hides the tip and marks the event
            // complete before reporting Battle.
            if (FTUEManager.CheckEvent("FTUE_CONFIRM_SECOND_MISSION", false))
            {
                FTUETip.Hide();
                FTUEManager.MarkFTUEEventComplete("FTUE_CONFIRM_SECOND_MISSION");
            }

            CallCallback(MissionModes.Battle);
        }

        public void OnClickedAutoplay()
        {
            ESCKeyHandler.RemoveListener(OnClickedCancel);
            CallCallback(MissionModes.Auto);
        }

        /// <summary>
        /// Only explains when raids unlock, in a one-button notice. No mode is chosen, and the
        /// callback stays armed.
        /// </summary>
        public void OnClickedLockedAutoplay()
        {
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(
                Localization.Get("raid_unlocks_when"),
                Localization.Get("ok"),
                null,
                null);
        }

        public void OnClickedCancel()
        {
            ESCKeyHandler.RemoveListener(OnClickedCancel);
            CallCallback(MissionModes.Cancel);
        }

        /// <summary>
        /// Copies and clears the callback before invoking it, so only the first choice is
        /// delivered, even if the handler triggers another click.
        /// </summary>
        private void CallCallback(MissionModes mode)
        {
            if (callback != null)
            {
                ModeSelectedCallback tmpCallback = callback;
                callback = null;
                tmpCallback.Invoke(mode);
            }
        }
        #endregion

        #region Callbacks
        public override void OnTweenedIn()
        {
            base.OnTweenedIn();
            if (!TryShowSecondMissionFTUE())
            {
                ESCKeyHandler.AddListener(OnClickedCancel);
            }

            // Cards deferred in Initialize are initialized here, after the intro. The map is then
            // cleared so a later OnTweenedIn does not initialize them again.
            foreach (UICard card in cardsToInitialize.Keys)
            {
                card.Init(cardsToInitialize[card]);
            }
            cardsToInitialize.Clear();
        }

        private void OnBossImageLoaded(SpriteManager.SpriteProxy spriteProxy)
        {
            // Skipped once Dispose has nulled bossImage.
            if (bossImage != null)
            {
                bossImage.sprite = spriteProxy.Sprite;
                bossImage.enabled = true;
                TryHideLoadingSpinner();
            }
        }

        private void OnBackgroundImageLoaded(SpriteManager.SpriteProxy spriteProxy)
        {
            if (backgroundImage != null)
            {
                backgroundImage.sprite = spriteProxy.Sprite;
                backgroundImage.enabled = true;
                TryHideLoadingSpinner();
            }
        }

        private void TryHideLoadingSpinner()
        {
            // Requires both sprites to be set (the boss sprite only when a boss unit exists),
            // because either loader may finish first.
            if ((bossUnit == null || (bossImage != null && bossImage.sprite != null)) && backgroundImage != null && backgroundImage.sprite != null)
            {
                loadingSpinner.SetActive(false);
            }
        }
        #endregion
    }
}
