/*
 * Lists the player's units that can be promoted, using two tabs: one for units that are ready and
 * one for units still missing requirements. Units are laid out five to a row in a virtualized
 * scroller, which calls InitializeCardRow for each visible row. Card clicks bubble up from
 * container to row to this view, which raises PromoteEvent. Changing the sort shrinks every cached
 * card, rebuilds the lists and then grows the cards back, with input blocked in between. Two
 * static fields keep the selected tab across view instances, so leaving through a card click and
 * coming back restores that tab. On the first visit, a tutorial popup is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared;
using Poker.Shared.DataModel;
using TMPro;
using UnityEngine;

namespace Poker.Client.GameStates.UnitManagement
{
    public class PromoteAllUnitsView : BaseUnitManagementView
    {
        /// <summary>
        /// Row width shared with PromoteAllViewCardRow, which builds exactly this many containers
        /// per row.
        /// </summary>
        public const int CARDS_PER_ROW = 5;

        public event Action<PlayerUnitVO> PromoteEvent;

        public enum PromoteTabTypes
        {
            CanPromote,
            MissingRequirements
        }

        private enum States
        {
            Off,
            View
        }

        private enum Animations
        {
            IdleOff,
            IdleDefault
        }

        public override FTUEHelpMenuDef.Locations HelpMenuLocation
        {
            get { return FTUEHelpMenuDef.Locations.Promotion; }
        }

        private States currentState = States.Off;
        private Animations currentAnimation = Animations.IdleOff;

        private DALVEROOptimizedScrollRect scroller;

        private PlayerUnitVO.List currentlyDisplayedUnits;
        private PlayerUnitVO.List promotableUnits;
        private PlayerUnitVO.List promotableUnitsMissingRequirements;

        private TextMeshProUGUI sortBtnLabel;
        protected GameObject sortFilterGO;

        private GameObject emptyNotif;

        private UITabViewWithIndicator tabView;
        private PromoteTabTypes currentSelectedTabType;

        /// <summary>
        /// Per instance, so only the first list rebuild after creation forces the tab selection.
        /// </summary>
        private bool setPromotionTabImmediately = true;
        /// <summary>
        /// Static so it outlives this view. It is set when a card click leaves for promotion, and
        /// Init clears it.
        /// </summary>
        private static bool promotionCardClicked;
        /// <summary>
        /// Tab index saved on a card click, or -1 when no tab should be restored. It is static so
        /// the next instance can read it.
        /// </summary>
        private static int lastTabDuringCardClick = -1;

        private int ScrollerItemCount
        {
            get
            {
                if(currentlyDisplayedUnits == null)
                {
                    return 0;
                }
                // Number of scroller rows, rounded up so a partial row still counts. For example,
                // 12 units give 12/5 = 2.4, so 3 rows; 0 units give 0 rows.
                return Mathf.CeilToInt(currentlyDisplayedUnits.Count / (float)CARDS_PER_ROW);
            }
        }

        public void Init(PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager cardDragManager)
        {
            base.Init(playerCompanyEditVO);
            
            promotionCardClicked = false;

            sortBtnLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "TopBar/SortButton/SortLabels/Value");
            sortFilterGO = content.FindChild("TopBar/SortButton/FilterIcon").gameObject;

            emptyNotif = content.FindChild("ScrollerContainer/PromoteAllViewEmptyScrollerNotif").gameObject;

            helpButtonAnimator = GameObjectUtils.FindChildComponent<Animator>(content, "Navigation/HelpButton");
            tabView = GameObjectUtils.FindChildComponent<UITabViewWithIndicator>(content, "Tabs");

            scroller = GameObjectUtils.FindChildComponent<DALVEROOptimizedScrollRect>(content, "ScrollerContainer/Scroller");
            // The scroller starts empty; UpdateView later gives it the real row count.
            scroller.Initialize(0, 0);

            // The event is marked complete as soon as the tutorial starts, so it runs only on the
            // first visit.
            if (FTUEManager.CheckEvent("FTUE_FIRST_VISIT_PROMOTION", false))
            {
                BeginPromotionFTUE();
            }
        }

        /// <summary>
        /// resetScroller jumps the list back and aligns it; rebuildUnitLists fetches both lists
        /// again from the edit data. Switching tabs passes false, because both lists are already
        /// loaded.
        /// </summary>
        public void UpdateView(bool resetScroller, bool rebuildUnitLists)
        {
            base.UpdateView();

            if(rebuildUnitLists)
            {
                promotableUnits = playerCompanyEditVO.GetPromotableUnits();
                promotableUnitsMissingRequirements = playerCompanyEditVO.GetPromotableUnitsMissingPromotionRequirements();

                if (setPromotionTabImmediately)
                {
                    // A saved tab from an earlier card click wins over the default "ready to
                    // promote" tab.
                    if (lastTabDuringCardClick != -1)
                    {
                        currentSelectedTabType = (PromoteTabTypes) lastTabDuringCardClick;
                    }
                    else
                    {
                        currentSelectedTabType = PromoteTabTypes.CanPromote;
                    }
                    tabView.SetActiveTabImmediate((int)currentSelectedTabType);
                    // Only the first rebuild sets the tab without animation; later tab changes
                    // come from OnClickTab.
                    setPromotionTabImmediately = false;
                }
            }
            
            // The displayed list must be chosen before the scroller is told its row count, since
            // ScrollerItemCount reads it.
            UpdateCurrentlyDisplayedUnits();
            UpdateSortLabel();
            scroller.UpdateWindow(ScrollerItemCount, resetScroller);

            if(resetScroller)
            {
                scroller.Align(DALVEROScrollRectNew.Alignment.Bottom);
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;

            if (scroller != null)
            {
                scroller.Dispose();
                scroller = null;
            }

            // When this view is left for any reason other than a card click, the saved tab is
            // cleared, so the next visit opens on the default tab.
            if (!promotionCardClicked)
            {
                lastTabDuringCardClick = -1;
            }
        }

        private void BeginPromotionFTUE()
        {
            // Input is blocked until one of the popup callbacks turns the raycasters back on.
            OverlayUI.EnableGraphicRaycasters(false);
            // The popup opens after a 0.25 s delay.
            DelayedCallController.DelayCall(0.25f, () => 
            {
                // The close and alternate callbacks both restore input and play the help attention
                // animation; the middle callback opens the help menu instead.
                OverlayUI.Instance.ShowFTUEPopup(FTUEManager.FindEvent("FTUE_FIRST_VISIT_PROMOTION"), OnFTUEComplete, OnFTUECompleteShowHelp, OnFTUEComplete);
            });
            FTUEManager.MarkFTUEEventComplete("FTUE_FIRST_VISIT_PROMOTION");
        }

        private void OnFTUEComplete(BasePopupState popupState)
        {
            OverlayUI.EnableGraphicRaycasters(true);

            PlayHelpAttentionAnimation();
        }
        
        private void OnFTUECompleteShowHelp(BasePopupState popupState)
        {
            ShowHelpMenu();

            OverlayUI.EnableGraphicRaycasters(true);
        }

        /// <summary>
        /// Called by the scroller for each visible row. Row index 2 covers cards 10 to 14; with 12
        /// units, slots 12 to 14 get no unit and are shown empty.
        /// </summary>
        public void InitializeCardRow(IFRGOptimizedScrollRectItem cardRowItem, int index, bool reset)
        {
            PromoteAllViewCardRow promoteAllViewCardRow = cardRowItem as PromoteAllViewCardRow;
            if(promoteAllViewCardRow == null)
            {
                return;
            }

            int cardStartIndex = index * CARDS_PER_ROW;
            int cardEndIndex = cardStartIndex + CARDS_PER_ROW - 1;
            // Reference check: the row is marked promotable only while the "ready" list is on
            // screen.
            bool isPromotable = currentlyDisplayedUnits == promotableUnits;
            promoteAllViewCardRow.Initialize(playerCompanyEditVO, currentlyDisplayedUnits, cardStartIndex, cardEndIndex, isPromotable, reset);
            // Rows are recycled, so the handler is removed before it is added again. This keeps
            // exactly one subscription per row.
            promoteAllViewCardRow.CardClickedEvent -= OnCardClicked;
            promoteAllViewCardRow.CardClickedEvent += OnCardClicked;
        }

        private void OnCardClicked(PromoteAllViewCardContainer cardContainer)
        {
            if(cardContainer.PlayerUnitVO == null)
            {
                return;
            }
            UpdateNewUnitState();

            if (PromoteEvent != null)
            {
                AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
                
                GameStateController.Instance.Overlay.ShowTopHUD();

                // Saving the tab together with the clicked flag makes Dispose keep the tab, and
                // the next instance reopens on it.
                lastTabDuringCardClick = (int) currentSelectedTabType;
                promotionCardClicked = true;

                PromoteEvent(cardContainer.PlayerUnitVO);
            }
        }

        private void UpdateNewUnitState()
        {
            foreach (IFRGOptimizedScrollRectItem scrollContainer in scroller.CachedItems)
            {
                PromoteAllViewCardRow cardRow = scrollContainer as PromoteAllViewCardRow;
                if(cardRow == null)
                {
                    continue;
                }
                cardRow.UpdateNewUnitState();
            }
        }

        private void UpdateCurrentlyDisplayedUnits()
        {
            // Returns the stored list as-is, with no copy. The empty notice shows when the chosen
            // tab has no units.
            currentlyDisplayedUnits = (currentSelectedTabType == PromoteTabTypes.CanPromote) ? promotableUnits : promotableUnitsMissingRequirements;
            emptyNotif.SetActive(currentlyDisplayedUnits.Count == 0);
        }

        public void OnClickTab(int index)
        {
            PromoteTabTypes newTabType = (PromoteTabTypes) index;
            // Clicking the tab that is already active does nothing, so the scroll position is
            // kept.
            if(newTabType == currentSelectedTabType)
            {
                return;
            }

            currentSelectedTabType = newTabType;

            // A tab switch resets the scroller but reuses the lists that are already loaded.
            UpdateView(true, false);
        }

        public override void Show()
        {
            if(currentState != States.Off)
            {
                return;
            }

            base.Show();
            currentState = States.View;

            // Sort changes are only listened to while the view is shown; Hide and Dispose
            // unsubscribe.
            playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;
        }

        public override void Hide()
        {
            if(currentState == States.Off)
            {
                return;
            }

            playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;

            base.Hide();
            currentState = States.Off;
        }

        public void OnClickedSort()
        {
            PopupStateMachine stateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI overlay = OverlayUI.Instance;

            Hashtable data = new Hashtable();
            data.Add("unitSortData", playerCompanyEditVO.SortData);
            // The popup calls OnSortClosed when it closes. That dispatches the sort change, which
            // reaches both this view and every subscribed card container.
            data.Add("closedCallback", (Action)OnSortClosed);

            stateMachine.PushState(new UnitSortSelectorPopupState(overlay, data));
        }

        private void OnSortClosed()
        {
            playerCompanyEditVO.SortData.DispatchChangedEvent();
        }

        private void OnSortChanged()
        {
            // All raycasters stay off from the start of the shrink until the grow completes, so no
            // clicks land on cards in the middle of the animation.
            OverlayUI.EnableAllGraphicRaycasters(false);
            AnimateShrinkingContainers(() =>
            {
                for (int i = 0; i < scroller.CachedItems.Count; i++)
                {
                    PromoteAllViewCardRow cardRow = scroller.CachedItems[i] as PromoteAllViewCardRow;
                    if (cardRow == null)
                    {
                        continue;
                    }

                    for (int c = 0; c < cardRow.CardContainers.Count; c++)
                    {
                        PromoteAllViewCardContainer cardContainer = cardRow.CardContainers[c];
                        if (cardContainer != null)
                        {
                            // This runs while the cards are shrunk, before the lists are rebuilt
                            // and the rows are initialized again with the new order.
                            cardContainer.Card.InitUnitSprite(false);
                        }
                    }
                }

                // Sorting changes the order, so both lists are fetched again and the scroller is
                // reset to its aligned position.
                UpdateView(true, true);

                AnimateGrowingContainers(() => OverlayUI.EnableAllGraphicRaycasters(true));
            });
        }

        private void AnimateShrinkingContainers(Action complete)
        {
            // With no cached rows no animation will call back, so completion is invoked right away
            // to keep the sequence going.
            if (scroller.CachedItems.Count == 0)
            {
                if (complete != null)
                {
                    complete();
                }
                return;
            }

            // Each row starts 0.01 s after the previous one, so row 3 begins its shrink at 0.03 s.
            float timeBetweenRows = 0.01f;
            for (int i = 0; i < scroller.CachedItems.Count; i++)
            {
                PromoteAllViewCardRow cardRow = scroller.CachedItems[i] as PromoteAllViewCardRow;
                if (cardRow == null)
                {
                    continue;
                }

                for (int c = 0; c < cardRow.CardContainers.Count; c++)
                {
                    PromoteAllViewCardContainer cardContainer = cardRow.CardContainers[c];
                    // The callback is passed only to the last populated container of the last
                    // cached row, so it fires once. For example, if the last row holds two units,
                    // container 1 gets it because container 2 has no unit.
                    bool hasValidUnit = (i == scroller.CachedItems.Count - 1) &&
                                        (c == 0 || cardContainer.PlayerUnitVO != null) &&
                                        (c == cardRow.CardContainers.Count - 1 || cardRow.CardContainers[c + 1].PlayerUnitVO == null);
                    Action onComplete = hasValidUnit ? complete : null;
                    cardContainer.ShowShrink(onComplete, i * timeBetweenRows);
                }
            }
        }

        private void AnimateGrowingContainers(Action complete)
        {
            if (scroller.CachedItems.Count == 0)
            {
                if (complete != null)
                {
                    complete();
                }
                return;
            }
            float timeBetweenRows = 0.01f;
            for (int i = 0; i < scroller.CachedItems.Count; i++)
            {
                PromoteAllViewCardRow cardRow = scroller.CachedItems[i] as PromoteAllViewCardRow;
                if (cardRow == null)
                {
                    continue;
                }
                
                for (int c = 0; c < cardRow.CardContainers.Count; c++)
                {
                    PromoteAllViewCardContainer cardContainer = cardRow.CardContainers[c];
                    // Same single-callback rule as the shrink: only the final populated container
                    // of the last row restores input.
                    bool hasValidUnit = (i == scroller.CachedItems.Count - 1) && 
                                        (c == 0 || cardContainer.PlayerUnitVO != null) &&
                                        (c == cardRow.CardContainers.Count - 1 || cardRow.CardContainers[c + 1].PlayerUnitVO == null);
                    Action onComplete = hasValidUnit ? complete : null;
                    cardContainer.ShowGrow(onComplete, i * timeBetweenRows);
                }
            }
        }

        private void UpdateSortLabel()
        {
            if (sortBtnLabel != null && playerCompanyEditVO != null)
            {
                sortBtnLabel.text = PlayerCompanyEditVO.GetSortTypeString(playerCompanyEditVO.SortData.ActiveSortType);
            }

            // The filter icon is toggled only when its active state differs from the filtering
            // flag.
            if (sortFilterGO != null && sortFilterGO.activeSelf != playerCompanyEditVO.SortData.IsFiltering)
            {
                sortFilterGO.SetActive(playerCompanyEditVO.SortData.IsFiltering);
            }
        }

        protected override void EnterComplete()
        {
            base.EnterComplete();
            // Scroller velocity updates turn on only once the enter transition has finished.
            scroller.UpdateVelocity = true;

            PlayAnimation(Animations.IdleDefault);
        }

        protected override void ExitComplete()
        {
            base.ExitComplete();

            PlayAnimation(Animations.IdleOff);
        }

        private void PlayAnimation(Animations newAnimation)
        {
            // Replaying the current state is skipped, so an idle loop is not restarted from frame
            // 0.
            if(newAnimation == currentAnimation)
            {
                return;
            }

            viewAnimator.Play(newAnimation.ToString(), 0, 0f);
            currentAnimation = newAnimation;
        }
    }
}
