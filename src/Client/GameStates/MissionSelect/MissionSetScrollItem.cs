/*
 * A scroll-list row for one mission chapter. Init wires the owner's callbacks, fills in the
 * chapter and set names, starts any countdowns and bonus badges, and tints the boss glow.
 * LoadImages later fetches the boss and background sprites once, and the spinner hides when both
 * have arrived. Select builds the chapter's available missions as child rows and Deselect destroys
 * them, flipping the arrow images each time. Up to two countdowns run: one keyed by this item ends
 * the chapter's availability and asks the owner to remove the row, and one keyed by
 * countdownStatusKey ends a coin or XP bonus and recomputes the badges. Dispose drops the
 * callbacks, stops both countdowns and frees the sprite proxies.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Shared;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SpriteProxy = Core.SpriteManager.SpriteProxy;

namespace Poker.Client.GameStates.MissionSelect {
    public class MissionSetScrollItem : MonoBehaviour {
        public const string LOG_CATEGORY = "Mission Set Scroll Item";
        
        /// <summary>
        /// Callbacks supplied by the owner through Init. Dispose sets them to null, and every
        /// invoke site checks for null, so a countdown or click that arrives after Dispose does
        /// nothing.
        /// </summary>
        private Action<MissionSetScrollItem> setSelectedCallback;
        private Action<MissionSetScrollItem> removeCallback;
        private Action<MissionDef> missionSelectedCallback;
        
        /// <summary>
        /// Rows created by CreateMissionItems while the chapter is expanded. DestroyMissionItems
        /// empties this list on Deselect.
        /// </summary>
        protected List<MissionScrollItem> missionItems = new List<MissionScrollItem>();
        
        protected MissionSetDef missionSetDef;
        
        protected TextMeshProUGUI statusLabel;
        protected MissionSetStatusItem coinStatusItem;
        protected MissionSetStatusItem xpStatusItem;
        
        /// <summary>
        /// Key for the bonus-event countdown. It is kept separate from the availability countdown,
        /// which uses this item as its key, so each can end and be destroyed on its own. It is null
        /// when no bonus countdown has been started.
        /// </summary>
        protected object countdownStatusKey;
        
        protected Image arrowSelected;
        protected Image arrowDeselected;
        
        /// <summary>
        /// Chapter number shown in the label for campaign sets and passed on to each mission row.
        /// </summary>
        protected int missionDefOrder;
        
        /// <summary>
        /// Starts true and becomes false on the first LoadImages call, so sprites are requested at
        /// most once per item.
        /// </summary>
        protected bool needsToLoadImages = true;
        
        protected GameObject loadingSpinner;
        
        private Image bossImage;
        private SpriteProxy bossSpriteProxy;
        
        protected Image backgroundImage;
        protected SpriteProxy backgroundSpriteProxy;
        
        protected Transform cachedTransform;
        
        /// <summary>
        /// Must run before the other members, since it caches the child components they use. The
        /// status label and both status items are looked up before FillInStatus because that call
        /// and its countdowns write to them.
        /// </summary>
        public virtual void Init(MissionSetDef missionSetDef, int missionDefOrder, Action<MissionSetScrollItem> setSelectedCallback, Action<MissionDef> missionSelectedCallback, Action<MissionSetScrollItem> removeCallback) {
            this.missionSetDef = missionSetDef;
            this.setSelectedCallback = setSelectedCallback;
            this.missionSelectedCallback = missionSelectedCallback;
            this.removeCallback = removeCallback;
            this.missionDefOrder = missionDefOrder;
            
            cachedTransform = transform;
            
            TextMeshProUGUI chapterNameLbl = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Chapter/ChapterName");
            if (chapterNameLbl != null) {
                // Only campaign sets show a chapter number. For missionDefOrder 3, the
                // "chapter_label" text gets "3" as its argument. Other set types hide the label.
                if (missionSetDef.MissionSetType == MissionSetDef.MissionSetTypes.Campaign) {
                    chapterNameLbl.text = Localization.Get("chapter_label", new StringList() { missionDefOrder.ToString() } );
                } else {
                    chapterNameLbl.gameObject.SetActive(false);
                }
            }
            
            TextMeshProUGUI missionSetNameLbl = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Chapter/MissionSetName");
            missionSetNameLbl.text = missionSetDef.Name;
            
            statusLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Chapter/Timer");
            statusLabel.text = string.Empty;
            
            coinStatusItem = GameObjectUtils.FindChildComponent<MissionSetStatusItem>(cachedTransform, "Chapter/CoinStatusItem");
            xpStatusItem = GameObjectUtils.FindChildComponent<MissionSetStatusItem>(cachedTransform, "Chapter/XPStatusItem");
            
            FillInStatus();

            arrowSelected = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Chapter/Arrow/ArrowDown");
            if (arrowSelected != null) {
                arrowSelected.enabled = false;
            }
            
            arrowDeselected = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Chapter/Arrow/ArrowRight");
            if (arrowDeselected != null) {
                arrowDeselected.enabled = true;
            }

            // Unlike the lookups around it, this one is used without a null check, so the prefab
            // must contain the spinner at this path.
            loadingSpinner = cachedTransform.FindChild("Chapter/MissionInfo/Spinner").gameObject;
            loadingSpinner.SetActive(false);
            
            bossImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Chapter/MissionInfo/ImageMask/Image");
            if (bossImage != null) {
                // The boss and background stay hidden with no sprite until LoadImages delivers
                // them. This also lets TryHideLoadingSpinner tell a loaded sprite from a pending
                // one.
                bossImage.enabled = false;
                bossImage.sprite = null;
                
                EnemyUnitDef dealerUnitDef = UnitManager.GetEnemyUnitDef(missionSetDef.BossEnemyUnitId);
                
                Image bossGlow = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Chapter/MissionInfo/ImageMask/Glow");
                if (bossGlow != null) {
                    if (dealerUnitDef != null) {
                        // The glow takes its RGB from the boss's affinity color but keeps the
                        // prefab's own alpha. With no boss unit def, the glow is hidden.
                        Color previousColor = bossGlow.color;
                        Color newColor = UnitManager.GetAffinityDef(dealerUnitDef.AffinityGroup).Color;
                        newColor.a = previousColor.a;
                        bossGlow.color = newColor;
                        bossGlow.enabled = true;
                    }
                    else {
                        bossGlow.enabled = false;
                    }
                }
            }
            
            backgroundImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Chapter/MissionInfo/ImageMask/Background");
            if (backgroundImage != null) {
                backgroundImage.enabled = false;
                backgroundImage.sprite = null;
            }
        }
        
        /// <summary>
        /// Repeated calls return at once. The spinner stays on until both sprites have arrived.
        /// </summary>
        public virtual void LoadImages() {
            if (!needsToLoadImages) {
                return;
            }

            needsToLoadImages = false;

            loadingSpinner.SetActive(true);
            
            EnemyUnitDef dealerUnitDef = UnitManager.GetEnemyUnitDef(missionSetDef.BossEnemyUnitId);
            if (dealerUnitDef != null) {
                // No boss sprite is requested when the boss unit def is missing.
                bossSpriteProxy = SpriteManager.GetSprite(UnitManager.GetUnitFullAssetId(dealerUnitDef.AssetKey), OnBossImageLoaded);
            }
            
            // A non-empty OverrideItemImageAssetId wins; otherwise the art comes from the set's
            // last mission.
            string dealerImageId = string.IsNullOrEmpty(missionSetDef.OverrideItemImageAssetId) ? missionSetDef.LastMission.ImageAssetKey : missionSetDef.OverrideItemImageAssetId;
            backgroundSpriteProxy = SpriteManager.GetSprite(dealerImageId, OnBackgroundImageLoaded);
        }
        
        /// <summary>
        /// Sprite load callback. After Dispose, bossImage is null, so a late callback changes
        /// nothing.
        /// </summary>
        private void OnBossImageLoaded(SpriteProxy spriteProxy) {
            if (bossImage != null) {
                bossImage.sprite = spriteProxy.Sprite;
                bossImage.enabled = true;
                TryHideLoadingSpinner();
            }
        }
        
        private void OnBackgroundImageLoaded(SpriteProxy spriteProxy) {
            if (backgroundImage != null) {
                backgroundImage.sprite = spriteProxy.Sprite;
                backgroundImage.enabled = true;
                TryHideLoadingSpinner();
            }
        }

        /// <summary>
        /// Hides the spinner only when both images exist and have a sprite, so whichever load
        /// finishes second is the one that hides it.
        /// </summary>
        protected virtual void TryHideLoadingSpinner() {
            if (bossImage != null && bossImage.sprite != null && backgroundImage != null && backgroundImage.sprite != null) {
                loadingSpinner.SetActive(false);
            }
        }
        
        /// <summary>
        /// Expands this chapter by building its mission rows and pointing the arrow down.
        /// </summary>
        public virtual void Select(bool playNewAnimation, MissionSetDef.MissionSetTypes missionSetType) {
            CreateMissionItems(playNewAnimation, missionSetType);
            if (arrowSelected != null) {
                arrowSelected.enabled = true;
            }
            
            if (arrowDeselected != null) {
                arrowDeselected.enabled = false;
            }
        }
        
        /// <summary>
        /// Collapses the chapter by destroying its mission rows and pointing the arrow right.
        /// </summary>
        public virtual void Deselect() {
            DestroyMissionItems();
            
            if (arrowSelected != null) {
                arrowSelected.enabled = false;
            }
            
            if (arrowDeselected != null) {
                arrowDeselected.enabled = true;
            }
        }
        
        protected void CreateMissionItems(bool playNewAnimation, MissionSetDef.MissionSetTypes missionSetType) {
            string missionId = string.Empty;
            // While the second-mission tutorial event is active, the chapter header button is made
            // non-interactable. Only the mission whose id matches the event's "mission_id" data
            // stays interactive, with "2" passed as the fallback id.
            bool tutorialFTUE = FTUEManager.CheckEvent("FTUE_SELECT_SECOND_MISSION", false);
            if (tutorialFTUE) {
                FTUEEvent selectSecondMissionEvent = FTUEManager.FindEvent("FTUE_SELECT_SECOND_MISSION");
                missionId = selectSecondMissionEvent.GetActionDataString("mission_id", "2");
                
                Button button = this.GetComponent<Button>();
                button.interactable = false;
            }
            
            // we iterate through the mission defs backwards in order to put them in the correct order
            List<MissionDef> missionDefs = new List<MissionDef>(missionSetDef.MissionDefs);
            missionDefs.Reverse();
            
            // Fetched once before the loop. In campaign sets, the row for this def is the one
            // selected by default.
            MissionDef nextAvailableMissionDef = PlayerModel.Instance.GetNextAvailableMissionDef();
            
            bool firstMissionDefToBecreatedForNextAvailableMissionSet = false;
            foreach (MissionDef missionDef in missionDefs) {
                // Unavailable missions get no row, so the list can be shorter than MissionDefs.
                if (!PlayerModel.Instance.IsMissionAvailable(missionDef.Id)) {
                    // skip mission defs that are not available to the player
                }
                else {
                    bool defaultSelected = false;

                    GameObject missionScrollItemPrefab = ObjectManager.Instantiate(ScrollItemPath);
                    // These returns end the loop early. Rows already created stay in missionItems
                    // and under this transform.
                    if (missionScrollItemPrefab == null) {
                        Core.Logger.LogError(LOG_CATEGORY, "Unable to load mission item gameobject");
                        return;
                    }
                    
                    MissionScrollItem missionItem = missionScrollItemPrefab.GetComponent<MissionScrollItem>();
                    if (missionItem == null) {
                        Core.Logger.LogError(LOG_CATEGORY, "Unable to locate mission item component");
                        return;
                    }

                    // For campaign sets, the next available mission is selected. For other types,
                    // the first row created is selected, which after the reversal is the last
                    // available def. With defs [A, B, C] all available, C is selected.
                    if (missionSetType == MissionSetDef.MissionSetTypes.Campaign) {
                        defaultSelected = (missionDef == nextAvailableMissionDef);
                    }
                    else {
                        if (!firstMissionDefToBecreatedForNextAvailableMissionSet) {
                            firstMissionDefToBecreatedForNextAvailableMissionSet = true;
                            defaultSelected = true;
                        }
                    }

                    // Passing false keeps the prefab's local layout instead of preserving its
                    // world position under the new parent.
                    missionItem.transform.SetParent(this.transform, false);
                    // OnMissionSelected forwards the row's MissionDef to the owner's callback.
                    missionItem.Init(missionDef, OnMissionSelected, missionDefOrder, defaultSelected, playNewAnimation);
                    missionItems.Add(missionItem);
                    
                    if (tutorialFTUE) {
                        missionItem.EnableInteractibility(missionDef.Id == missionId);
                    }
                }
            }
        }
        
        /// <summary>
        /// Lets each mission row play its pending new-mission animation once the chapter is shown.
        /// </summary>
        public void OnVisible() {
            foreach (MissionScrollItem msi in missionItems) {
                msi.TryPlayNewAnimation();
            }
        }
        
        private void DestroyMissionItems() {
            foreach (MissionScrollItem item in missionItems) {
                // Each row is detached first because Destroy only takes effect at the end of the
                // frame; this way the row leaves the hierarchy at once.
                item.transform.SetParent(null);
                item.Dispose();
                
                Destroy(item.gameObject);
            }
            
            missionItems.Clear();
        }
        
        /// <summary>
        /// Mission rows are left in place here; only Deselect removes them.
        /// </summary>
        public virtual void Dispose() {
            // clear out reference cycles for memory management
            setSelectedCallback = null;
            missionSelectedCallback = null;
            removeCallback = null;
            
            // Stops the availability countdown from FillInStatus, which is keyed by this item.
            CountdownController.DestroyCountdown(this);

            if (bossImage != null) {
                bossImage.sprite = null;
                bossImage = null;
            }
            
            if (bossSpriteProxy != null) {
                SpriteManager.FreeSprite(bossSpriteProxy);
            }
            
            if (backgroundImage != null) {
                backgroundImage.sprite = null;
                backgroundImage = null;
            }
            
            if (backgroundSpriteProxy != null) {
                SpriteManager.FreeSprite(backgroundSpriteProxy);
            }
            
            if (countdownStatusKey != null) {
                CountdownController.DestroyCountdown(countdownStatusKey);
                countdownStatusKey = null;
            }
        }
        
        /// <summary>
        /// The availability countdown starts only when a calendar event limits this set and its
        /// entry has an end time. Each tick writes the remaining time into statusLabel, and expiry
        /// calls removeCallback. The bonus badges are filled in either way.
        /// </summary>
        private void FillInStatus() {
            CalendarEventDef calendarEventDef = CalendarEventManager.GetMissionAvailabilityEvent(missionSetDef.Id);
            if (calendarEventDef != null) {
                DateTime endDateTime;
                if (CalendarEntryManager.TryGetEndDateTime(calendarEventDef.CalendarEntryId, out endDateTime)) {
                    CountdownController.CreateCountdown(this, endDateTime, OnUpdateTimeLeft, OnOutOfTimeForActive);
                }
            }
            
            UpdateEventStatus();
        }

        /// <summary>
        /// Hides both badges, then shows at most one: the coin bonus if it is active, otherwise the
        /// XP bonus. With a coin multiplier of 2 and an XP multiplier of 1.5, only the coin badge
        /// appears, showing "2".
        /// </summary>
        private void UpdateEventStatus() {
            coinStatusItem.gameObject.SetActive(false);
            xpStatusItem.gameObject.SetActive(false);
            
            if (!TryFillInCoinMultiplierStatus()) {
                TryFillInXPMultiplierStatus();
            }
        }

        private bool TryFillInCoinMultiplierStatus() {
            float coinMultiplier = CalendarEventManager.GetActiveMissionSetCoinMultiplier(missionSetDef.Id);
            // A multiplier of zero or less means no active coin bonus, which leaves the badge slot
            // to the XP check.
            if (coinMultiplier > 0.0f) {
                coinStatusItem.Init(Localization.Get("multiplier_text", new StringList() { coinMultiplier.ToString() } ), Localization.Get("double_coins_today"));
                coinStatusItem.gameObject.SetActive(true);
                // This countdown has no tick handler and fires only at the end, so the badges
                // switch when the coin bonus ends, for example over to an XP badge.
                SetUpEventCountdown(CalendarEventManager.GetMissionSetCoinBonusEvent(missionSetDef.Id));
                return true;
            }
            
            return false;
        }

        private bool TryFillInXPMultiplierStatus() {
            float xpMultiplier = CalendarEventManager.GetActiveMissionSetXPMultiplier(missionSetDef.Id);
            if (xpMultiplier > 0.0f) {
                xpStatusItem.Init(Localization.Get("multiplier_text", new StringList() { xpMultiplier.ToString() } ), Localization.Get("double_xp_today"));
                xpStatusItem.gameObject.SetActive(true);
                SetUpEventCountdown(CalendarEventManager.GetMissionSetXPBonusEvent(missionSetDef.Id));
                return true;
            }

            return false;
        }

        private void OnUpdateTimeLeft(object key, TimeSpan timeRemaining) {
            // Runs on each tick of the availability countdown.
            statusLabel.text = Localization.Get("time_remaining_hms", null, timeRemaining);
        }

        private void SetUpEventCountdown(CalendarEventDef calendarEventDef) {
            if (calendarEventDef == null) {
                return;
            }

            DateTime endDateTime;
            if (CalendarEntryManager.TryGetEndDateTime(calendarEventDef.CalendarEntryId, out endDateTime)) {
                // A fresh object serves as the key, because this item already keys the
                // availability countdown.
                countdownStatusKey = new object();
                CountdownController.CreateCountdown(countdownStatusKey, endDateTime, null, OnOutOfTimeForEvent);
            }
        }

        /// <summary>
        /// When a bonus ends, the badges are recomputed so that any other bonus still active is
        /// shown.
        /// </summary>
        private void OnOutOfTimeForEvent(object key) {
            UpdateEventStatus();
        }

        /// <summary>
        /// When availability ends, the owner is asked to remove this row. After Dispose has cleared
        /// the callback, nothing happens.
        /// </summary>
        private void OnOutOfTimeForActive(object key) {
            if (removeCallback != null) {
                removeCallback(this);
            }
        }
        
        /// <summary>
        /// Hands this item to the owner's selection callback.
        /// </summary>
        public virtual void OnClick() {
            Core.Logger.Log(LOG_CATEGORY, "Clicked");
            
            if (setSelectedCallback != null) {
                setSelectedCallback(this);
            }
        }
        
        private void OnMissionSelected(MissionScrollItem missionItem) {
            if (missionSelectedCallback != null) {
                missionSelectedCallback(missionItem.MissionDef);
            }
        }
        
        public MissionSetDef MissionSetDef {
            get { return missionSetDef; }
        }
        
        public bool NeedsToLoadImages {
            get { return needsToLoadImages; }
        }
        
        /// <summary>
        /// Prefab path used for each mission row. It is virtual so subclasses can supply a
        /// different row prefab.
        /// </summary>
        public virtual string ScrollItemPath {
            get { return "UI/MissionSelectUI/MissionScrollItem"; }
        }
    }
}
