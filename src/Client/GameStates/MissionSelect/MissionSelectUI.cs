/*
 * Shows the player's available mission sets for one mission-set type at a time and keeps the
 * scroll position, tab bar and item images in step with the selection. Init picks the starting
 * type and set, RefreshItems rebuilds the scroll items, and SelectActiveMissionSet or
 * SelectMissionSet scrolls the list to the chosen item. Scrolling and every rebuild trigger lazy
 * image loading for the items that overlap the viewport. A countdown rebuilds the list when the
 * next calendar-gated set opens. Dispose tears down the countdown, the items, the scroll listener
 * and the event icon sprite.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using static Core.SpriteManager;
using UnityEngine.UI;
using System;
using Poker.Client.UI;
using TMPro;
using Poker.Shared.DataModel;
using Poker.Client.GameStates.Store;
using Poker.Shared.Managers;
using Poker.Client.GameStates.Overlay;
using Poker.Client.FTUE;

namespace Poker.Client.GameStates.MissionSelect
{
    public class MissionSelectUI : BaseGameStateUI<MissionSelectState>
    {
        public delegate void BackClickedHandler();
        public event BackClickedHandler BackClicked;

        public const string LOG_CATEGORY = "Mission Select UI";

        /// <summary>
        /// World-space gap kept between the top of the viewport and the top of the item scrolled
        /// into view in SelectMissionSetItem.
        /// </summary>
        private const float SCROLL_CONTAINER_OFFSET = 1f;

        private MissionSetDef.MissionSetTypes currentMissionSetType;
        private List<MissionSetScrollItem> scrollItems = new List<MissionSetScrollItem>();
        /// <summary>
        /// Holds the set last shown on each tab so OnClickTab can restore it. All three types are
        /// pre-seeded with null, so the indexer lookup in OnClickTab never throws for these keys.
        /// </summary>
        private Dictionary<MissionSetDef.MissionSetTypes, MissionSetDef> lastViewedMissionSetMap = new Dictionary<MissionSetDef.MissionSetTypes, MissionSetDef>
        {
            {MissionSetDef.MissionSetTypes.Normal, null},
            {MissionSetDef.MissionSetTypes.SpecialOps, null},
            {MissionSetDef.MissionSetTypes.SpecialEvent, null}
        };

        private MissionDef lastPlayedMissionDef;
        private RectTransform scrollContentRectTransform;
        private DALVEROScrollRect scrollRect;
        /// <summary>
        /// The item currently drawn as selected. It is deselected before each new selection and
        /// cleared in DestroyItems, so it never points at a destroyed item after a rebuild.
        /// </summary>
        private MissionSetScrollItem activeScrollItem;
        private MissionSetDef activeMissionSetDef;

        private UITabViewWithIndicator normalTabView;
        private UITabViewWithIndicator eventTabView;
        /// <summary>
        /// Either normalTabView or eventTabView, chosen by UpdateTabs depending on whether a
        /// special event set is active. Tab indices are cast straight to and from MissionSetTypes,
        /// so tab order must match the enum values.
        /// </summary>
        private UITabViewWithIndicator activeTabView;

        private Image eventIconImage;

        /// <summary>
        /// Together with preselectedMissionId, makes OnVisible open the mission's dialog without
        /// user input.
        /// </summary>
        private bool autopopDialog = false;
        private string preselectedMissionId;

        private Transform cachedTransform;

        /// <summary>
        /// Held so Dispose can free the event icon sprite it requested.
        /// </summary>
        private SpriteProxy eventIconSpriteProxy;

        public string ScrollItemPath
        {
            // Read on every instantiation in RefreshItems, so currentMissionSetType must be set
            // before the list is rebuilt.
            get { return currentMissionSetType == MissionSetDef.MissionSetTypes.SpecialEvent ? "UI/MissionSelectUI/EventMissionSelectScrollItem" : "UI/MissionSelectUI/MissionSelectScrollItem"; }
        }

        private void Awake()
        {
            InitCamera();
        }

        /// <summary>
        /// A requested SpecialEvent type falls back to Normal when no event set is running. A
        /// preselected mission is honoured only if CanSelectMission passes. Otherwise
        /// FindActiveMissionSetDef chooses the type and set. In both paths UpdateTabs runs before
        /// the tab is set, so activeTabView is assigned.
        /// </summary>
        public void Init(MissionDef lastPlayedMissionDef, MissionSetDef.MissionSetTypes missionType, string missionId = null, bool popDialogImmediately = false)
        {
            this.lastPlayedMissionDef = lastPlayedMissionDef;
            this.autopopDialog = popDialogImmediately;
            this.preselectedMissionId = missionId;

            cachedTransform = transform;

            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/TitleBar/Title/TitleText").text = Localization.Get("mission_select");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/Tabs/Tab1/Text").text = Localization.Get("normal");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/Tabs/Tab2/Text").text = Localization.Get("spec_ops");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/EventTabs/Tab1/Text").text = Localization.Get("normal");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/EventTabs/Tab2/Text").text = Localization.Get("spec_ops");
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Navigation/EventTabs/Tab3/Text").text = Localization.Get("event");
            normalTabView = GameObjectUtils.FindChildComponent<UITabViewWithIndicator>(cachedTransform, "Navigation/Tabs");
            eventTabView = GameObjectUtils.FindChildComponent<UITabViewWithIndicator>(cachedTransform, "Navigation/EventTabs");
            eventIconImage = GameObjectUtils.FindChildComponent<Image>(eventTabView.transform, "Tab3/EventIcon/Icon");

            eventIconImage.sprite = null;
            eventIconImage.enabled = false;

            scrollContentRectTransform = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content");
            scrollRect = GameObjectUtils.FindChildComponent<DALVEROScrollRect>(cachedTransform, "Content/ScrollView");
            scrollRect.onValueChanged.AddListener(OnScrollRectMoved);

            // The event tab does not exist without an active event set, so the request is
            // redirected and the mission id dropped.
            if (missionType == MissionSetDef.MissionSetTypes.SpecialEvent && MissionManager.GetActiveSpecialEventMissionSet() == null)
            {
                missionType = MissionSetDef.MissionSetTypes.Normal;
                missionId = null;
            }

            MissionDef missionDef = null;
            if (missionId != null)
            {
                missionDef = MissionManager.FindMissionDef(missionId);
            }

            UpdateTabs();

            if (missionDef != null && CanSelectMission(missionDef))
            {
                // activeMissionSetDef is still null here, so the toggle in SelectMissionSet
                // selects the mission's set rather than clearing it.
                currentMissionSetType = missionType;

                RefreshItems();
                activeTabView.SetActiveTabImmediate((int)currentMissionSetType);
                SelectMissionSet(MissionManager.FindMissionSetDef(missionDef.MissionSetId), true);
            }
            else
            {
                FindActiveMissionSetDef(missionType);
                RefreshItems();
                activeTabView.SetActiveTabImmediate((int)currentMissionSetType);
                SelectActiveMissionSet(false, true, true);
            }
        }

        private void UpdateTabs()
        {
            // A running special event swaps the two-tab bar for the three-tab bar.
            var specialEventMissionSetDef = MissionManager.GetActiveSpecialEventMissionSet();
            if (specialEventMissionSetDef != null)
            {
                normalTabView.gameObject.SetActive(false);
                eventTabView.gameObject.SetActive(true);
                activeTabView = eventTabView;
                UpdateSpecialEventIcon(specialEventMissionSetDef);
            }
            else
            {
                normalTabView.gameObject.SetActive(true);
                eventTabView.gameObject.SetActive(false);
                activeTabView = normalTabView;
            }
        }

        private void UpdateSpecialEventIcon(MissionSetDef specialEventMissionSetDef)
        {
            if (string.IsNullOrEmpty(specialEventMissionSetDef.SmallEventIconAssetKeyId))
            {
                return;
            }
            // The sprite may arrive later through OnEventIconImageLoaded. The image stays disabled
            // until a non-null sprite is delivered.
            eventIconSpriteProxy = SpriteManager.GetSprite(specialEventMissionSetDef.EventIconAssetKeyId, OnEventIconImageLoaded);
        }

        private void OnEventIconImageLoaded(SpriteProxy spriteProxy)
        {
            // The null check covers a callback that arrives after Dispose has cleared
            // eventIconImage.
            if (this.eventIconImage != null)
            {
                this.eventIconImage.sprite = spriteProxy.Sprite;
                if (this.eventIconImage.sprite != null)
                {
                    this.eventIconImage.enabled = true;
                }
            }
        }

        private void OnScrollRectMoved(Vector2 delta)
        {
            // Skips updates whose y component is effectively zero, so horizontal-only changes do
            // no overlap work.
            if(scrollItems == null || Mathf.Abs(delta.y) < float.Epsilon)
            {
                return;
            }

            UpdateScrollItemImages();
        }

        private void UpdateScrollItemImages()
        {
            if(scrollItems == null)
            {
                return;
            }

            // Only items whose world rect overlaps the viewport load images. An item whose
            // NeedsToLoadImages is already false is skipped, so each item loads at most once.
            Rect scrollRectBounds = ((RectTransform)scrollRect.transform).GetWorldRect();

            for (int i=0; i< scrollItems.Count; i++)
            {
                MissionSetScrollItem item = scrollItems[i];
                if(item.NeedsToLoadImages == false)
                {
                    continue;
                }

                if(((RectTransform)item.transform).GetWorldRect().Overlaps(scrollRectBounds))
                {
                    item.LoadImages();
                }
            }
        }

        public override void Dispose()
        {
            // The countdown is destroyed first so OnNextNewMissionAvailable cannot rebuild items
            // on a disposed screen.
            CountdownController.DestroyCountdown(this);
            DestroyItems();

            if (scrollRect != null)
            {
                scrollRect.onValueChanged.RemoveListener(OnScrollRectMoved);
                scrollRect = null;
            }

            if(eventIconImage != null)
            {
                eventIconImage.sprite = null;
                eventIconImage = null;
            }

            if(eventIconSpriteProxy != null)
            {
                SpriteManager.FreeSprite(eventIconSpriteProxy);
            }
            
            
            base.Dispose();
        }

        /// <summary>
        /// Chooses the starting set and tab. After a Normal mission, the next available mission's
        /// set wins if it is that same mission, in the same set, or the first mission of a set
        /// depending on the one just finished. Example: the last played set has 5 missions, mission
        /// 5 was played, and the next mission is index 1 of a set whose DependencyId is that set,
        /// so the new set opens. Otherwise the player returns to the set they just played.
        /// </summary>
        private void FindActiveMissionSetDef(MissionSetDef.MissionSetTypes missionType)
        {
            // find which mission set to display
            if (this.lastPlayedMissionDef != null)
            {
                if (lastPlayedMissionDef.MissionSetDef.MissionSetType == MissionSetDef.MissionSetTypes.Normal)
                {
                    var nextAvailableMission = PlayerModel.Instance.GetNextAvailableMissionDef();

                    // Normal
                    if (lastPlayedMissionDef == nextAvailableMission ||
                        nextAvailableMission.MissionSetDef == lastPlayedMissionDef.MissionSetDef ||
                        (nextAvailableMission.MissionIndex == 1 && nextAvailableMission.MissionSetDef.DependencyId == lastPlayedMissionDef.MissionSetId && lastPlayedMissionDef.MissionIndex == lastPlayedMissionDef.MissionSetDef.MissionCount))
                    {
                        activeMissionSetDef = nextAvailableMission.MissionSetDef;
                    }
                    else
                    {
                        activeMissionSetDef = lastPlayedMissionDef.MissionSetDef;
                    }
                }
                else
                {
                    activeMissionSetDef = lastPlayedMissionDef.MissionSetDef;
                }

                currentMissionSetType = activeMissionSetDef.MissionSetType;
            }
            else if (missionType == MissionSetDef.MissionSetTypes.Normal)
            {
                var nextAvailableMission = PlayerModel.Instance.GetNextAvailableMissionDef();
                activeMissionSetDef = nextAvailableMission.MissionSetDef;
                currentMissionSetType = MissionSetDef.MissionSetTypes.Normal;
            }
            else
            {
                // Non-normal types with no last-played mission leave activeMissionSetDef
                // unchanged, and the tab then selects through SelectActiveMissionSet's
                // type-specific rules.
                currentMissionSetType = missionType;
            }

            lastViewedMissionSetMap[currentMissionSetType] = activeMissionSetDef;
        }

		private void RefreshItems()
		{
		    DestroyItems();

		    DateTime now = ServerTimestampManager.Now;
            // A date 100 years ahead marks "no gated set found". It is compared against again
            // after the loop to decide whether a countdown is needed.
            DateTime nextAvailableDate = now.AddYears(100);

            List<MissionSetDef> orderedMissionSets = reverseOrderedAvailableMissions;
		    for (int i = 0, n = orderedMissionSets.Count; i < n; ++i)
			{
				MissionSetDef m = orderedMissionSets[i];

				var availabilityCalendarEventDef = CalendarEventManager.GetMissionAvailabilityEvent(m.Id);
				// A set whose calendar event is closed gets no item. Only its next future start is
				// kept, and the earliest one across all sets becomes the countdown target.
				if (availabilityCalendarEventDef != null && !availabilityCalendarEventDef.IsAvailable)
				{
				    DateTime nextCalendarStart;
				    if (CalendarEntryManager.TryGetStartDateTime(availabilityCalendarEventDef.CalendarEntryId, out nextCalendarStart))
				    {
				        if (nextCalendarStart > now && nextCalendarStart < nextAvailableDate)
				        {
				            nextAvailableDate = nextCalendarStart;
				        }
				    }

					continue;
				}

				GameObject goItem = ObjectManager.Instantiate(ScrollItemPath);
				if (goItem == null)
				{
					Logger.LogError(LOG_CATEGORY, "Unable to load mission set item gameobject");
					return;
				}

				MissionSetScrollItem item = goItem.GetComponent<MissionSetScrollItem>();
				if (item == null)
				{
                    Logger.LogError(LOG_CATEGORY, "Unable to locate mission set item component");
                    return;
				}

			    // Passes n - i as the item's number. With three sets in reversed order [C, B, A],
			    // C gets 3, B gets 2 and A gets 1. Because n counts calendar-skipped sets too,
			    // numbering stays fixed when some sets are hidden.
			    item.Init(m, n - i, OnMissionSetSelected, missionDef => OnMissionSelected(missionDef), OnRemoveMissionSet);

				item.transform.SetParent(scrollContentRectTransform, false);

				scrollItems.Add(item);
			}

            if (nextAvailableDate != now.AddYears(100))
            {
                // When the earliest gated set opens, OnNextNewMissionAvailable rebuilds the whole
                // list.
                CountdownController.CreateCountdown(this, nextAvailableDate, countdownText:null, onCompleteCallback:OnNextNewMissionAvailable);
            }

            //doing this for the "rolling in from below" effect.
            //This strangely creates the conditions for the scrollRectNew to properly roll from below.  
            scrollRect.Align(DALVEROScrollRectNew.Alignment.Bottom);

            // Loads images for the items visible immediately after the rebuild, since no scroll
            // event has fired yet.
            UpdateScrollItemImages();
        }

        public void OnVisible()
        {
            // During this tutorial step, overlay buttons, scrolling, tabs and the back button are
            // all locked so only the guided selection is possible.
            if (FTUEManager.CheckEvent("FTUE_SELECT_SECOND_MISSION"))
            {
                OverlayUI.Instance.EnableAllButtons(false);
                scrollRect.enabled = false;
                activeTabView.Enable(false);
                GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Navigation/TitleBar/BackButton").interactable = false;
            }

            foreach (MissionSetScrollItem item in scrollItems)
            {
                item.OnVisible();
            }

            // Availability is checked again here because the list may have changed between Init
            // and becoming visible.
            if (autopopDialog && !string.IsNullOrEmpty(preselectedMissionId))
            {
                var missionDef = MissionManager.FindMissionDef(preselectedMissionId);
                if (missionDef != null && CanSelectMission(missionDef))
                {
                    OnMissionSelected(missionDef, false);
                }
            }

            UpdateScrollItemImages();
        }

	    public bool BackButtonInteractable
	    {
		    // Looks the button up on every read rather than caching it.
		    get { return GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Navigation/TitleBar/BackButton").interactable; }
	    }

        #region Button Handlers
        #region Top

        private void OnNextNewMissionAvailable(object key)
        {
            RefreshItems();
        }

	    /// <summary>
	    /// A mission is selectable only if its set is unlocked for the player, its set's calendar
	    /// event (when one exists) is open, and the mission itself is available.
	    /// </summary>
	    private bool CanSelectMission(MissionDef missionDef)
	    {
		    bool isAvailable = true;
			var availabilityCalendarEventDef = CalendarEventManager.GetMissionAvailabilityEvent(missionDef.MissionSetId);
		    if (availabilityCalendarEventDef != null)
		    {
			    isAvailable = availabilityCalendarEventDef.IsAvailable;
		    }

			return PlayerModel.Instance.IsMissionSetAvailable(missionDef.MissionSetId) && isAvailable && PlayerModel.Instance.IsMissionAvailable(missionDef.Id);
	    }

		/// <summary>
		/// Selecting the set that is already active clears the selection instead, which leaves the
		/// list free to scroll. The result is stored as the tab's last-viewed set.
		/// </summary>
		private void SelectMissionSet(MissionSetDef missionSetDef, bool isInitialSelection)
		{
            if(activeMissionSetDef == missionSetDef)
            {
                activeMissionSetDef = null;
            }
            else
            {
                activeMissionSetDef = missionSetDef;
            }

			lastViewedMissionSetMap[currentMissionSetType] = activeMissionSetDef;

			SelectActiveMissionSet(true, false, isInitialSelection);
		}

		private void OnMissionSetSelected(MissionSetScrollItem scrollItem)
		{
			SelectMissionSet(scrollItem.MissionSetDef, false);
		}

		/// <summary>
		/// Has fixed rules per type. On first entry, Special Ops always scrolls to the first item.
		/// Special Event selects every item from last to first, so index 0 ends up as
		/// activeScrollItem and sets the final scroll position. Other cases select the item
		/// matching activeMissionSetDef.
		/// </summary>
		private void SelectActiveMissionSet(bool animateTransition, bool playNewAnimation, bool isInitialSelection)
	    {
			if(activeScrollItem)
			{
				activeScrollItem.Deselect();
			}

            if (scrollItems != null && scrollItems.Count > 0)
	        {
	            if (isInitialSelection && currentMissionSetType == MissionSetDef.MissionSetTypes.SpecialOps)
                {
                    SelectMissionSetItem(scrollItems[0], animateTransition, playNewAnimation);
                    return;
                }

                if (currentMissionSetType == MissionSetDef.MissionSetTypes.SpecialEvent)
                {
                    for (int i = scrollItems.Count - 1; i >= 0; i--)
                    {
                        SelectMissionSetItem(scrollItems[i], animateTransition, playNewAnimation);
                    }
                    return;
                }
            }

            // With nothing selected, the scroll rect's velocity updates are re-enabled so free
            // scrolling resumes.
            if (activeMissionSetDef == null)
            {
                scrollRect.UpdateVelocity = true;
                return;
            }

            foreach (MissionSetScrollItem item in scrollItems)
            {
                if (item.MissionSetDef == activeMissionSetDef)
                {
                    SelectMissionSetItem(item, animateTransition, playNewAnimation);
                    break;
                }
            }

            UpdateScrollItemImages();
	    }

	    /// <summary>
	    /// Scrolls the content so the item's top sits SCROLL_CONTAINER_OFFSET below the viewport
	    /// top, without lifting the content's bottom above the viewport's bottom. Example: viewport
	    /// yMin 0 and yMax 10, item top 5, content yMin -3 and height 13. Then offsetY = 10 - 1 - 5
	    /// = 4, the new content bottom would be 1 &gt; 0, so offsetY drops to 3.
	    /// </summary>
	    private void SelectMissionSetItem(MissionSetScrollItem scrollItem, bool animate, bool playNewAnimation)
		{
			activeScrollItem = scrollItem;
			scrollItem.Select(playNewAnimation, currentMissionSetType);

            // Forces layout first, so freshly instantiated items report their real rects before
            // the offsets are measured.
            Canvas.ForceUpdateCanvases();
			Rect visibleBounds = ((RectTransform) scrollRect.transform).GetWorldRect();
			Rect offsetBounds  = scrollContentRectTransform.GetWorldRect();
            RectTransform scrollItemRectTransform = (RectTransform)scrollItem.transform;
            float offsetY = visibleBounds.yMax - SCROLL_CONTAINER_OFFSET - (scrollItemRectTransform.GetWorldRect().yMax);
            
			float contentYMin = offsetBounds.yMin + offsetY;
			if(contentYMin > visibleBounds.yMin && offsetBounds.height > visibleBounds.height)
			{
				offsetY -= contentYMin - visibleBounds.yMin;
			}

            Vector3 targetContentPosition = scrollContentRectTransform.position;
			targetContentPosition.y += offsetY;

            if (animate)
			{
				TweenContent(scrollContentRectTransform.position, targetContentPosition);
			}
			else
			{
				SetContentPosition(targetContentPosition);
			}
		}

		private void TweenContent(Vector3 start, Vector3 target)
		{
			// Stops any running tween on this object so two scroll animations never fight over the
			// content position.
			iTween.Stop(gameObject);

			Hashtable hash = new Hashtable();
			hash.Add("from", start);
			hash.Add("to", target);
			hash.Add("time", 0.15f);
			hash.Add("easeType", iTween.EaseType.linear);
			// iTween invokes SetContentPosition by name on every step of the 0.15 s linear tween,
			// so that method name must not change.
			hash.Add("onupdate", "SetContentPosition");
			iTween.ValueTo(this.gameObject, hash);
        }

        private void SetContentPosition(Vector3 position)
		{
			scrollContentRectTransform.position = position;
            // Clears inertia and disables velocity tracking, so the scroll rect does not carry the
            // content away from the position set here.
            scrollRect.ClearVelocity();
            scrollRect.UpdateVelocity = false;
        }

		private void OnMissionSelected(MissionDef missionDef, bool animatePopup = true)
		{
            State.SelectMission(missionDef, animatePopup);
		}

		private void OnRemoveMissionSet(MissionSetScrollItem scrollItem)
		{
			scrollItems.Remove(scrollItem);

			// Unparenting first removes the item from the layout immediately, because
			// GameObject.Destroy only takes effect at the end of the frame.
			scrollItem.transform.SetParent(null);
			scrollItem.Dispose();

			GameObject.Destroy(scrollItem.gameObject);
		}

		private void DestroyItems()
		{
			activeScrollItem = null;

			foreach(var item in scrollItems)
			{
				item.Dispose();
			}

			scrollItems.Clear();

            // Items are disposed before their GameObjects are destroyed, and every child of the
            // content is removed, including any not tracked in scrollItems.
            GameObjectUtils.DestroyAllChildren(scrollContentRectTransform.gameObject);


            //doing this for the "rolling in from below" effect.
            //This strangely creates the conditions for the scrollRectNew to properly roll from below.  
            scrollRect.Align(DALVEROScrollRectNew.Alignment.Bottom);
        }
        #endregion

        #region Mission Pager Buttons and Actions
        
        public void OnClickTab(int index)
        {
            var missionSetType = (MissionSetDef.MissionSetTypes)index;
            if (missionSetType == currentMissionSetType)
                return;

            // Restores the set last viewed on this tab. isInitialSelection is passed as true so
            // the per-type entry rules of SelectActiveMissionSet apply.
            currentMissionSetType = missionSetType;
            activeMissionSetDef = lastViewedMissionSetMap[currentMissionSetType];

            RefreshItems();
            SelectActiveMissionSet(false, false, true);

            if(currentMissionSetType == MissionSetDef.MissionSetTypes.SpecialOps && FTUEManager.CheckEvent("SPEC_OPS_DIALOG"))
            {
                // Marked complete before showing, so later Special Ops clicks never queue the
                // popup again. It is shown after a 0.5 s delay.
                FTUEManager.MarkFTUEEventComplete("SPEC_OPS_DIALOG");
                FTUEEvent ftueEvent = FTUEManager.FindEvent("SPEC_OPS_DIALOG");
                float delay = 0.5f;
                DelayedCallController.DelayCall(delay, () =>
                {
                    OverlayUI.Instance.ShowFTUEPopup(ftueEvent);
                });
            }
        }
        #endregion
        #region Bottom Buttons

        public void OnClickBack()
        {
            if (BackClicked != null)
                BackClicked();
        }

        #endregion
        #endregion

        #region Data Collection

	    /// <summary>
	    /// Builds a new list on every read. It holds the current type's sets that the player has
	    /// unlocked, in reverse of the order MissionManager returns them, and still includes
	    /// calendar-closed sets, which RefreshItems filters out.
	    /// </summary>
	    private List<MissionSetDef> reverseOrderedAvailableMissions
	    {
		    get
		    {
				List<MissionSetDef> missionSetDefs = MissionManager.GetMissionSets(currentMissionSetType);
				List<MissionSetDef> reverseOrderedAvailableMissionSets = new List<MissionSetDef>();
                
				for (int i = missionSetDefs.Count - 1; i >= 0; i--)
				{
					if (PlayerModel.Instance.IsMissionSetAvailable(missionSetDefs[i].Id))
					{
						reverseOrderedAvailableMissionSets.Add(missionSetDefs[i]);
					}
				}

                return reverseOrderedAvailableMissionSets;
            }
	    }

        #endregion
    }
}
