/*
 * Shows every unit the player owns as a scrolling grid of five-card rows, and moves between
 * hidden, browsing and selling states. playerCompanyEditVO supplies the sorted and filtered unit
 * list, which UpdateView copies into currentUnits; the scroller is told how many rows that makes,
 * and InitializeCardRow maps each row to its slice of the list. Card clicks go to OnCardClicked,
 * which opens the quick view while browsing or toggles a unit's sale selection in sell mode. A
 * sort or filter change shrinks the visible cards, rebuilds the list and grows them back. A
 * confirmed sale raises SellUnitsEvent, and ShowSellEffects later animates the sold cards before
 * refreshing. Init must run before anything else, and Show subscribes to sort changes that Hide
 * and Dispose remove.
 */
namespace Poker.Client.GameStates.UnitManagement
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections;
    using System.Collections.Generic;
    using System;
    using Core;
    using TMPro;
    using Poker.Shared.DataModel;
    using Client.Audio;
    using Client.FTUE;
    using Client.GameStates.Overlay;
    using Client.UI;
    using Poker.Shared.Managers;

    public class AllUnitsView : BaseUnitManagementView
    {
        /// <summary>
        /// Raised by Sell once the player confirms; the chosen units sit in
        /// playerCompanyEditVO.SellUnits, the same list ShowSellEffects later consumes.
        /// </summary>
        public event Action SellUnitsEvent;

        /// <summary>
        /// Row r holds the units at indices r*5 through r*5+4 of currentUnits, so row 2 covers
        /// units 10 to 14.
        /// </summary>
        public const int CARDS_PER_ROW = 5;

        /// <summary>
        /// Sell can only be entered from View; see ChangeState.
        /// </summary>
        enum States
        {
            Off,
            View,
            Sell,
        }

        /// <summary>
        /// Member names are passed by ToString to the animator, so they must match the animator's
        /// state names.
        /// </summary>
        enum Animations
        {
            IdleOff,
            IdleDefault,
            ShowSellMode,
            IdleSellMode,
            HideSellMode,
        }

        private States currentState = States.Off;
        /// <summary>
        /// Starts at the enum's default, IdleOff, so a first request for IdleOff is skipped by
        /// PlayAnimation.
        /// </summary>
        private Animations currentAnimation;

        /// <summary>
        /// Only the rows currently built are in CachedItems; every loop over rows in this class
        /// touches just those.
        /// </summary>
        private DALVEROOptimizedScrollRect scroller;

        /// <summary>
        /// Sorted, filtered units; row slices and quick view indices both refer to positions in
        /// this list.
        /// </summary>
        private PlayerUnitVO.List currentUnits;

        /// <summary>
        /// A belongs to the edit-inventory button group and B to the sell-mode group;
        /// UpdateSortLabel gives both the same text.
        /// </summary>
        private TextMeshProUGUI sortLabelA;
        private TextMeshProUGUI sortLabelB;

        protected GameObject sortFilterGOA;
        protected GameObject sortFilterGOB;

        private TextMeshProUGUI costLabel;
        private TextMeshProUGUI capacityLabel;
        private Button sellButton;

        private UICardDragManager cardDragManager;

        /// <summary>
        /// Last InventoryLimit seen, so Update only redraws the capacity label when the limit
        /// changes.
        /// </summary>
        private int previousCapacityValue;
        /// <summary>
        /// Set by UpdateCapacityValue and handed to every row as it is initialized.
        /// </summary>
        private bool inventoryOverCapacity;
        private Toggle maxLevelToggle;
        private Toggle allPromoMaterialsCollectedToggle;

        private QuickViewCardHighlightEffect quickViewCardHighlightEffect;

        /// <summary>
        /// Must run before Show or UpdateView, because it caches the scroller and labels those use;
        /// every child is found by hierarchy path, so renaming objects in the prefab breaks these
        /// lookups.
        /// </summary>
        public void Init(PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager cardDragManager)
        {
            base.Init(playerCompanyEditVO);
            this.cardDragManager = cardDragManager;

            sortLabelA = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "EditInventoryButtons/SortButton/SortLabels/Value");
            sortLabelB = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "SellModeButtons/SortButton/SortLabels/Value");
            sortFilterGOA = content.transform.FindChild("EditInventoryButtons/SortButton/FilterIcon").gameObject;
            sortFilterGOB = content.transform.FindChild("SellModeButtons/SortButton/FilterIcon").gameObject;
            costLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "SellModeButtons/SellButton/Value");

            sellButton = GameObjectUtils.FindChildComponent<Button>(content, "SellModeButtons/SellButton");

            capacityLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "Capacity/Value");

            helpButtonAnimator = GameObjectUtils.FindChildComponent<Animator>(transform, "Content/Navigation/HelpButton");
            maxLevelToggle = GameObjectUtils.FindChildComponent<Toggle>(content, "EditInventoryButtons/ToggleMaxLevel");
            allPromoMaterialsCollectedToggle = GameObjectUtils.FindChildComponent<Toggle>(content, "EditInventoryButtons/ToggleRequirements");

            scroller = GameObjectUtils.FindChildComponent<DALVEROOptimizedScrollRect>(content, "ScrollerContainer/Scroller");
            scroller.Initialize();
            scroller.ForceRecenterIndex = 2;

            quickViewCardHighlightEffect = content.gameObject.GetComponent<QuickViewCardHighlightEffect>();
        }

        /// <summary>
        /// Polled every frame, but it only reacts to a changed inventory limit; a change in unit
        /// count alone is picked up by UpdateView or ShowSellEffects instead.
        /// </summary>
        public void Update()
        {
            if(previousCapacityValue != PlayerModel.Instance.InventoryLimit)
            {
                UpdateCapacityValue();
            }
        }

        /// <summary>
        /// Rebuilds the unit list and capacity before telling the scroller the new row count, so
        /// rows built by that call read fresh data.
        /// </summary>
        public void UpdateView(bool reset)
        {
            base.UpdateView();
            currentUnits = playerCompanyEditVO.GetAllUnitsSorted();
            UpdateCapacityValue();
            scroller.UpdateWindow(ScrollerItemCount, reset);

            // A reset also snaps the scroll position to the bottom alignment.
            if (reset)
            {
                scroller.Align(DALVEROScrollRectNew.Alignment.Bottom);
            }

            UpdateSortLabel();
        }

        /// <summary>
        /// Unsubscribing again is harmless when Hide already did, since removing an absent handler
        /// does nothing.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            quickViewCardHighlightEffect.StopPulseEffect();
            playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;

            if(scroller != null)
            {
                scroller.Dispose();
                scroller = null;
            }
        }

        /// <summary>
        /// For index 3 this passes units 15 to 19; the last row's range can run past the end of
        /// currentUnits when the count is not a multiple of five.
        /// </summary>
        public void InitializeCardRow(IFRGOptimizedScrollRectItem cardRowItem, int index, bool reset)
        {
            AllViewCardRow cardRow = cardRowItem as AllViewCardRow;

            if(cardRow == null)
            {
                return;
            }

            int firstUnitIndex = index * CARDS_PER_ROW;
            int lastUnitIndex = firstUnitIndex + CARDS_PER_ROW - 1;

            cardRow.Initialize(playerCompanyEditVO, currentUnits, firstUnitIndex, lastUnitIndex, reset, inventoryOverCapacity);
            // Removing before adding keeps a recycled row from calling OnCardClicked twice per
            // click.
            cardRow.CardClickedEvent -= OnCardClicked;
            cardRow.CardClickedEvent += OnCardClicked;
        }

        /// <summary>
        /// Empty slots are ignored; in sell mode an unsellable card gets a popup explaining why,
        /// with every refusal other than a non-sellable definition reported as equipped.
        /// </summary>
        private void OnCardClicked(AllViewCardContainer cardContainer)
        {
            if(cardContainer.PlayerUnitVO == null)
            {
                return;
            }

            if(currentState == States.Sell)
            {
                if(playerCompanyEditVO.CanSell(cardContainer.PlayerUnitVO))
                {
                    playerCompanyEditVO.ToggleSellState(cardContainer.PlayerUnitVO);
                    UpdateSellingState();
                }
                else if(!cardContainer.PlayerUnitVO.PlayerUnitDef.Sellable)
                {
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("sell_not_sellable"), Localization.Get("ok"));
                }
                else
                {
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("sell_equipped"), Localization.Get("ok"));
                }
            }
            else
            {
                ShowQuickViewPopup(cardContainer.PlayerUnitVO);
                UpdateNewUnitState();
            }
        }

        /// <summary>
        /// Opens the quick view on a unit only if it is in currentUnits, passing the whole list so
        /// the popup can page through it; pushRestoreState is false when Show reopens a popup that
        /// already has a restore entry, so the stack is not doubled.
        /// </summary>
        private void ShowQuickViewPopup(PlayerUnitVO playerUnitVO, bool pushRestoreState = true)
        {
            if(playerUnitVO == null || currentUnits == null || currentUnits.Count == 0)
            {
                return;
            }

            int unitVOIndex = currentUnits.IndexOf(playerUnitVO);

            if(unitVOIndex == -1)
            {
                return;
            }

            if(pushRestoreState)
            {
                QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, QuickViewPopup.UnitLocations.INVALID, -1));
            }

            OverlayUI.Instance.PopupStateMachine.PushState(new QuickViewPopupState(OverlayUI.Instance, new Hashtable()
                {
                    { "playerUnitVOs", currentUnits },
                    { "initialUnitVOIndex", unitVOIndex },
                    { "unitManagementUI", State.UnitManagementUI },
                    { "playerCompanyEditVO", playerCompanyEditVO },
                    { "popupClosedCallback", new Action<PlayerUnitVO>(OnQuickViewPopupClosed) },
                    { "unitChangedCallback", new Action<PlayerUnitVO, int>(OnQuickViewUnitChanged) },
                }));

            // Scrolls the grid so the row holding this unit sits in view behind the popup.
            scroller.CenterScrollerItem(unitVOIndex, CARDS_PER_ROW, 1);
        }

        /// <summary>
        /// Pulses the card only if its row is currently built, then drops the restore entry pushed
        /// when the popup opened.
        /// </summary>
        private void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
        {
            GameObject containerGameObject = GetContainerGameObjectFromPlayerUnitVO(playerUnitVO);

            if(containerGameObject != null)
            {
                quickViewCardHighlightEffect.PlayPulseEffect(containerGameObject);
            }

            if(QuickViewPopup.RestoreStates.Count > 0)
            {
                QuickViewPopup.RestoreStates.Pop();
            }

            scroller.UpdateWindow();
        }

        /// <summary>
        /// Keeps the grid following the popup as the player pages, and rewrites the top restore
        /// entry so a later Show reopens the last unit viewed.
        /// </summary>
        private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
        {
            int unitVOIndex = currentUnits.IndexOf(playerUnitVO);
            scroller.CenterScrollerItem(unitVOIndex, CARDS_PER_ROW, 1);

            if(QuickViewPopup.RestoreStates.Count > 0)
            {
                QuickViewPopup.RestoreStates.Peek().playerUnitVO = playerUnitVO;
            }

            scroller.UpdateWindow();
        }

        /// <summary>
        /// Only built rows are refreshed; rows built later get their state when InitializeCardRow
        /// runs.
        /// </summary>
        private void UpdateNewUnitState()
        {
            for(int i = 0; i < scroller.CachedItems.Count; ++i)
            {
                AllViewCardRow cardRow = scroller.CachedItems[i] as AllViewCardRow;

                if(cardRow == null)
                {
                    continue;
                }

                cardRow.UpdateNewUnitState();
            }
        }

        /// <summary>
        /// Only acts from Off. Selling is switched off before the view appears, the filter toggles
        /// are synced to the stored sort data, and a pending restore entry reopens the quick view,
        /// for example when returning to this screen.
        /// </summary>
        public override void Show()
        {
            if(currentState != States.Off)
            {
                return;
            }

            playerCompanyEditVO.SetSellingActive(false);
            UpdateSellingState();

            base.Show();
            playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;

            ChangeState(States.View);

            maxLevelToggle.isOn = playerCompanyEditVO.SortData.ShowOnlyMaxLevelUnits;
            allPromoMaterialsCollectedToggle.isOn = playerCompanyEditVO.SortData.ShowOnlyUnitsWithAllMaterials;
            if (QuickViewPopup.RestoreStates.Count > 0)
            {
                QuickViewPopup.RestoreState restoreState = QuickViewPopup.RestoreStates.Peek();
                ShowQuickViewPopup(restoreState.playerUnitVO, false);
            }
        }

        /// <summary>
        /// Unsubscribing here means sort changes made while hidden do not animate this view.
        /// </summary>
        public override void Hide()
        {
            if(currentState == States.Off)
            {
                return;
            }

            playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;

            ChangeState(States.Off);
        }

        /// <summary>
        /// The sort popup edits SortData directly; its close callback always dispatches a change,
        /// so the grid rebuilds even when nothing changed.
        /// </summary>
        public void OnClickedSort()
        {
            OverlayUI.Instance.PopupStateMachine.PushState(new UnitSortSelectorPopupState(OverlayUI.Instance, new Hashtable()
            {
                { "unitSortData", playerCompanyEditVO.SortData },
                { "closedCallback", new Action(OnSortClosed) }
            }));
        }

        private void OnSortClosed()
        {
            playerCompanyEditVO.SortData.DispatchChangedEvent();
        }

        /// <summary>
        /// Input is turned off for the whole sequence: shrink, rebuild with reset, grow, then
        /// reload card sprites. Input is re-enabled only in the innermost callback, so it depends
        /// on the grow animation reporting completion.
        /// </summary>
        private void OnSortChanged()
        {
            OverlayUI.EnableAllGraphicRaycasters(false);
            AnimateShrinkingContainers(() =>
            {
                UpdateView(true);

                AnimateGrowingContainers(() =>
                {
                    for(int rowIndex = 0; rowIndex < scroller.CachedItems.Count; rowIndex++)
                    {
                        AllViewCardRow cardRow = scroller.CachedItems[rowIndex] as AllViewCardRow;

                        if(cardRow == null)
                        {
                            continue;
                        }

                        for(int i = 0; i < cardRow.CardContainers.Count; i++)
                        {
                            AllViewCardContainer container = cardRow.CardContainers[i];

                            if(container != null)
                            {
                                container.Card.InitUnitSprite(false);
                            }
                        }
                    }

                    OverlayUI.EnableAllGraphicRaycasters(true);
                });
            });
        }

        /// <summary>
        /// With no built rows the callback runs at once; otherwise each row starts 0.01 s after the
        /// one above, so row 3 begins at 0.03 s.
        /// </summary>
        private void AnimateShrinkingContainers(Action complete)
        {
            if(scroller.CachedItems.Count == 0)
            {
                if(complete != null)
                {
                    complete();
                }

                return;
            }

            float delayPerContainer = 0.01f;

            for(int rowIndex = 0; rowIndex < scroller.CachedItems.Count; rowIndex++)
            {
                AllViewCardRow cardRow = scroller.CachedItems[rowIndex] as AllViewCardRow;

                if(cardRow == null)
                {
                    continue;
                }

                for(int i = 0; i < cardRow.CardContainers.Count; i++)
                {
                    AllViewCardContainer container = cardRow.CardContainers[i];

                    // A container counts as last when it holds a unit in the last built row and
                    // either ends the row or is followed by an empty slot; in a last row holding
                    // two units, the container at index 1 qualifies.
                    bool lastContainer = (rowIndex == scroller.CachedItems.Count - 1) && container.PlayerUnitVO != null &&
                                         (i == cardRow.CardContainers.Count - 1 || cardRow.CardContainers[i + 1].PlayerUnitVO == null);

                    Action animationComplete = lastContainer ? complete : null;

                    container.ShowShrink(animationComplete, rowIndex * delayPerContainer);
                }
            }
        }

        /// <summary>
        /// Mirrors AnimateShrinkingContainers with the grow animation and the same per-row delay
        /// and completion rule.
        /// </summary>
        private void AnimateGrowingContainers(Action complete)
        {
            if(scroller.CachedItems.Count == 0)
            {
                if(complete != null)
                {
                    complete();
                }

                return;
            }

            float delayPerContainer = 0.01f;

            for(int rowIndex = 0; rowIndex < scroller.CachedItems.Count; rowIndex++)
            {
                AllViewCardRow cardRow = scroller.CachedItems[rowIndex] as AllViewCardRow;

                if(cardRow == null)
                {
                    continue;
                }

                for(int i = 0; i < cardRow.CardContainers.Count; i++)
                {
                    AllViewCardContainer container = cardRow.CardContainers[i];

                    bool lastContainer = (rowIndex == scroller.CachedItems.Count - 1) && container.PlayerUnitVO != null &&
                                         (i == cardRow.CardContainers.Count - 1 || cardRow.CardContainers[i + 1].PlayerUnitVO == null);

                    Action animationComplete = lastContainer ? complete : null;

                    container.ShowGrow(animationComplete, rowIndex * delayPerContainer);
                }
            }
        }

        /// <summary>
        /// No-op for the current state. Selling is cleared and scroll velocity updates are paused
        /// first; moving to Off leaves them paused, and the idle-off animation comes from
        /// ExitComplete.
        /// </summary>
        private void ChangeState(States newState)
        {
            if(newState == currentState)
            {
                return;
            }

            playerCompanyEditVO.SetSellingActive(false);

            scroller.UpdateVelocity = false;

            switch(newState)
            {
            case States.View:

                switch(currentState)
                {
                case States.Sell:
                    PlayAnimation(Animations.HideSellMode);
                    break;

                case States.Off:
                    PlayAnimation(Animations.IdleDefault);

                    // The first-visit tutorial can only start when coming from Off, not when
                    // leaving sell mode.
                    if (FTUEManager.CheckEvent("FTUE_FIRST_VISIT_ALL"))
                    {
                        BeginFTUE();
                    }
                    break;
                }

                scroller.UpdateVelocity = true;
                break;

            case States.Sell:

                // From any state other than View the method returns here, leaving currentState
                // unchanged.
                if(currentState != States.View)
                {
                    return;
                }

                // currentState is still View at this point, so this call marks selling inactive;
                // OnClickSellMode calls UpdateSellingState again after the state has changed.
                UpdateSellingState();
                PlayAnimation(Animations.ShowSellMode);

                scroller.UpdateVelocity = true;
                break;
            }

            UpdateSortLabel();

            // Assigned last so the checks above compare against the previous state.
            currentState = newState;
        }

        /// <summary>
        /// The event is marked complete immediately, before the delayed popup appears, so it cannot
        /// start again on a later visit. Input stays off until one of the popup callbacks
        /// re-enables it.
        /// </summary>
        private void BeginFTUE()
        {
            OverlayUI.EnableGraphicRaycasters(false);
            DelayedCallController.DelayCall(0.5f, () =>
                {
                    OverlayUI.Instance.ShowFTUEPopup(FTUEManager.FindEvent("FTUE_FIRST_VISIT_ALL"), OnFTUEComplete, OnFTUECompleteShowHelp, OnFTUEComplete);
                });

            FTUEManager.MarkFTUEEventComplete("FTUE_FIRST_VISIT_ALL");
        }

        /// <summary>
        /// Used for two of the popup's three callbacks; it restores input and draws attention to
        /// the help button.
        /// </summary>
        private void OnFTUEComplete(BasePopupState popupState)
        {
            OverlayUI.EnableGraphicRaycasters(true);
            PlayHelpAttentionAnimation();
        }

        /// <summary>
        /// Opens the help menu before restoring input.
        /// </summary>
        private void OnFTUECompleteShowHelp(BasePopupState popupState)
        {
            ShowHelpMenu();
            OverlayUI.EnableGraphicRaycasters(true);
        }

        /// <summary>
        /// The limit is recorded first so Update stops retriggering even when the label is missing.
        /// Over capacity means strictly more units than the limit: 100 of 100 is white, 101 of 100
        /// is red.
        /// </summary>
        private void UpdateCapacityValue()
        {
            previousCapacityValue = PlayerModel.Instance.InventoryLimit;

            if(capacityLabel != null && playerCompanyEditVO != null)
            {
                int currentValue = playerCompanyEditVO.UnitCount;
                int maxValue = PlayerModel.Instance.InventoryLimit;

                if(currentValue > maxValue)
                {
                    inventoryOverCapacity = true;
                    capacityLabel.color = Color.red;
                }
                else
                {
                    inventoryOverCapacity = false;
                    capacityLabel.color = Color.white;
                }

                capacityLabel.text = Localization.Get("percentage", new StringList() { currentValue.ToString(), maxValue.ToString() });
            }
        }

        /// <summary>
        /// Selling is active only in Sell. The cost label shows the total price of the current
        /// selection, and the sell button is enabled only when at least one unit is chosen.
        /// </summary>
        private void UpdateSellingState()
        {
            playerCompanyEditVO.SetSellingActive(currentState == States.Sell);

            costLabel.text = playerCompanyEditVO.GetTotalSellPrice().ToString();

            if(playerCompanyEditVO.SellUnits.Count == 0)
            {
                sellButton.interactable = false;
            }
            else
            {
                sellButton.interactable = true;
            }

            for(int i = 0; i < scroller.CachedItems.Count; ++i)
            {
                AllViewCardRow cardRow = scroller.CachedItems[i] as AllViewCardRow;

                if(cardRow == null)
                {
                    continue;
                }

                cardRow.UpdateSellingState();
            }
        }

        /// <summary>
        /// Filter icons are only toggled when their active state differs, so repeated calls do not
        /// churn the UI.
        /// </summary>
        private void UpdateSortLabel()
        {
            string labelText = PlayerCompanyEditVO.GetSortTypeString(playerCompanyEditVO.SortData.ActiveSortType);
            sortLabelA.text = sortLabelB.text = labelText;

            if(sortFilterGOA != null && sortFilterGOA.activeSelf != playerCompanyEditVO.SortData.IsFiltering)
            {
                sortFilterGOA.SetActive(playerCompanyEditVO.SortData.IsFiltering);
            }

            if(sortFilterGOB != null && sortFilterGOB.activeSelf != playerCompanyEditVO.SortData.IsFiltering)
            {
                sortFilterGOB.SetActive(playerCompanyEditVO.SortData.IsFiltering);
            }
        }

        public void OnClickAddMoreCapacity()
        {
            OverlayUI.Instance.PopupStateMachine.PushState(new ExpandArsenalPopupState(OverlayUI.Instance, null));
        }

        /// <summary>
        /// The second UpdateSellingState runs after currentState has become Sell, which is what
        /// actually activates selling.
        /// </summary>
        public void OnClickSellMode()
        {
            ChangeState(States.Sell);
            UpdateSellingState();
        }
        
        public void OnClickSell()
        {
            TrySell();
        }

        /// <summary>
        /// If any chosen unit is a promotion material, one confirmation popup is shown and the sale
        /// waits for Continue; Cancel and the back button do nothing. Otherwise the sale goes
        /// through immediately.
        /// </summary>
        private void TrySell()
        {
            for (int i = 0; i < playerCompanyEditVO.SellUnits.Count; ++i)
            {
                if (FieldPromotionManager.IsPromotionMaterial(playerCompanyEditVO.SellUnits[i].UnitId))
                {
                    OverlayUI.Instance.ShowSimpleNotif2BtnPopup(Localization.Get("losing_promotion_materials"),
                                                                 Localization.Get("cancel"),
                                                                 Localization.Get("continue"),
                                                                 null,
                                                                 OnAcceptedSellPromotionMaterials,
                                                                 null,
                                                                 backButtonCancel => { });
                    return;
                }
            }

            Sell();
        }

        private void OnAcceptedSellPromotionMaterials(BasePopupState popupState)
        {
            Sell();
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void Sell()
        {
            if (SellUnitsEvent != null)
            {
                SellUnitsEvent();
            }
        }

        /// <summary>
        /// Pairs each built card with a chosen unit and removes that unit from SellUnits, so units
        /// whose rows are not built stay in the list. Matched cards play a staggered sell
        /// animation, 0.1 s apart (three cards start at 0, 0.1 and 0.2 s), and only the last one
        /// triggers the refresh.
        /// </summary>
        public void ShowSellEffects()
        {
            if(playerCompanyEditVO.SellUnits == null || playerCompanyEditVO.SellUnits.Count == 0)
            {
                return;
            }

            List<AllViewCardContainer> sellEffectContainers = new List<AllViewCardContainer>();

            for(int rowIndex = 0; rowIndex < scroller.CachedItems.Count; rowIndex++)
            {
                AllViewCardRow cardRow = scroller.CachedItems[rowIndex] as AllViewCardRow;

                if(cardRow == null)
                {
                    continue;
                }

                foreach(AllViewCardContainer container in cardRow.CardContainers)
                {
                    // Walking backwards keeps RemoveAt from shifting entries that are still to be
                    // checked.
                    for(int i = playerCompanyEditVO.SellUnits.Count - 1; i >= 0; i--)
                    {
                        if(container.PlayerUnitVO == playerCompanyEditVO.SellUnits[i])
                        {
                            sellEffectContainers.Add(container);
                            playerCompanyEditVO.SellUnits.RemoveAt(i);
                            break;
                        }
                    }
                }
            }

            // Returns before input is disabled, so nothing is left locked when no card matched.
            if(sellEffectContainers.Count == 0)
            {
                return;
            }

            OverlayUI.EnableGraphicRaycasters(false);

            float delayPerContainer = 0.1f;

            for(int i = 0; i < sellEffectContainers.Count; ++i)
            {
                sellEffectContainers[i].PlaySellAnimation(delayPerContainer * i, i == sellEffectContainers.Count - 1 ? OnLastSellEffectComplete : (Action)null);
            }

            UpdateCapacityValue();
        }

        /// <summary>
        /// Rebuilds the list and row count after the animations, then restores the input disabled
        /// in ShowSellEffects.
        /// </summary>
        private void OnLastSellEffectComplete()
        {
            currentUnits = playerCompanyEditVO.GetAllUnitsSorted();
            scroller.UpdateWindow(ScrollerItemCount);
            UpdateSellingState();
            UpdateNewUnitState();
            OverlayUI.EnableGraphicRaycasters(true);
        }

        /// <summary>
        /// ChangeState clears selling, then UpdateSellingState refreshes the cost label, the button
        /// and the rows.
        /// </summary>
        public void OnClickCancelSale()
        {
            ChangeState(States.View);
            UpdateSellingState();
        }

        /// <summary>
        /// Flips the stored flag and dispatches a change, which runs OnSortChanged while the view
        /// is shown.
        /// </summary>
        public void OnToggleMaxLevelFilter()
        {
            AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
            playerCompanyEditVO.SortData.ShowOnlyMaxLevelUnits = !playerCompanyEditVO.SortData.ShowOnlyMaxLevelUnits;
            playerCompanyEditVO.SortData.DispatchChangedEvent();
        }

       
        /// <summary>
        /// Same flow as OnToggleMaxLevelFilter, for the all-materials filter.
        /// </summary>
        public void OnToggleMaterialsCollected()
        {
            AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
            playerCompanyEditVO.SortData.ShowOnlyUnitsWithAllMaterials = !playerCompanyEditVO.SortData.ShowOnlyUnitsWithAllMaterials;
            playerCompanyEditVO.SortData.DispatchChangedEvent();
        }

        /// <summary>
        /// Turns scroll velocity updates back on once the enter transition ends.
        /// </summary>
        protected override void EnterComplete()
        {
            base.EnterComplete();

            scroller.UpdateVelocity = true;

            PlayAnimation(Animations.IdleDefault);
            UpdateSortLabel();
        }

        /// <summary>
        /// Puts the animator into its hidden idle once the exit transition ends.
        /// </summary>
        protected override void ExitComplete()
        {
            base.ExitComplete();
            PlayAnimation(Animations.IdleOff);
            UpdateSortLabel();
        }

        /// <summary>
        /// Repeated requests are ignored; a new one restarts the named state from time zero on
        /// layer 0.
        /// </summary>
        private void PlayAnimation(Animations newAnimation)
        {
            if(newAnimation == currentAnimation)
            {
                return;
            }

            viewAnimator.Play(newAnimation.ToString(), 0, 0);
            currentAnimation = newAnimation;
        }

        /// <summary>
        /// Searches only the built rows, so it returns null when the unit's card is scrolled out of
        /// range.
        /// </summary>
        private GameObject GetContainerGameObjectFromPlayerUnitVO(PlayerUnitVO playerUnitVO)
        {
            if(playerUnitVO == null)
            {
                return null;
            }

            for(int rowIndex = 0; rowIndex < scroller.CachedItems.Count; rowIndex++)
            {
                AllViewCardRow cardRow = scroller.CachedItems[rowIndex] as AllViewCardRow;

                if(cardRow == null)
                {
                    continue;
                }

                foreach(AllViewCardContainer container in cardRow.CardContainers)
                {
                    if(container == null)
                    {
                        continue;
                    }

                    if(container.PlayerUnitVO == playerUnitVO)
                    {
                        return container.gameObject;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rounds up, so 12 units give 12/5 = 2.4, which becomes 3 rows; an empty or null list
        /// gives 0.
        /// </summary>
        private int ScrollerItemCount
        {
            get
            {
                if(currentUnits == null)
                {
                    return 0;
                }

                int count = Mathf.CeilToInt((float)currentUnits.Count / (float)CARDS_PER_ROW);
                return count;
            }
        }

        public override FTUEHelpMenuDef.Locations HelpMenuLocation
        {
            get { return FTUEHelpMenuDef.Locations.Sell; }
        }
    }
}
