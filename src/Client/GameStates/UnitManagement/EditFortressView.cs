/*
 * Drives the fortress editing screen: one wave view per fortress wave sits in a centering
 * scroller, and only the centered wave accepts dragged cards. A drop is tested by swapping the
 * candidate wave into the fortress model, reading cost and width, and restoring the old wave
 * before the units are committed slot by slot or the card is sent home. Edit mode subscribes to
 * the drag manager's events and Idle mode unsubscribes. Saving validates the model and posts it to
 * the server. Static fields keep the mode and centered wave across visits, and a restore stack
 * reopens the quick view popup on return.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.JSON;
using UI = Poker.Client.UI;
using API = Poker.Client.API;
using Overlay = Poker.Client.GameStates.Overlay;
using FTUE = Poker.Client.FTUE;
using TMPro;
using static Poker.Client.UI.QuickViewPopup;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.UnitManagement
{
    /// <summary>
    /// Screen for one fortress edit session. Init must run before Show, because OnShow uses the
    /// scroller, centerer and drag manager that Init finds and wires up.
    /// </summary>
    public class EditFortressView : BaseUnitManagementView
    {
        /// <summary>
        /// Gets true when the fortress was stored or had nothing to store, and false when a
        /// validation popup or an empty server response stopped the save.
        /// </summary>
        public delegate void SaveFortressCallback(bool saved);

        // State machine states for Edit Fortress
        private enum AnimationState
        {
            /// <summary>
            /// Browsing mode: the back button and ESC listener are active and cards cannot be
            /// placed.
            /// </summary>
            Idle,
            /// <summary>
            /// Placement mode: drag events are handled and the back button is hidden, so leaving
            /// goes through Done and its validation.
            /// </summary>
            Edit
        };

        // Static variable that holds the current state so that
        // the state can be restored after navigating away to
        // another state.
        static AnimationState lastExitedState = AnimationState.Idle;

        // Index of the current meta-wave.  This persists after
        // leaving the state so the same meta-wave can be restored
        // via the static method.
        private static int currentWaveIndex = -1;


        /// <summary>
        /// Selects the fortress management topics for the help menu opened by ShowHelpMenu.
        /// </summary>
        public override FTUEHelpMenuDef.Locations HelpMenuLocation { get { return FTUEHelpMenuDef.Locations.FortressManagement; } }


        // Current state
        AnimationState curAnimState = AnimationState.Idle;
        
        // Needed to tell card views when drag is finished
        UI.UICardDragManager cardDragManager;

        // View responsible for filling the horizontal scroller for units not in the active fortress
        EditFortressInventoryView inventoryView;

        // Scroller that shows each meta-wave in full
        DALVEROScrollRect scroller;

        // Centers on whichever card is under the center position in the scroller
        DALVEROCenterOnChild centerer;
        
        // Updates the stats for the active fortress
        EditFortressStatsView statsView;
        
        // Array of all the wave views filling the scroller
        List<EditFortressWaveView> waveViews = new List<EditFortressWaveView>();

        // Flag indicating if modifications to existing fortress is allowed
        bool editingEnabled;

        /// <summary>
        /// Number of waves in the fortress definition, read once in Init. Wave views, label text
        /// and index reversal all depend on it staying fixed while the view lives.
        /// </summary>
        int totalWaves = 0;

        /// <summary>
        /// Units shown by the open quick view popup, kept so later unit changes in the popup can be
        /// mapped back to an inventory scroller position.
        /// </summary>
        List<PlayerUnitVO> quickViewPlayerUnitVOs;
        /// <summary>
        /// Where the quick-viewed card came from. This decides whether centering and the highlight
        /// lookup use the inventory or the wave scroller.
        /// </summary>
        UnitLocations quickViewUnitLocation;
        /// <summary>
        /// Pulse effect played on the card's GameObject after the quick view popup closes. It is
        /// stopped in Dispose.
        /// </summary>
        UI.QuickViewCardHighlightEffect quickViewCardHighlightEffect;

        /// <summary>
        /// Shows the centered wave's one-based number and the total wave count.
        /// </summary>
        TextMeshProUGUI currentWaveLabel;
        /// <summary>
        /// Shows fortress cost against the player's deck cost limit, prefixed with a rich-text tag
        /// when over the limit.
        /// </summary>
        TextMeshProUGUI currentWaveCostLabel;

        /// <summary>
        /// Holds the transform once so the many child lookups in Init don't fetch it each time.
        /// </summary>
        Transform cachedTransform;


        /// <summary>
        /// Holds the callbacks for the save in progress. OnSaveFortressComplete removes itself
        /// after it runs, so one Done click reports once.
        /// </summary>
        private event SaveFortressCallback OnSaveFortressCompleteEvent;


        /// <summary>
        /// Wiring order matters: totalWaves and currentWaveIndex must be set before InitScroller
        /// creates the wave views, and the stats view must exist before UpdateStats runs at the
        /// end.
        /// </summary>
        public void Init(PlayerCompanyEditVO playerCompanyEditVO, UI.UICardDragManager cardDragManager)
        {
            base.Init(playerCompanyEditVO);

            this.cardDragManager = cardDragManager;
            // Holding a card opens the quick view popup. This listener is dropped while the popup
            // is open and added back when it closes.
            this.cardDragManager.RegisterCardHeldListener(OnShowQuickViewPopup);

            cachedTransform = transform;

            // Inventory view
            inventoryView = content.FindChildComponent<EditFortressInventoryView>("InventoryWidget");
            // Shares the same drag manager with the inventory so cards dragged from it raise the
            // events this view handles.
            inventoryView.Init(playerCompanyEditVO, this.cardDragManager);

            // This value won't change in an Edit Fortress state.
            // The state will have to reset to change this
            totalWaves = playerCompanyEditVO.PlayerFortressVO.FortressDef.Waves.Count;
            
            // Set the active index to the end
            if (currentWaveIndex == -1)
            {
                // currentWaveIndex is static, so only the first visit starts on the last wave
                // (with 5 waves that is index 4); later visits keep the wave last centered.
                currentWaveIndex = totalWaves - 1;
            }

            // Wave view scroller
            scroller = content.FindChildComponent<DALVEROScrollRect>("FortressSlotScroller");
            // Builds the wave views before Align and before the centerer is fetched, so alignment
            // works on the filled content.
            InitScroller();
            scroller.Align(DALVEROScrollRectNew.Alignment.Top);

            // Need to listen for when the user is centered on a card
            centerer = scroller.GetComponent<DALVEROCenterOnChild>();
            // Keeps currentWaveIndex in step with whichever wave view the user scrolls to the
            // center.
            centerer.CenterItemChanged += OnNewWaveCentered;

            // Stats view
            statsView = content.FindChildComponent<EditFortressStatsView>("FortressStatsWidget");
            statsView.Init();
            // Fills the stats panel once here; UpdateStats refreshes it each time the centered
            // wave or the slots change.
            statsView.UpdateView(playerCompanyEditVO.PlayerFortressVO);

            // The two label captions are localized once; only the value labels fetched below
            // change later.
            cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/WaveStatsWidget/StatsLayoutGroup/WaveNumber/Label").text = Localization.Get("wave_label");
            cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/WaveStatsWidget/StatsLayoutGroup/FortressCost/Label").text = Localization.Get("cost_label");
            currentWaveLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/WaveStatsWidget/StatsLayoutGroup/WaveNumber/Value");
            currentWaveCostLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("Content/WaveStatsWidget/StatsLayoutGroup/FortressCost/Value");

            this.helpButtonAnimator = cachedTransform.FindChildComponent<Animator>("Navigation/HelpButton");
            quickViewCardHighlightEffect = content.gameObject.GetComponent<UI.QuickViewCardHighlightEffect>();

            // Sets the wave and cost labels for the starting wave, then starts in non-editing mode
            // so no drag handlers are attached yet.
            UpdateStats();
            ToggleEditing(false);
        }

        /// <summary>
        /// Creates totalWaves wave views in reverse order. Scroller child i shows wave
        /// totalWaves-1-i, so with 5 waves child 0 is wave 4 and child 4 is wave 0.
        /// </summary>
        void InitScroller()
        {
            // The scroller can exist already in the case where it is
            // reset to ensure we get the fresh state of the active
            // fortress.
            CleanUpScroller();

            // Each pass builds one wave view and subscribes to its stats event; Dispose relies on
            // waveViews holding every subscribed view.
            for (int i = 0; i < totalWaves; i++)
            {
                // Create a level selector button
                GameObject go = ObjectManager.Instantiate("UI/UnitManagement/EditFortressView/EditFortressWaveView");
                if (go == null)
                {
                    // A failed load ends the loop, so any later waves get no view.
                    return;
                }

                EditFortressWaveView waveView = go.GetComponent<EditFortressWaveView>();
                if (waveView == null)
                {
                    // Same early exit when the prefab lacks an EditFortressWaveView component.
                    return;
                }

                // Keep a reference to the wave so we can easily remove listeners
                // in the dispose function.
                waveViews.Add(waveView);

                // Put the wave view in the scroller.  It gets index adjusted
                // to handle the skew needed to ensure the first item starts
                // in the center of the scroller.
                waveView.transform.SetParent(scroller.content, false);

                // NOTE: The index we using is reversed 
                waveView.Init(playerCompanyEditVO, totalWaves - 1 - i, totalWaves, cardDragManager, OnClearSlotDropTarget);
                // Wave views report candidate wave definitions through this event so the cost
                // label can preview them without committing.
                waveView.UpdateStatsEvent += CompareStats;
            }
        }

        /// <summary>
        /// Detaches and destroys every child of the scroller content. Does nothing before the
        /// scroller has been found.
        /// </summary>
        void CleanUpScroller()
        {
            if (scroller == null)
            {
                return;
            }

            while (scroller.content.childCount > 0)
            {
                Transform child = scroller.content.GetChild(0);
                // Detaching first drops the child from childCount at once, because Destroy only
                // takes effect at the end of the frame and the loop would otherwise never end.
                child.parent = null;
                GameObject.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Undoes every subscription made in Init, InitScroller and ToggleEditing, then resets the
        /// active stat type to PvE.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            quickViewCardHighlightEffect.StopPulseEffect();
            cardDragManager.UnregisterCardHeldListener(OnShowQuickViewPopup);

            if (waveViews != null)
            {
                for (int i = 0; i < waveViews.Count; i++)
                {
                    EditFortressWaveView waveView = waveViews[i];
                    // Each handler removed here matches the += in InitScroller.
                    waveView.UpdateStatsEvent -= CompareStats;
                    waveView.Dispose();
                }
                // After this the list is null, so ToggleEditing and the quick view lookups must
                // not run once the view is disposed.
                waveViews = null;
            }

            if (centerer != null)
            {
                centerer.CenterItemChanged -= OnNewWaveCentered;
                centerer = null;
            }

            if (inventoryView != null)
            {
                inventoryView.Dispose();
                inventoryView = null;
            }

            if (cardDragManager != null)
            {
                // Detaches the drag handlers in case the view is disposed while still in edit
                // mode. Removing a handler that was never added does nothing in C#.
                cardDragManager.CardDroppedEvent -= OnCardDropped;
                cardDragManager.CardDragBegunEvent -= OnCardDragBegun;
                cardDragManager.CardOverSlotEvent -= OnCardOverSlot;
                cardDragManager.CardExitSlotEvent -= OnCardOutSlot;
                cardDragManager = null;
            }

            playerCompanyEditVO.SortData.ActiveUnitStatType = UnitSortData.UnitStatTypes.PvE;
        }

        void UpdateInventory(bool resetInventory)
        {
            // With resetInventory true the inventory is rebuilt from the current model rather than
            // only refreshed.
            inventoryView.UpdateView(resetInventory);
        }

        public override void Show()
        {
            base.Show();
        }

        /// <summary>
        /// Restores the mode the player left in. Both branches refresh the inventory, and only Edit
        /// turns editing back on after the reset to false above.
        /// </summary>
        protected override void OnShow()
        {
            base.OnShow();

            ToggleEditing(false);

            // Set the state we are currently in
            if (lastExitedState == AnimationState.Idle)
            {
                ChangeAnimationState(AnimationState.Idle);
                UpdateInventory(true);
            }
            else
            {
                UpdateInventory(true);
                ChangeAnimationState(AnimationState.Edit);
                ToggleEditing(true);
            }

            // A hack to make the scroller
            // start at the top due to the timing of
            // when the centered view kicks in.
            scroller.enabled = false;
            centerer.enabled = false;
            // The scroller and centerer stay off until the end of the frame, so the first layout
            // pass can place the content at the top before centering snaps to a child.
            DelayedCallController.WaitForEndOfFrame(OnHackDelayComplete);
        }
        

        /// <summary>
        /// Runs once at the end of the frame after OnShow. It turns scrolling back on, starts the
        /// first-visit tutorial when its event is still pending, then begins the quick view
        /// restore.
        /// </summary>
        void OnHackDelayComplete()
        {
            scroller.enabled = true;
            centerer.enabled = true;

            if (FTUE.FTUEManager.CheckEvent("FTUE_FIRST_VISIT_FORTRESS"))
            {
                // Start FTUE after we reenable the scroller.
                BeginFTUE();
            }

            // Reopens the popup only after the extra frames below, once the now-enabled scroller
            // has settled.
            StartCoroutine(WaitForQuickViewAlignment());
        }

        /// <summary>
        /// Two more frames let scroller and centerer alignment finish. The top restore state is
        /// then reopened with pushRestoreState false so the stack doesn't grow on every return.
        /// </summary>
        IEnumerator<WaitForEndOfFrame> WaitForQuickViewAlignment()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            if (RestoreStates.Count > 0)
            {
                RestoreState restoreState = RestoreStates.Peek();
                OnShowQuickViewPopup(restoreState.whereFound, restoreState.playerUnitVO, false);
            }
        }

        /// <summary>
        /// Shows the first-visit popup after half a second and marks the event complete at once, so
        /// the tutorial never starts twice even if the popup is never closed.
        /// </summary>
        void BeginFTUE()
        {
            // The overlay gets disabled after a call to restore state, so enable things here
            Overlay.OverlayUI.EnableGraphicRaycasters(false);

            DelayedCallController.DelayCall(0.5f, () =>
            {
                Overlay.OverlayUI.Instance.ShowFTUEPopup(
                    FTUE.FTUEManager.FindEvent("FTUE_FIRST_VISIT_FORTRESS"),
                    OnFTUEComplete,
                    OnFTUECompleteShowHelp,
                    OnFTUEComplete
                );
            });

            // This runs before the delayed popup appears, so a later CheckEvent for this key no
            // longer starts the tutorial.
            FTUE.FTUEManager.MarkFTUEEventComplete("FTUE_FIRST_VISIT_FORTRESS");
        }

        /// <summary>
        /// Used for two of the three popup outcomes: input comes back and the help button plays its
        /// attention animation.
        /// </summary>
        void OnFTUEComplete(UI.BasePopupState popupState)
        {
            Overlay.OverlayUI.EnableGraphicRaycasters(true);
            PlayHelpAttentionAnimation();
        }

        /// <summary>
        /// The other outcome opens the help menu directly before input comes back.
        /// </summary>
        void OnFTUECompleteShowHelp(UI.BasePopupState popupState)
        {
            ShowHelpMenu();
            Overlay.OverlayUI.EnableGraphicRaycasters(true);
        }

        public override void Hide()
        {
            base.Hide();
            // Kept statically so the next OnShow reopens this screen in the same mode, including
            // Edit.
            lastExitedState = this.curAnimState;
        }

        /// <summary>
        /// Fires an animator trigger named from both states, e.g. Idle to Edit fires "Idle_Edit",
        /// so the animator must define a trigger for each pair used. Same-state calls return early
        /// so no trigger like "Idle_Idle" is ever set.
        /// </summary>
        void ChangeAnimationState(AnimationState newAnimState)
        {
            if (newAnimState == this.curAnimState)
            {
                return;
            }

            // The trigger is built from curAnimState before it is overwritten on the next line;
            // swapping the two lines would build the wrong name.
            viewAnimator.SetTrigger(curAnimState + "_" + newAnimState);
            curAnimState = newAnimState;

            Transform navBackButton = transform.FindChild("Navigation/TitleBar/BackButton");

            switch (newAnimState)
            {
                case AnimationState.Idle:
                    {
                        navBackButton.gameObject.SetActive(true);
                        this.AddESCBackButtonListener();

                        break;
                    }
                case AnimationState.Edit:
                    {
                        navBackButton.gameObject.SetActive(false);
                        // In Edit the ESC listener is removed along with the back button, so
                        // leaving edit mode goes through OnClickEditDone.
                        this.RemoveESCBackButtonListener();

                        break;
                    }
            }
        }

        #region Animation Events

        /// <summary>
        /// Only the entered and exited animation events are handled; any other data string is
        /// ignored.
        /// </summary>
        protected override void OnAnimatorEvent(string data)
        {
            switch (data)
            {
                case ENTERED_EVENT_DATA:
                    {
                        EnterComplete();
                        break;
                    }
                case EXITED_EVENT_DATA:
                    {
                        ExitComplete();
                        break;
                    }
            }
        }

        #endregion


        #region Button Events

        /// <summary>
        /// Opens the sort popup with PvP stats available. OnSortClosed tells sort data listeners
        /// that the choice may have changed.
        /// </summary>
        public void OnClickedSort()
        {
            playerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.PvP;
            Overlay.OverlayUI.Instance.PopupStateMachine.PushState(new UI.UnitSortSelectorPopupState(Overlay.OverlayUI.Instance, new System.Collections.Hashtable()
            {
                { "unitSortData", playerCompanyEditVO.SortData },
                { "closedCallback", new System.Action(OnSortClosed) },
                { "availableUnitStatType", UnitSortData.UnitStatTypes.PvP}
            }));
        }

        /// <summary>
        /// Maps the centered child back to a wave index. Child position 1 of 5 waves gives wave 3.
        /// Items that aren't wave views or aren't in waveViews are ignored.
        /// </summary>
        void OnNewWaveCentered(RectTransform item)
        {
            EditFortressWaveView waveView = item.GetComponent<EditFortressWaveView>();

            if (waveView == null)
            {
                return;
            }

            int index = waveViews.IndexOf(waveView);

            if (index < 0)
            {
                return;
            }

            // Also need to adjust the index since we
            // reversed the insertion order
            currentWaveIndex = totalWaves - 1 - index;

            // Need to update the stats to recalculate cost, etc.
            UpdateStats();
        }


        /// <summary>
        /// Recomputes fortress stats before reading them. The wave label gets the one-based wave
        /// number, so wave index 2 of 5 passes "3" and "5" to the localized string.
        /// </summary>
        void UpdateStats()
        {
            playerCompanyEditVO.PlayerFortressVO.UpdateFortressStats();
            currentWaveLabel.text = Localization.Get("percentage", new StringList() { (currentWaveIndex + 1).ToString(), totalWaves.ToString() });

            SetCost(playerCompanyEditVO.PlayerFortressVO.UserFortressStats.Cost);
            statsView.UpdateView(playerCompanyEditVO.PlayerFortressVO);
        }

        /// <summary>
        /// Preview only: the candidate wave is swapped in, UserFortressStats.Cost is read for the
        /// cost label, and the previous wave definition is put back. The model keeps the old wave
        /// afterwards.
        /// </summary>
        void CompareStats(FortressDef.FortressWaveDef waveDef, int waveIndex)
        {
            FortressDef.FortressWaveDef tempWaveDef = playerCompanyEditVO.PlayerFortressVO.GetWaveDef(waveIndex);
            playerCompanyEditVO.PlayerFortressVO.OverrideWaveDef(waveDef, waveIndex);

            SetCost(playerCompanyEditVO.PlayerFortressVO.UserFortressStats.Cost);

            playerCompanyEditVO.PlayerFortressVO.OverrideWaveDef(tempWaveDef, waveIndex);
        }

        /// <summary>
        /// Over the limit, e.g. cost 12 with limit 10, a rich-text tag is put before the "cost /
        /// limit" text; at or under the limit the prefix is empty.
        /// </summary>
        void SetCost(int cost)
        {
            string titleBarString = cost > PlayerModel.Instance.DeckCostLimit ? "<#f84840>" : string.Empty;
            currentWaveCostLabel.text = titleBarString + Localization.Get("percentage", new StringList() { cost.ToString(), PlayerModel.Instance.DeckCostLimit.ToString() });
        }

        void OnSortClosed()
        {
            playerCompanyEditVO.SortData.DispatchChangedEvent();
        }

        /// <summary>
        /// Rebuilds the inventory before switching to Edit, so it matches the fortress as it
        /// stands.
        /// </summary>
        public void OnClickEdit()
        {
            UpdateInventory(true);
            ChangeAnimationState(AnimationState.Edit);
            ToggleEditing(true);
        }
        
        /// <summary>
        /// Validates and, when needed, uploads. The view returns to Idle only when the callback
        /// reports true.
        /// </summary>
        public void OnClickEditDone()
        {
            SaveFortress(OnSaveFortressComplete);
        }

        /// <summary>
        /// Checks run in order: empty waves, too wide waves, cost limit, then whether anything
        /// changed. The first failure shows its popup and reports false. An unchanged fortress
        /// reports true without a server call.
        /// </summary>
        void SaveFortress(SaveFortressCallback onSaveFortressComplete = null)
        {
            if (onSaveFortressComplete != null)
            {
                // Added before validation so that every outcome path below can raise the event.
                OnSaveFortressCompleteEvent += onSaveFortressComplete;
            }

            if (playerCompanyEditVO.PlayerFortressVO.HasEmptyWaves())
            {
                Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_empty_waves"), Localization.Get("ok"));
                if (OnSaveFortressCompleteEvent != null) OnSaveFortressCompleteEvent(false);
            }
            else if (playerCompanyEditVO.PlayerFortressVO.AnyWavesExceededMaxWidth())
            {
                Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_wave_exceeded_width"), Localization.Get("ok"));
                if (OnSaveFortressCompleteEvent != null) OnSaveFortressCompleteEvent(false);
            }
            else if (playerCompanyEditVO.PlayerFortressVO.HasExceededCostLimit())
            {
                Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_exceeded_cost_limit"), Localization.Get("ok"));
                if (OnSaveFortressCompleteEvent != null) OnSaveFortressCompleteEvent(false);
            }
            else if(playerCompanyEditVO.PlayerFortressVO.HasChanged)
            {
                Overlay.OverlayUI.Instance.ShowSimpleLoadingPanel();
                // The result arrives in OnUpdateUserFortressSuccess or
                // OnUpdateUserFortressFailure, which hide the loading panel.
                API.FortressAPI.Instance.UpdateUserFortress(playerCompanyEditVO.PlayerFortressVO.FortressDef, OnUpdateUserFortressSuccess, OnUpdateUserFortressFailure);  
            }
            else if(OnSaveFortressCompleteEvent != null)
            {
                OnSaveFortressCompleteEvent(true);
            }
        }

        /// <summary>
        /// On success the view goes back to Idle with editing off; on failure edit mode stays so
        /// the player can adjust. It removes itself either way.
        /// </summary>
        public void OnSaveFortressComplete(bool saved)
        {
            if (saved)
            {
                ChangeAnimationState(AnimationState.Idle);
                ToggleEditing(false);
            }

            OnSaveFortressCompleteEvent -= OnSaveFortressComplete;
        }

        /// <summary>
        /// Replaces the player's fortress model with the definition the server returned. A
        /// server-flagged invalid fortress shows a warning but still counts as saved.
        /// </summary>
        void OnUpdateUserFortressSuccess(JSONObject response)
        {
            if (response != null)
            {
                FortressDef tempDef = new FortressDef();
                JSONSerializer.Deserialize(response, tempDef);
                PlayerModel.Instance.FortressVO = new FortressVO(tempDef);

                if (!PlayerModel.Instance.FortressVO.FortressDef.IsValidFortress)
                {
                    Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("fortress_is_invalid"), Localization.Get("ok"));
                }
                if (OnSaveFortressCompleteEvent != null) OnSaveFortressCompleteEvent(true);
            }
            else
            {
                // A null response is handled as a connectivity failure and leaves edit mode on.
                Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("connectivity_issue"), Localization.Get("ok"));
                if (OnSaveFortressCompleteEvent != null) OnSaveFortressCompleteEvent(false);
            }

            Overlay.OverlayUI.Instance.HideSimpleLoadingPanel();
        }

        /// <summary>
        /// Hides the loading panel and shows the connectivity popup.
        /// </summary>
        void OnUpdateUserFortressFailure(string response)
        {
            Overlay.OverlayUI.Instance.HideSimpleLoadingPanel();
            Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("connectivity_issue"), Localization.Get("ok"));
        }

        #endregion

        #region Card Drag Functions
        
        /// <summary>
        /// Sets editingEnabled and passes the flag to every wave view. The HUD switches between top
        /// only (editing) and navigation plus HUD (browsing).
        /// </summary>
        public void ToggleEditing(bool on)
        {
            editingEnabled = on;

            if (on)
            {
                Overlay.OverlayUI.Instance.ShowTopHUD();
            }
            else
            {
                Overlay.OverlayUI.Instance.ShowNavigationAndHUD();
            }

            foreach (EditFortressWaveView waveView in waveViews)
            {
                waveView.ToggleEditing(on);
            }

            // Drag handlers exist only while editing. Each call with true adds them again, and
            // each call with false removes them.
            if (editingEnabled)
            {
                cardDragManager.CardDroppedEvent += OnCardDropped;
                cardDragManager.CardDragBegunEvent += OnCardDragBegun;
                cardDragManager.CardOverSlotEvent += OnCardOverSlot;
                cardDragManager.CardExitSlotEvent += OnCardOutSlot;
            }
            else
            {
                cardDragManager.CardDroppedEvent -= OnCardDropped;
                cardDragManager.CardDragBegunEvent -= OnCardDragBegun;
                cardDragManager.CardOverSlotEvent -= OnCardOverSlot;
                cardDragManager.CardExitSlotEvent -= OnCardOutSlot;
            }
        }

        void OnCardDragBegun(UI.UICardDragManager.DragParameters dragParameters)
        {
        }

        /// <summary>
        /// Forwards hover only for the centered wave, so other waves show no drop preview.
        /// </summary>
        void OnCardOverSlot(UI.UICardDragManager.OverOutParameters parameters)
        {
            if (!editingEnabled)
            {
                return;
            }

            if (parameters.DropSlot is EditFortressWaveDropHandler)
            {
                EditFortressWaveView waveView = (parameters.DropSlot as EditFortressWaveDropHandler).WaveView;

                // Only accept card drops on the current wave
                if (waveView.WaveIndex == currentWaveIndex)
                {
                    waveView.HandleCardDragOver(parameters);
                }
            }
        }

        /// <summary>
        /// Same filter as hover. The stats refresh after the card leaves a slot of the current
        /// wave.
        /// </summary>
        void OnCardOutSlot(UI.UICardDragManager.OverOutParameters parameters)
        {
            if (!editingEnabled)
            {
                return;
            }

            if (parameters.DropSlot is EditFortressWaveDropHandler)
            {
                EditFortressWaveView waveView = (parameters.DropSlot as EditFortressWaveDropHandler).WaveView;

                // Only accept card drops on the current wave
                if (waveView.WaveIndex == currentWaveIndex)
                {
                    waveView.HandleCardDragOut(parameters);
                    UpdateStats();
                }
            }
        }

        /// <summary>
        /// Tests a drop on the current wave by swapping in the wave it would produce, reading cost
        /// and width, then restoring the old wave. Over cost or too wide sends the card home;
        /// otherwise each unit of the new wave is written to its slot.
        /// </summary>
        void OnCardDropped(UI.UICardDragManager.DropParameters dropParameters)
        {
            if(!editingEnabled)
            {
                return;
            }

            if (dropParameters.DropSlot is EditFortressWaveDropHandler)
            {
                EditFortressWaveView waveView = (dropParameters.DropSlot as EditFortressWaveDropHandler).WaveView;

                // Only accept card drops on the current wave
                if (waveView.WaveIndex == currentWaveIndex)
                {
                    // Builds the wave as it would look with the dropped card placed; nothing in
                    // the fortress model changes yet.
                    FortressDef.FortressWaveDef newWaveDef = waveView.GetWaveDefFromDrop(dropParameters);
                    FortressDef.FortressWaveDef tempWaveDef = playerCompanyEditVO.PlayerFortressVO.GetWaveDef(currentWaveIndex);

                    playerCompanyEditVO.PlayerFortressVO.OverrideWaveDef(newWaveDef, currentWaveIndex);

                    int modifiedCost = playerCompanyEditVO.PlayerFortressVO.UserFortressStats.Cost;
                    bool modifiedExceededMaxWidth = playerCompanyEditVO.PlayerFortressVO.AnyWavesExceededMaxWidth();
                    // The old wave is restored before any checks, so a rejected drop leaves the
                    // model untouched.
                    playerCompanyEditVO.PlayerFortressVO.OverrideWaveDef(tempWaveDef, currentWaveIndex);

                    // The cost check comes first, so a drop that breaks both limits shows only the
                    // cost popup.
                    if (modifiedCost > PlayerModel.Instance.DeckCostLimit)
                    {
                        Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_cost_issue"), Localization.Get("ok"));
                        dropParameters.ReturnCardHome();
                        // Clears the hover preview the wave view showed for the rejected card.
                        waveView.HandleCardDragOut(dropParameters);
                    } 
                    else if(modifiedExceededMaxWidth)
                    {
                        Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_wave_exceeded_width"), Localization.Get("ok"));
                        dropParameters.ReturnCardHome();
                        waveView.HandleCardDragOut(dropParameters);
                    }
                    else
                    {
                        for(int i = 0; i < newWaveDef.FortressUnits.Count; ++i)
                        {
                            // Commits slot by slot, so slot i in the fortress takes the
                            // PlayerUnitVO at index i of the new wave.
                            playerCompanyEditVO.PlayerFortressVO.SetFortressUnitInWaveSlot(currentWaveIndex, i, newWaveDef.FortressUnits[i].PlayerUnitVO);
                        }

                        waveView.HandleAcceptedCardDrop();

                        // NOTE: This is another way to animate a card being dropped. This
                        //       removes the card from view entirely. If we don't do this,
                        //       the PlayCardOffAnimationComplete function is responsible
                        //       for cleaning this up.
                        dropParameters.RemoveCard();

                        // Refreshes the inventory so the placed unit no longer appears there.
                        inventoryView.UpdateWindowAnimated(false);
                    }

                    // Runs for accepted and rejected drops on the current wave alike.
                    UpdateStats();
                    AchievementManager.MarkAchievementComplete("manage_fortress");
                }
                else
                {
                    // Keep the card in its original position
                    dropParameters.ReturnCardHome();
                }
            }
            else
            {
                // Keep the card in its original position
                dropParameters.ReturnCardHome();
            }
        }

        /// <summary>
        /// Callback made by an EditFortressWaveSlot when its a drop target for clearing from the dragged card
        /// </summary>
        void OnClearSlotDropTarget(EditFortressWaveSlot dropSlot)
        {
            // Empties the slot in the model, then refreshes inventory, stats and the wave view two
            // Owner levels up from the slot.
            playerCompanyEditVO.PlayerFortressVO.SetFortressUnitInWaveSlot(dropSlot.WaveIndex, dropSlot.SlotIndex, null);

            inventoryView.UpdateWindowAnimated(false);
            UpdateStats();

            dropSlot.Owner.Owner.UpdateView();
            AchievementManager.MarkAchievementComplete("manage_fortress");
        }

        #endregion

        #region Quick View Popup
        void OnShowQuickViewPopup(UnitLocations whereFound, PlayerUnitVO playerUnitVO)
        {
            OnShowQuickViewPopup(whereFound, playerUnitVO, true);
        }

        /// <summary>
        /// Opens the quick view for the units of the location the card came from. It returns
        /// without showing anything when the list is empty, the unit is null, or the unit isn't in
        /// the list.
        /// </summary>
        void OnShowQuickViewPopup(UnitLocations whereFound, PlayerUnitVO playerUnitVO, bool pushRestoreState = true)
        {
            quickViewUnitLocation = whereFound;
            quickViewPlayerUnitVOs = GetQuickViewPlayerUnitVOs(quickViewUnitLocation);

            // There should always be PlayerUnitVOs (the card was clicked), but
            // insurance doesn't hurt
            if (quickViewPlayerUnitVOs == null || quickViewPlayerUnitVOs.Count == 0 || playerUnitVO == null)
            {
                return;
            }

            // Indexes are taken after null slots are removed, so they count only filled slots.
            int startingIndex = quickViewPlayerUnitVOs.IndexOf(playerUnitVO);

            // Just In Case
            if (startingIndex == -1)
            {
                return;
            }

            if (pushRestoreState)
            {
                // A restore entry is pushed only for user-opened popups; the reopen path in
                // WaitForQuickViewAlignment passes false.
                RestoreStates.Push(new RestoreState(playerUnitVO, whereFound));
            }

            Overlay.OverlayUI.Instance.PopupStateMachine.PushState(new UI.QuickViewPopupState(Overlay.OverlayUI.Instance, new System.Collections.Hashtable()
            {
                { "playerUnitVOs", quickViewPlayerUnitVOs },
                { "initialUnitVOIndex", startingIndex },
                { "unitManagementUI", State.UnitManagementUI },
                { "hideBattleTab", true },
                { "playerCompanyEditVO", playerCompanyEditVO },
                { "popupClosedCallback", new System.Action<PlayerUnitVO>(OnQuickViewPopupClosed) },
                { "unitChangedCallback", new System.Action<PlayerUnitVO, int>(OnQuickViewUnitChanged) }
            }));
            // Stops card-held events while the popup is open, so holding another card can't stack
            // a second popup. OnQuickViewPopupClosed registers it again.
            cardDragManager.UnregisterCardHeldListener(OnShowQuickViewPopup);

            if (quickViewUnitLocation == UnitLocations.INVENTORY)
            {
                // scroll to card
                inventoryView.Scroller.CenterScrollerItem(startingIndex);
            }
            else if (quickViewUnitLocation == UnitLocations.ACTIVE_FORTRESS)
            {
                CenterOnUnitWaveSlot(playerUnitVO);
            }
        }

        /// <summary>
        /// Adds the held-card listener back, pulses the card of the last unit viewed, and pops the
        /// restore entry the open pushed.
        /// </summary>
        void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
        {
            cardDragManager.RegisterCardHeldListener(OnShowQuickViewPopup);

            GameObject containerGameObject = GetContainerGameObjectFromPlayerUnitVO(playerUnitVO);

            if (containerGameObject != null)
            {
                quickViewCardHighlightEffect.PlayPulseEffect(containerGameObject);
            }

            if (RestoreStates.Count > 0)
            {
                RestoreStates.Pop();
            }
        }

        /// <summary>
        /// Follows paging in the popup by centering the matching card, and updates the top restore
        /// entry so a return reopens on the unit last viewed.
        /// </summary>
        void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
        {
            if (quickViewUnitLocation == UnitLocations.INVENTORY)
            {
                int newIndexInInventory = quickViewPlayerUnitVOs.IndexOf(playerUnitVO);
                inventoryView.Scroller.CenterScrollerItem(newIndexInInventory);
            }
            else if (quickViewUnitLocation == UnitLocations.ACTIVE_FORTRESS)
            {
                CenterOnUnitWaveSlot(playerUnitVO);
            }

            if (RestoreStates.Count > 0)
            {
                RestoreStates.Peek().playerUnitVO = playerUnitVO;
            }
        }

        /// <summary>
        /// Returns null for any location other than the active fortress and the inventory, which
        /// makes OnShowQuickViewPopup return early.
        /// </summary>
        List<PlayerUnitVO> GetQuickViewPlayerUnitVOs(UnitLocations whereFound)
        {
            List<PlayerUnitVO> playerUnitVOs = null;
            switch (whereFound)
            {
                case UnitLocations.ACTIVE_FORTRESS:
                    playerUnitVOs = playerCompanyEditVO.PlayerFortressVO.PlayerUnitVOList;

                    // Some wave slots are empty. Getting rid of those.
                    playerUnitVOs.RemoveAll(x => x == null);
                    break;
                case UnitLocations.INVENTORY:
                    playerUnitVOs = inventoryView.CurrentUnits;
                    break;
            }

            return playerUnitVOs;
        }

        /// <summary>
        /// Finds the on-screen card for a unit using quickViewUnitLocation from the last popup
        /// opened. Wave slots are matched by reference and only visible unit images count.
        /// </summary>
        GameObject GetContainerGameObjectFromPlayerUnitVO(PlayerUnitVO playerUnitVO)
        {
            if (playerUnitVO == null)
            {
                // Nothing to do
                return null;
            }

            switch (quickViewUnitLocation)
            {
                case UnitLocations.ACTIVE_FORTRESS:
                    // Iterate through all wave slots to find the card view GameObject
                    // with a matching player unit VO.
                    foreach (EditFortressWaveView waveView in waveViews)
                    {
                        if (waveView == null || waveView.ActiveWaveSlotMap == null)
                            continue;

                        foreach (EditFortressWaveSlotContainer container in waveView.ActiveWaveSlotMap.Values)
                        {
                            if (container == null || container.WaveSlots == null)
                                continue;

                            foreach (EditFortressWaveSlot waveSlot in container.WaveSlots)
                            {
                                if (waveSlot == null)
                                    continue;

                                if (waveSlot.PlayerUnitVO == playerUnitVO && waveSlot.UnitImage != null && waveSlot.UnitImage.gameObject.activeInHierarchy)
                                {
                                    return waveSlot.UnitImage.gameObject;
                                }
                            }
                        }
                    }
                    // When no wave slot matches, control falls through to the final null return.
                    break;
                case UnitLocations.INVENTORY:
                    // Look up container game object from inventory
                    BaseInventoryCardContainer container2 = inventoryView.GetCardContainerForPlayerUnitVO(playerUnitVO);
                    if (container2 != null)
                    {
                        return container2.gameObject;
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Converts a fortress wave index into its reversed scroller child position: (waveIdx -
        /// (totalWaves - 1)) * -1, so wave 1 of 5 gives child 3. A unit not in any wave gives -1
        /// and no scrolling.
        /// </summary>
        void CenterOnUnitWaveSlot(PlayerUnitVO playerUnitVO)
        {
            int waveIdx = playerCompanyEditVO.PlayerFortressVO.FindWaveIdxFromUnitVO(playerUnitVO);
            if (waveIdx != -1)
            {
                int relativeWaveId = (waveIdx - (totalWaves - 1)) * -1;
                centerer.CenterOn(relativeWaveId, snap: true, align: false);
            }
        }
        #endregion

        /// <summary>
        /// Clears only the saved mode, so the next Show starts in Idle. currentWaveIndex is left
        /// unchanged.
        /// </summary>
        public static void ResetStaticData()
        {
            lastExitedState = AnimationState.Idle;
        }
    }
}
