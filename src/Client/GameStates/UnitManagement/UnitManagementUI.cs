/*
 * Runs the unit-management screen. An initialization coroutine finds the child widgets, builds the
 * edit model and card drag manager, and then hands control to a state machine; the states call
 * back into the public Create*, Destroy* and ActivateSelector methods to build, tear down and show
 * each view. Views raise events that this class turns into state changes or server requests:
 * ChangeState replaces the current view, while PushState and PopState layer unit info, upgrade and
 * evolution over it. Every view shares the model's single PlayerCompanyEditVO. Sell, upgrade and
 * promote run their effects only after the loading panel has hidden, and an upgrade first saves
 * any pending deck or fortress change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.JSON;
using Poker.Client.Analytics;
using Poker.Client.API;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement
{
    /// <summary>
    /// Owns every unit-management view and the shared edit model, and acts as the context passed
    /// into each state of the state machine.
    /// </summary>
    public class UnitManagementUI : BaseGameStateUI<UnitManagementState>
    {
        /// <summary>
        /// The view to open first. InitializeCoroutine maps each value to one state-machine state.
        /// </summary>
        public enum States
        {
            Selector,
            EditDeck,
            EditFortress,
            ViewAll
        }

        /// <summary>
        /// Raised once, at the end of InitializeCoroutine, after the starting state has been
        /// entered, so listeners can expect the model and the first view to exist.
        /// </summary>
        public event Action InitializedEvent;

        /// <summary>
        /// Keys into alertNotifMap, one for each selector button's alert badge.
        /// </summary>
        private const string MANAGE_DECK_KEY = "manage_deck";
        private const string MANAGE_FORTRESS_KEY = "manage_fortress";
        private const string SELL_KEY = "sell";

        /// <summary>
        /// Filled in InitializeCoroutine, and ActivateSelector indexes all three keys directly.
        /// Dictionary.Add throws on a duplicate key, so the initialization must run only once per
        /// instance.
        /// </summary>
        private Dictionary<string, AlertNotif> alertNotifMap = new Dictionary<string, AlertNotif>();

        private UnitManagementStateMachine stateMachine;
        /// <summary>
        /// Wraps the PlayerCompanyEditVO that every view edits. It stays null until after the first
        /// frame wait in InitializeCoroutine.
        /// </summary>
        private UnitManagementModel unitManagementModel;

        private RectTransform content;

        //views
        private EditDeckView editDeckView;
        private UpgradeView upgradeView;
        private AllUnitsView allUnitsView;
        private UpgradeAllUnitsView upgradeAllUnitsView;
        private PromoteAllUnitsView promoteAllUnitsView;
        private EvolutionView evolutionView;
        private EditFortressView editFortressView;

        /// <summary>
        /// Shared by the edit deck, edit fortress, all units, upgrade-all and promote-all views.
        /// Dispose releases it only after all those views are destroyed.
        /// </summary>
        private UICardDragManager cardDragManager;

        private GameObject selectorGO;
        private GameObject titleBarGO;

        //capacity label
        private TextMeshProUGUI capacityLabel;
        private Button capacityButton;
        /// <summary>
        /// The last InventoryLimit drawn. FixedUpdate compares against it so the label is redrawn
        /// only when the limit changes.
        /// </summary>
        private int previousCapacityValue;

        // selector buttons
        private Button editDeckButton;
        private Button editFortressButton;
        private Button viewInventoryButton;

        public UnitManagementUI() { }

        

        private Transform cachedTransform;
        /// <summary>
        /// Sets up the camera in Awake, so it exists before Init or any coroutine runs.
        /// </summary>
        private void Awake()
        {
            this.InitCamera();
        }

        /// <summary>
        /// Returns at once. Setup then spreads across the following frames, so callers that need
        /// the screen ready should wait for InitializedEvent.
        /// </summary>
        public void Init(States state)
        {
            this.StartCoroutine(this.InitializeCoroutine(state));
        }
        

        protected IEnumerator InitializeCoroutine(States state)
        {
            this.cachedTransform = this.transform;

            // All widget lookups below are relative to the "Content" child; a missing child in the
            // prefab surfaces here.
            this.content = this.cachedTransform.FindChildComponent<RectTransform>("Content");
            this.capacityLabel = this.content.FindChildComponent<TextMeshProUGUI>("Capacity/Value");
            this.capacityButton = this.content.FindChildComponent<Button>("Capacity/AddButton");
            this.editDeckButton = this.content.FindChildComponent<Button>("ScrollView/Content/EditDeckButton");
            this.editFortressButton = this.content.FindChildComponent<Button>("ScrollView/Content/EditFortressButton");
            this.viewInventoryButton = this.content.FindChildComponent<Button>("ScrollView/Content/ViewInventoryButton");

            // The drag manager is rooted at this object's RectTransform, so drags made in any view
            // share one canvas space.
            this.cardDragManager = new UICardDragManager();
            this.cardDragManager.Init((this.cachedTransform as RectTransform));

            // The state machine, model, capacity label and static view data are set up only after
            // this wait. Until then unitManagementModel is null, which UpdateCapacityValue guards
            // against.
            yield return new WaitForEndOfFrame();

            this.stateMachine = this.GetComponent<UnitManagementStateMachine>();
            this.unitManagementModel = new UnitManagementModel();

            // UpdateCapacityValue also stores the limit. The call here draws the label for the
            // first time now that the model exists.
            this.previousCapacityValue = PlayerModel.Instance.InventoryLimit;
            this.UpdateCapacityValue();

            // Clears the static data of both edit views before any view of this screen is created,
            // so nothing is carried over from an earlier visit.
            EditDeckView.ResetStaticData();
            EditFortressView.ResetStaticData();

            yield return new WaitForEndOfFrame();

            // The root of the three selector buttons. The FTUE tip and OnReenbleSelector look up
            // buttons underneath it.
            this.selectorGO = this.cachedTransform.FindChild("Content/ScrollView/Content").gameObject;
            this.alertNotifMap.Add(MANAGE_DECK_KEY, this.cachedTransform.FindChildComponent<AlertNotif>("Content/ScrollView/Content/EditDeckButton/Content/Alert"));
            this.alertNotifMap.Add(MANAGE_FORTRESS_KEY, this.cachedTransform.FindChildComponent<AlertNotif>("Content/ScrollView/Content/EditFortressButton/Content/Alert"));
            this.alertNotifMap.Add(SELL_KEY, this.cachedTransform.FindChildComponent<AlertNotif>("Content/ScrollView/Content/ViewInventoryButton/Content/Alert"));

            // Every badge starts with an empty string. ActivateSelector later gives each one its
            // count.
            foreach (AlertNotif alertNotif in this.alertNotifMap.Values)
            {
                alertNotif.Init(string.Empty);
            }

            this.titleBarGO = this.cachedTransform.FindChild("Navigation").gameObject;

            // Opens the requested view. Starting in EditFortress goes straight to
            // ShowEditFortress, without the PvP unlock check that OnClickedEditFortress makes.
            // Starting in ViewAll calls ShowAllView, which logs no analytics event.
            switch (state)
            {
                case States.Selector:
                    this.ShowSelector();
                    break;
                case States.EditDeck:
                    this.ShowEditDeckView();
                    break;
                case States.EditFortress:
                    this.ShowEditFortress();
                    break;
                case States.ViewAll:
                    this.ShowAllView();
                    break;
            }
            // Raised only after the starting state's ChangeState has run.
            if (this.InitializedEvent != null)
            {
                this.InitializedEvent();
            }
        }

        /// <summary>
        /// Polls at the fixed-update rate but redraws only when InventoryLimit changes. A change in
        /// unit count alone is shown by the explicit UpdateCapacityValue calls after selling and in
        /// ActivateSelector.
        /// </summary>
        public void FixedUpdate()
        {
            if (this.previousCapacityValue != PlayerModel.Instance.InventoryLimit)
            {
                this.UpdateCapacityValue();
            }
        }

        public void OnVisible()
        {
            // Only runs while the explain-management tutorial step is still pending.
            if (FTUEManager.CheckEvent("FTUE_EXPLAIN_MANAGEMENT", false))
            {
                // Raycasters stay off for the 0.3 s delay, so taps during that time cannot reach
                // the screen. They are turned back on once the popup has been shown.
                OverlayUI.EnableAllGraphicRaycasters(false);

                DelayedCallController.DelayCall(0.3f, () =>
                {
                    // All three popup callbacks are OnFTUEExplainComplete, so however the popup
                    // closes, the tutorial moves on to the next step.
                    OverlayUI.Instance.ShowFTUEPopup(
                        FTUEManager.FindEvent("FTUE_EXPLAIN_MANAGEMENT"),
                        this.OnFTUEExplainComplete,
                        this.OnFTUEExplainComplete,
                        this.OnFTUEExplainComplete
                    );

                    OverlayUI.EnableAllGraphicRaycasters(true);
                });
            }
        }

        private void OnBackButtonClicked()
        {
            // Escape goes home only when no popup is on the overlay popup stack. With a popup
            // open, this handler does nothing.
            if (OverlayUI.Instance.PopupStateMachine.PeekState() == null)
            {
                OverlayUI.Instance.OnClickHome();
            }
        }

        
        /// <summary>
        /// Colours and fills the capacity label. With 52 units and a limit of 50 the label turns
        /// red; at 50 of 50 it stays white, because only a count strictly above the limit counts as
        /// over. The text comes from the "percentage" localization key, filled with the count and
        /// then the limit.
        /// </summary>
        private void UpdateCapacityValue()
        {
            this.previousCapacityValue = PlayerModel.Instance.InventoryLimit;

            // Does nothing before initialization completes, when the label or the model is not yet
            // available.
            if (this.capacityLabel != null && this.unitManagementModel != null && this.unitManagementModel.PlayerCompanyEditVO != null)
            {
                int unitCount = this.unitManagementModel.PlayerCompanyEditVO.UnitCount;
                int inventoryLimit = PlayerModel.Instance.InventoryLimit;

                this.capacityLabel.color = (unitCount > inventoryLimit) ? Color.red : Color.white;
                this.capacityLabel.text = Localization.Get("percentage", new StringList() { unitCount.ToString(), inventoryLimit.ToString() });
            }
        }

        //FTUE
        private void OnFTUEExplainComplete(BasePopupState popupState)
        {
            // Completes the explain step. If the enter-from-selector step is still pending, it
            // points a tip at the Edit Deck button and locks every other control, so Edit Deck is
            // the only action left. The lock is lifted by OnReenbleSelector when the edit deck
            // view raises ReenableSelectorEvent.
            FTUEManager.MarkFTUEEventComplete("FTUE_EXPLAIN_MANAGEMENT");

            if (FTUEManager.CheckEvent("FTUE_ENTER_MANAGE_FROM_SELECTOR", false))
            {
                Transform contentTx = this.selectorGO.transform;

                FTUEEvent ftueEvent = FTUEManager.FindEvent("FTUE_ENTER_MANAGE_FROM_SELECTOR");
                // Falls back to a size of 300 and the Top side when the event's action data does
                // not supply them.
                int tipSize = ftueEvent.GetActionDataInt("tip_size", 300);
                FTUETip.Sides tipSide = EnumUtils.StringToEnum<FTUETip.Sides>(ftueEvent.GetActionDataString("tip_side", string.Empty), FTUETip.Sides.Top);

                RectTransform editDeckBtnRectTx = contentTx.FindChild("EditDeckButton") as RectTransform;

                // Converts the button's world position to screen coordinates through the UI
                // camera, because FTUETip.Show takes a screen point.
                Vector3 tipWorldPoint = UIContainer.Instance.UICamera.WorldToScreenPoint(editDeckBtnRectTx.position);

                FTUETip.Show(tipWorldPoint,
                    tipSize,
                    tipSide,
                    ftueEvent.BodyStringId,
                    ftueEvent.GetActionDataBool("show_hand_tap", false)
                );

                // Edit Deck is left interactive on purpose; only the other selector buttons, the
                // capacity button and the overlay buttons are disabled.
                contentTx.FindChildComponent<Button>("EditFortressButton").interactable = false;
                contentTx.FindChildComponent<Button>("ViewInventoryButton").interactable = false;
                this.capacityButton.interactable = false;

                OverlayUI.Instance.EnableAllButtons(false);
            }
        }

        /// <summary>
        /// Reverses the lockout made in OnFTUEExplainComplete. The Edit Deck button is not touched
        /// because it was never disabled.
        /// </summary>
        private void OnReenbleSelector()
        {
            Transform contentTx = this.selectorGO.transform;
            contentTx.FindChildComponent<Button>("EditFortressButton").interactable = true;
            contentTx.FindChildComponent<Button>("ViewInventoryButton").interactable = true;
            this.capacityButton.interactable = true;

            OverlayUI.Instance.EnableAllButtons(true);
        }
        
        //Edit fortress
        private void ShowEditFortress()
        {
            // Replaces the current state rather than pushing, then logs the analytics event
            // together with the player's level.
            this.stateMachine.ChangeState(new EditFortressState(this));
            GameEventTracker.RecordGameEventImmediate("gameplay.manage.manage fortress", "player level",
                PlayerModel.Instance.Level.ToString());
        }

        /// <summary>
        /// Called by the state machine's fortress state. It loads the prefab from Resources,
        /// creates the view with drawing disabled and hands it the shared edit model and drag
        /// manager. DestroyEditFortressView must run to remove the back handler.
        /// </summary>
        public void CreateEditFortressView()
        {
            var prefab = Resources.Load("UI/UnitManagement/EditFortressView/EditFortressViewCanvas") as GameObject;
            this.editFortressView = ObjectManager.Instantiate(prefab).GetComponent<EditFortressView>();
            this.editFortressView.EnableDrawing(false);
            this.editFortressView.Init(this.unitManagementModel.PlayerCompanyEditVO, this.cardDragManager);

            this.editFortressView.ReturnToSelectorEvent += this.OnUIBackClicked;
        }

        public void DestroyEditFortressView()
        {
            // Does nothing when the view is already gone, which lets Dispose call every Destroy
            // method whatever views currently exist.
            if (this.editFortressView != null)
            {
                this.editFortressView.ReturnToSelectorEvent -= this.OnUIBackClicked;

                this.editFortressView.Dispose();
                GameObject.Destroy(this.editFortressView.gameObject);
                this.editFortressView = null;
            }
        }

		/// <summary>
		/// Pushes unit info over the current state, so PopState, through the unit info
		/// CompleteEvent, returns to the view underneath.
		/// </summary>
		public void OnShowUnitInfo(PlayerUnitVO playerUnitVO)
		{
			// The state reads the unit under the "playerUnitVO" key. The upgrade and evolution
			// states use the same key.
			this.stateMachine.PushState(new UnitInfoState(this, new Hashtable() {{ "playerUnitVO", playerUnitVO }}));
		}
        
		/// <summary>
		/// Unlike OnShowUnitInfo, this replaces the current state, so there is nothing beneath it
		/// to pop back to.
		/// </summary>
		private void OnChangeToUnitInfo(PlayerUnitVO playerUnitVO)
		{
			this.stateMachine.ChangeState(new UnitInfoState(this, new Hashtable() {{ "playerUnitVO", playerUnitVO }}));
		}
		
		/// <summary>
		/// The unit info UI is created and owned by GameStateController; this class only subscribes
		/// to it. Its upgrade and promote events push the upgrade or evolution state over the unit
		/// info.
		/// </summary>
		public void CreateUnitInfo()
		{
		    GameStateController.Instance.InitUnitInfo();

            var unitInfo = GameStateController.Instance.UnitInfo;

            unitInfo.CompleteEvent += this.OnClickedBackFromPushedState;
			unitInfo.UpgradeEvent += this.OnShowUpgradeView;
            unitInfo.PromoteEvent += this.OnShowEvoView;
            // Showing another unit from inside unit info pushes a further unit-info state onto the
            // stack.
            unitInfo.ShowUnitInfoEvent += OnShowUnitInfo;
		}
		
		public void DestroyUnitInfo()
		{
		    // Unsubscribes from the controller's unit info, then asks the controller to destroy
		    // it. Does nothing when no unit info exists.
		    var unitInfo = GameStateController.Instance.UnitInfo;
		    if (unitInfo != null)
			{
                unitInfo.CompleteEvent -= this.OnClickedBackFromPushedState;
				unitInfo.UpgradeEvent -= this.OnShowUpgradeView;
                unitInfo.PromoteEvent -= this.OnShowEvoView;

		        GameStateController.Instance.DestroyUnitInfo();
			}
		}

        public void OnClickAddMoreCapacity()
        {
            // Opens the capacity expansion popup on the overlay popup stack, leaving the current
            // screen state unchanged.
            OverlayUI.Instance.PopupStateMachine.PushState(new ExpandArsenalPopupState(OverlayUI.Instance, null));
        }
        //view all

        private void OnShowViewAll()
        {
            // Opens the all-units view and logs the analytics event; Init with ViewAll skips this
            // logging.
            this.ShowAllView();

            GameEventTracker.RecordGameEventImmediate("gameplay.manage.all view", "player level",
                PlayerModel.Instance.Level.ToString());
        }

        private void OnSellUnits()
        {
            // The loading panel stays up until either the success or the failure callback hides
            // it.
            OverlayUI.Instance.ShowSimpleLoadingPanel();
            UnitManagementAPI.Instance.SellUnits(
                this.unitManagementModel.PlayerCompanyEditVO.SellUnitIds,
                this.unitManagementModel.PlayerCompanyEditVO.GetTotalSellPrice(),
                this.OnSellUnitsSuccess,
                this.OnSellUnitsFailure
            );
        }

        /// <summary>
        /// Hooks a one-time handler before hiding the panel, so the sell effects play only once the
        /// panel is fully hidden.
        /// </summary>
        private void OnSellUnitsSuccess(JSONObject response)
        {
            OverlayUI.Instance.LoadingPanelHidden += this.OnLoadingPanelHiddenAfterSell;
            OverlayUI.Instance.HideSimpleLoadingPanel();
        }

        private void OnLoadingPanelHiddenAfterSell()
        {
            // Unsubscribes first, so this runs once per sale. It then plays the effects, refreshes
            // the capacity label and clears the pending sell list, which keeps those units from
            // being sent with the next sale.
            OverlayUI.Instance.LoadingPanelHidden -= this.OnLoadingPanelHiddenAfterSell;
            this.allUnitsView.ShowSellEffects();
            this.UpdateCapacityValue();
            this.unitManagementModel.PlayerCompanyEditVO.SellUnits.Clear();
        }


        private void OnSellUnitsFailure(string result)
        {
            // Any result without a mapping, including null, shows the generic problem message; 200
            // and 210 map to the deck and fortress messages.
            string errorMessage = "there_was_a_problem";

            switch (result)
            {
                case "200":
                    errorMessage = "units_in_deck";
                    break;
                case "210":
                    errorMessage = "units_in_fortress";
                    break;
            }

            OverlayUI.Instance.HideSimpleLoadingPanel();
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get(errorMessage), Localization.Get("ok"), null);

        }

        private void ShowAllView()
        {
            // Replaces the current state with the all-units view, without logging; OnShowViewAll
            // adds the logging.
            this.stateMachine.ChangeState(new ViewAllUnitsState(this));
        }

        /// <summary>
        /// Called by the all-units state. Selling in this view goes through OnSellUnits, and its
        /// back event returns to the selector.
        /// </summary>
        public void CreateAllView()
        {
            var prefab = Resources.Load("UI/UnitManagement/InventoryView/InventoryViewCanvas") as GameObject;
            this.allUnitsView = ObjectManager.Instantiate(prefab).GetComponent<AllUnitsView>();
            this.allUnitsView.EnableDrawing(false);
            this.allUnitsView.Init(this.unitManagementModel.PlayerCompanyEditVO, this.cardDragManager);
            this.allUnitsView.SellUnitsEvent += this.OnSellUnits;
            this.allUnitsView.ReturnToSelectorEvent += this.OnUIBackClicked;
        }

        /// <summary>
        /// Ignores which view raised the event and always returns to the selector.
        /// </summary>
        public void OnUIBackClicked(BaseUnitManagementView view)
        {
            this.ShowSelector();
        }

        public void DestroyAllView()
        {
            if (this.allUnitsView != null)
            {
                this.allUnitsView.SellUnitsEvent -= this.OnSellUnits;
                this.allUnitsView.ReturnToSelectorEvent -= this.OnUIBackClicked;

                this.allUnitsView.Dispose();
                GameObject.Destroy(this.allUnitsView.gameObject);
                this.allUnitsView = null;
            }
        }

        //Evolution
        private void OnShowEvoView(PlayerUnitVO playerUnitVO)
        {
            // Pushes evolution over the current state; both completing and cancelling evolution
            // pop back to it.
            this.stateMachine.PushState(new EvolutionState(this, new Hashtable() {{ "playerUnitVO", playerUnitVO }}));
        }

        private void OnChangeToEvoView(PlayerUnitVO playerUnitVO)
        {
            // Replaces the current state with evolution, so cancelling or completing pops whatever
            // lies beneath it on the stack.
            this.stateMachine.ChangeState(new EvolutionState(this, new Hashtable() {{ "playerUnitVO", playerUnitVO }}));
        }

        /// <summary>
        /// Unlike the grid views, evolution gets no drag manager. Its PromoteEvent sends the
        /// promotion request, and both its cancel and complete events pop the state.
        /// </summary>
        public void CreateEvoView()
        {
            var prefab = Resources.Load("UI/UnitManagement/EvoView/EvoViewCanvas") as GameObject;
            this.evolutionView = ObjectManager.Instantiate(prefab).GetComponent<EvolutionView>();
            this.evolutionView.EnableDrawing(false);
            this.evolutionView.Init(this.unitManagementModel.PlayerCompanyEditVO);

            this.evolutionView.PromoteEvent += this.OnClickedPromote;
            this.evolutionView.CanceledEvent += this.OnPromotionViewComplete;
            this.evolutionView.CompleteEvent += this.OnPromotionViewComplete;
            this.evolutionView.OnShowUnitInfoEvent += this.OnShowUnitInfo;
        }

        public void DestroyEvoView()
        {
            if (this.evolutionView != null)
            {
                this.evolutionView.PromoteEvent -= this.OnClickedPromote;
                this.evolutionView.CanceledEvent -= this.OnPromotionViewComplete;
                this.evolutionView.CompleteEvent -= this.OnPromotionViewComplete;

                this.evolutionView.Dispose();
                GameObject.Destroy(this.evolutionView.gameObject);
                this.evolutionView = null;
            }
        }

        //Upgrade
        private void OnUpgradeUnit()
        {
            // The loading panel stays up across the whole chain: deck or fortress save, then the
            // upgrade request. Every failure path hides it.
            OverlayUI.Instance.ShowSimpleLoadingPanel();

            //	If the active deck used for the upgrade requires a save.
            if (this.unitManagementModel.PlayerCompanyEditVO.RequiresSync)
            {
                // The deck is checked first. When both the deck and the fortress have pending
                // changes, only the deck is saved, because its success callback goes straight to
                // UpgradeUnit.
                this.SaveActiveDeckForUpgrade();
            }
            else if (this.unitManagementModel.PlayerCompanyEditVO.PlayerFortressVO != null && this.unitManagementModel.PlayerCompanyEditVO.PlayerFortressVO.HasChanged)
            {
                // Checks for a fortress before reading HasChanged, since a player may have no
                // fortress.
                this.SaveFortressForUpgrade();
            }
            else
            {
				// Up next, the actual upgrading.
				this.UpgradeUnit();
			}
        }

        /// <summary>
        /// Sends the target unit, the final scrap ids, the cost and the resulting XP. For example,
        /// a unit at 120 XP with a TotalXPDelta of 80 is sent as 200.
        /// </summary>
        private void UpgradeUnit()
        {
            UnitManagementAPI.Instance.UpgradeUnit(
                this.unitManagementModel.PlayerCompanyEditVO.SelectedUpgradeUnit.Id,
                this.unitManagementModel.PlayerCompanyEditVO.FinalScrapUnitIds,
                this.unitManagementModel.PlayerCompanyEditVO.UpgradeStats.Cost,
                (this.unitManagementModel.PlayerCompanyEditVO.SelectedUpgradeUnit.XP + this.unitManagementModel.PlayerCompanyEditVO.UpgradeStats.TotalXPDelta),
                this.OnUpgradeUnitSuccess,
                this.OnUpgradeUnitFailure);
        }

        private void OnUpgradeUnitSuccess(JSONObject response)
        {
            // As with selling, the effects wait until the loading panel has finished hiding.
            OverlayUI.Instance.LoadingPanelHidden += this.OnLoadingPanelHiddenAfterUpgrade;
            OverlayUI.Instance.HideSimpleLoadingPanel();
        }

        private void OnLoadingPanelHiddenAfterUpgrade()
        {
            // Plays the effects before clearing the selected upgrade data from the edit model.
            OverlayUI.Instance.LoadingPanelHidden -= this.OnLoadingPanelHiddenAfterUpgrade;
            this.upgradeView.PlayUpgradeEffects();
            this.unitManagementModel.PlayerCompanyEditVO.ClearUpgradeUnits();
        }

        private void OnUpgradeUnitFailure(string result)
        {
            // Mapped results: 250 deck, 260 fortress, 230 max level, 270 not enough coins;
            // anything else shows the generic message.
            string errorMessage = "there_was_a_problem";
            switch (result)
            {
                case "250":
                    errorMessage = "units_in_deck";
                    break;
                case "260":
                    errorMessage = "units_in_fortress";
                    break;
                case "230":
                    errorMessage = "upgrade_at_max_level";
                    break;
                case "270":
                    errorMessage = "upgrade_not_enough_coins";
                    break;
            }
            OverlayUI.Instance.HideSimpleLoadingPanel();
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get(errorMessage), Localization.Get("ok"), null);
        }

        private void SaveActiveDeckForUpgrade()
        {
            // Saves the active company together with its index, so the server knows which deck is
            // active before the upgrade.
            UnitManagementAPI.Instance.SaveDeck(
              this.unitManagementModel.PlayerCompanyEditVO.ActiveCompanyVO,
              this.unitManagementModel.PlayerCompanyEditVO.ActiveCompanyIndex,
              this.OnDeckSaveSuccessForUpgrade,
              this.OnDeckSaveFailureForUpgrade);
        }

        private void OnDeckSaveSuccessForUpgrade(JSONObject response)
        {
            // Copies the saved active index into PlayerModel and clears RequiresSync, so a later
            // upgrade does not save the deck again. The upgrade then goes ahead under the loading
            // panel that is still showing.
            PlayerModel.Instance.ActiveCompanyIndex = this.unitManagementModel.PlayerCompanyEditVO.ActiveCompanyIndex;
            this.unitManagementModel.PlayerCompanyEditVO.RequiresSync = false;
            this.UpgradeUnit();
        }

        private void OnDeckSaveFailureForUpgrade(string response)
        {
            // Any deck save failure shows invalid_deck and stops the chain, so no upgrade request
            // is sent.
            OverlayUI.Instance.HideSimpleLoadingPanel();

            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("invalid_deck"), Localization.Get("ok"), null);
        }

        private void SaveFortressForUpgrade()
        {
            // Checks the fortress locally for empty waves, over-wide waves and cost before sending
            // it. Any failing check stops the upgrade without a server call.
            if (this.unitManagementModel.PlayerCompanyEditVO.PlayerFortressVO.HasEmptyWaves()
                || this.unitManagementModel.PlayerCompanyEditVO.PlayerFortressVO.AnyWavesExceededMaxWidth()
                || this.unitManagementModel.PlayerCompanyEditVO.PlayerFortressVO.HasExceededCostLimit())
            {
                this.HandleFortressSaveForUpgradeFailure();
            }
            else
            {
                FortressAPI.Instance.UpdateUserFortress(this.unitManagementModel.PlayerCompanyEditVO.PlayerFortressVO.FortressDef,
                    this.OnUpdateUserFortressSuccessForUpgrade,
                    this.OnUpdateUserFortressFailureForUpgrade);
            }
        }

        /// <summary>
        /// The shared end of every fortress save failure: it hides the panel and shows
        /// invalid_fortress, and the upgrade is never requested.
        /// </summary>
        private void HandleFortressSaveForUpgradeFailure()
        {
            OverlayUI.Instance.HideSimpleLoadingPanel();
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("invalid_fortress"), Localization.Get("ok"), null);
        }

        private void OnUpdateUserFortressSuccessForUpgrade(JSONObject response)
        {
            //	When parsing the FortressDef, it can be null, so that would indicate an error.
            if (response == null)
            {
                this.HandleFortressSaveForUpgradeFailure();
                return;
            }
            FortressDef fortress = new FortressDef();
            JSONSerializer.Deserialize(response, fortress);

            // PlayerModel's fortress is replaced before validity is checked, so even an invalid
            // result from the server is kept there.
            PlayerModel.Instance.FortressVO = new FortressVO(fortress);
            if (!PlayerModel.Instance.FortressVO.FortressDef.IsValidFortress)
            {
                this.HandleFortressSaveForUpgradeFailure();
                return;
            }
            this.UpgradeUnit();
        }

        private void OnUpdateUserFortressFailureForUpgrade(string response)
        {
            this.HandleFortressSaveForUpgradeFailure();
        }

        private void OnShowUpgradeView(PlayerUnitVO playerUnitVO)
        {
            // Pushed over the upgrade-all grid or unit info; the view's back event pops it.
            this.stateMachine.PushState(new UpgradeState(this, new Hashtable() {{ "playerUnitVO", playerUnitVO }}));
        }

        /// <summary>
        /// Called by the upgrade state. UpdateView runs right after Init, so the view shows the
        /// selected unit as soon as it appears.
        /// </summary>
        public void CreateUpgradeView()
        {
            var prefab = Resources.Load("UI/UnitManagement/UpgradeView/UpgradeCanvas") as GameObject;
            this.upgradeView = ObjectManager.Instantiate(prefab).GetComponent<UpgradeView>();
            this.upgradeView.EnableDrawing(false);
            this.upgradeView.Init(this.unitManagementModel.PlayerCompanyEditVO);
            this.upgradeView.UpdateView();

            this.upgradeView.UpgradeUnitEvent += this.OnUpgradeUnit;
            this.upgradeView.ClickedBackEvent += this.OnClickedBackFromPushedState;

        }

        public void DestroyUpgradeView()
        {
            if (this.upgradeView != null)
            {
                this.upgradeView.UpgradeUnitEvent -= this.OnUpgradeUnit;
                this.upgradeView.ClickedBackEvent -= this.OnClickedBackFromPushedState;

                this.upgradeView.Dispose();
                GameObject.Destroy(this.upgradeView.gameObject);
                this.upgradeView = null;
            }
        }

        //selector
        public void ShowSelector()
        {
            // Leaving out the early return would re-enter the selector state while it is already
            // active.
            if (this.stateMachine.CurrentState is SelectorState)
            {
                return;
            }
            this.stateMachine.ChangeState(new SelectorState(this));
        }

        /// <summary>
        /// Called as the selector state is shown or hidden. When shown, it refreshes the three
        /// badges, with the fortress badge showing 1 when the fortress cost is invalid, and resets
        /// the button scales. It registers Escape only after the explain tutorial is done. When
        /// hidden, it unregisters Escape.
        /// </summary>
        public void ActivateSelector(bool activated)
        {
            if (activated)
            {
                this.alertNotifMap[MANAGE_DECK_KEY].UpdateView(PlayerModel.Instance.GetAllCompaniesOverCost().Count);
                this.alertNotifMap[MANAGE_FORTRESS_KEY].UpdateView((PlayerModel.Instance.ValidateFortressCost()) ? 0 : 1);
                this.alertNotifMap[SELL_KEY].UpdateView(PlayerModel.Instance.GetNewUnitCount());
                this.ResetButtonScales();

                if (!FTUEManager.CheckEvent("FTUE_EXPLAIN_MANAGEMENT", false))
                {
                    ESCKeyHandler.AddListener(this.OnBackButtonClicked);
                }
            }
            else
            {
                ESCKeyHandler.RemoveListener(this.OnBackButtonClicked);
            }

            // Calls SetActive only when the state really changes.
            if (this.content.gameObject.activeSelf != activated)
            {
                this.content.gameObject.SetActive(activated);
            }

            if (this.titleBarGO.activeSelf != activated)
            {
                this.titleBarGO.SetActive(activated);
            }

            // Refreshes the label on both show and hide, because units may have been sold or
            // scrapped in the view that was just left.
            this.UpdateCapacityValue();
        }

        private void ShowEditDeckView()
        {
            // Replaces the current state, then logs the deck-edit analytics event with the
            // player's level.
            this.stateMachine.ChangeState(new EditDeckState(this));
            GameEventTracker.RecordGameEventImmediate("gameplay.manage.manage deck", "player level",
                PlayerModel.Instance.Level.ToString());
        }

        /// <summary>
        /// Called by the deck state. Besides returning to the selector, the view can raise
        /// ReenableSelectorEvent, which ends the tutorial lockout.
        /// </summary>
        public void CreateEditDeckView()
        {
            var prefab = Resources.Load("UI/UnitManagement/EditDeckView/EditDeckViewCanvas") as GameObject;
            this.editDeckView = ObjectManager.Instantiate(prefab).GetComponent<EditDeckView>();
            this.editDeckView.EnableDrawing(false);
            this.editDeckView.Init(this.unitManagementModel.PlayerCompanyEditVO, this.cardDragManager);
            this.editDeckView.UpdateView();

            this.editDeckView.ReturnToSelectorEvent += this.OnUIBackClicked;
            this.editDeckView.ReenableSelectorEvent += this.OnReenbleSelector;
        }

        public void DestroyEditDeckView()
        {
            // Removes both handlers before disposal, so a destroyed view cannot call back into
            // this screen.
            if (this.editDeckView != null)
            {
                this.editDeckView.ReturnToSelectorEvent -= this.OnUIBackClicked;
                this.editDeckView.ReenableSelectorEvent -= this.OnReenbleSelector;

                this.editDeckView.Dispose();
                GameObject.Destroy(this.editDeckView.gameObject);
                this.editDeckView = null;
            }
        }

        //	Upgrade All state
        public void CreateUpgradeAllView()
        {
            // Picking a unit in this grid pushes the upgrade state through OnShowUpgradeView.
            var prefab = Resources.Load("UI/UnitManagement/UpgradeAllView/UpgradeAllViewCanvas") as GameObject;
            this.upgradeAllUnitsView = ObjectManager.Instantiate(prefab).GetComponent<UpgradeAllUnitsView>();
            this.upgradeAllUnitsView.EnableDrawing(false);
            this.upgradeAllUnitsView.Init(this.unitManagementModel.PlayerCompanyEditVO, this.cardDragManager);

            this.upgradeAllUnitsView.ReturnToSelectorEvent += this.OnUIBackClicked;
            this.upgradeAllUnitsView.UpgradeEvent += this.OnShowUpgradeView;
        }

        public void DestroyUpgradeAllView()
        {
            if (this.upgradeAllUnitsView != null)
            {
                // Unsubscribes before Dispose and Destroy, then clears the field so later Destroy
                // calls do nothing.
                this.upgradeAllUnitsView.UpgradeEvent -= this.OnShowUpgradeView;
                this.upgradeAllUnitsView.ReturnToSelectorEvent -= this.OnUIBackClicked;

                this.upgradeAllUnitsView.Dispose();
                GameObject.Destroy(this.upgradeAllUnitsView.gameObject);
                this.upgradeAllUnitsView = null;
            }
        }

        private void ShowUpgradeAllView()
        {
            // Replaces the current state and logs the upgrade analytics event.
            this.stateMachine.ChangeState(new UpgradeAllUnitsState(this));
            GameEventTracker.RecordGameEventImmediate("gameplay.manage.upgrade", "player level",
                PlayerModel.Instance.Level.ToString());
        }

        private void OnShowUpgradeAllView()
        {
            this.ShowUpgradeAllView();
        }

        public void CreatePromoteAllView()
        {
            // Picking a unit in this grid pushes the evolution state through OnShowEvoView.
            var prefab = Resources.Load("UI/UnitManagement/PromoteAllView/PromoteAllViewCanvas") as GameObject;
            this.promoteAllUnitsView = ObjectManager.Instantiate(prefab).GetComponent<PromoteAllUnitsView>();
            this.promoteAllUnitsView.EnableDrawing(false);
            this.promoteAllUnitsView.Init(this.unitManagementModel.PlayerCompanyEditVO, this.cardDragManager);

            this.promoteAllUnitsView.ReturnToSelectorEvent += this.OnUIBackClicked;
            this.promoteAllUnitsView.PromoteEvent += this.OnShowEvoView;
        }

        public void DestroyPromoteAllView()
        {
            if (this.promoteAllUnitsView != null)
            {
                // Same teardown order as the other views: unsubscribe, dispose, destroy, then
                // clear the field.
                this.promoteAllUnitsView.PromoteEvent -= this.OnShowEvoView;
                this.promoteAllUnitsView.ReturnToSelectorEvent -= this.OnUIBackClicked;

                this.promoteAllUnitsView.Dispose();
                GameObject.Destroy(this.promoteAllUnitsView.gameObject);
                this.promoteAllUnitsView = null;
            }
        }

        private void ShowPromoteAllView()
        {
            // Replaces the current state and logs the promote analytics event.
            this.stateMachine.ChangeState(new PromoteAllUnitsState(this));
            GameEventTracker.RecordGameEventImmediate("gameplay.manage.promote", "player level",
                PlayerModel.Instance.Level.ToString());
        }

        private void OnShowPromoteAllView()
        {
            this.ShowPromoteAllView();
        }

        /// <summary>
        /// Puts each selector button's inner Content back to scale 1, so a button's scale from
        /// earlier use does not persist when the selector returns.
        /// </summary>
        private void ResetButtonScales()
        {
            this.editDeckButton.transform.FindChildComponent<RectTransform>("Content").localScale = Vector3.one;
            this.editFortressButton.transform.FindChildComponent<RectTransform>("Content").localScale = Vector3.one;
            this.viewInventoryButton.transform.FindChildComponent<RectTransform>("Content").localScale = Vector3.one;
        }

        /// <summary>
        /// Starts the cleanup as a coroutine, so the asset unload and garbage collection run over
        /// the next frames rather than inside the caller.
        /// </summary>
        public void CleanupMemory()
        {
            this.StartCoroutine(this.CleanupMemoryCoroutine());
        }

        private IEnumerator CleanupMemoryCoroutine()
        {
            // Unused assets are unloaded one frame later and the garbage collection runs a frame
            // after that, with the pair timed under a single named timer.
            TimerUtils.StartSingleInstanceTimer("UnitManagementUI.CleanupMemoryCoroutine");
            yield return new WaitForEndOfFrame();
            Resources.UnloadUnusedAssets();
            yield return new WaitForEndOfFrame();
            GC.Collect();
            TimerUtils.EndSingleInstanceTimer("UnitManagementUI.CleanupMemoryCoroutine");
        }

        /// <summary>
        /// Destroys every view before disposing the drag manager those views were given. The shared
        /// model is disposed after that, and the Escape handler is removed in case the selector was
        /// still active.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.DestroyEditDeckView();
            this.DestroyUpgradeView();
            this.DestroyAllView();
            this.DestroyUpgradeAllView();
            this.DestroyPromoteAllView();
            this.DestroyEvoView();
            this.DestroyEditFortressView();

            if (this.cardDragManager != null)
            {
                this.cardDragManager.Dispose();
                this.cardDragManager = null;
            }

            this.DestroyUnitInfo();

            if (this.unitManagementModel != null)
            {
                this.unitManagementModel.Dispose();
            }

            ESCKeyHandler.RemoveListener(this.OnBackButtonClicked);
        }

        public override void OnClickBack()
        {
            // The edit deck, all units and edit fortress views act as top levels and use the base
            // back behaviour. Any other state, such as the pushed unit info, upgrade or evolution,
            // is popped instead.
            if (this.stateMachine.CurrentState is EditDeckState
                 || this.stateMachine.CurrentState is ViewAllUnitsState
                 || this.stateMachine.CurrentState is EditFortressState)
            {
                base.OnClickBack();
            }
            else
            {
                this.stateMachine.PopState();
            }
        }

        public void OnClickedEditDecks()
        {
            // When the tutorial step is pending, it marks the step done and hides the tip before
            // opening the deck editor.
            if (FTUEManager.CheckEvent("FTUE_ENTER_MANAGE_FROM_SELECTOR", false))
            {
                FTUEManager.MarkFTUEEventComplete("FTUE_ENTER_MANAGE_FROM_SELECTOR");
                FTUETip.Hide();
            }

            this.ShowEditDeckView();
        }

        public void OnClickedBackFromPushedState()
        {
            this.stateMachine.PopState();
        }

        public void OnClickedViewAll()
        {
            this.OnShowViewAll();
        }

        public void OnClickedEditFortress()
        {
            // Below the PvP unlock, this shows the required level, read from the "pvp_requirement"
            // key, and stays on the selector.
            if (!PlayerModel.Instance.IsPvPUnlocked)
            {
                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("unlocks_at_level", new StringList() { PlayerRequirementManager.GetRequirementValue("pvp_requirement") }), Localization.Get("ok"), null);
            }
            else
            {
                this.ShowEditFortress();
            }
        }

        //promote
        public void OnClickedPromote()
        {
            // The cost sent is that of the field promotion defined for the unit's
            // PromotionTargetUnitID. The loading panel stays up until a callback hides it.
            OverlayUI.Instance.ShowSimpleLoadingPanel();
            UnitManagementAPI.Instance.PromoteUnit(
                this.unitManagementModel.PlayerCompanyEditVO.SelectedPromotionUnit.Id, 
                this.unitManagementModel.PlayerCompanyEditVO.FinalPromotionMaterialIds,
                FieldPromotionManager.GetFieldPromotionDef(this.unitManagementModel.PlayerCompanyEditVO.SelectedPromotionUnit.PlayerUnitDef.PromotionTargetUnitID).Cost, 
                this.OnPromoteUnitSuccess,
                this.OnPromoteUnitFailure);
        }

        private void OnPromoteUnitSuccess(JSONObject response)
        {
            OverlayUI.Instance.LoadingPanelHidden += this.OnLoadingPanelHiddenAfterPromotion;
            OverlayUI.Instance.HideSimpleLoadingPanel();
        }

        private void OnLoadingPanelHiddenAfterPromotion()
        {
            // Unsubscribes first, then starts the evolution sequence before clearing the promotion
            // data from the edit model.
            OverlayUI.Instance.LoadingPanelHidden -= this.OnLoadingPanelHiddenAfterPromotion;
            this.evolutionView.BeginEvoSequence();
            this.unitManagementModel.PlayerCompanyEditVO.ClearPromotionData();
        }

        private void OnPromoteUnitFailure(string result)
        {
            // Mapped results: 300 not max level, 310 not enough coins; any other result shows the
            // generic message.
            string errorMessage = "there_was_a_problem";

            switch (result)
            {
                case "300":
                    errorMessage = "promotion_unit_not_max_level";
                    break;
                case "310":
                    errorMessage = "upgrade_not_enough_coins";
                    break;
            }
            OverlayUI.Instance.HideSimpleLoadingPanel();
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get(errorMessage), Localization.Get("ok"), null);
        }

        public void OnPromotionViewComplete()
        {
            // Reached through both the evolution view's cancel and complete events. It pops back
            // to whatever pushed evolution.
            this.stateMachine.PopState();
        }

        public void OnClickedUpgradeAllView()
        {
            this.OnShowUpgradeAllView();
        }

        public void OnClickedPromoteAllView()
        {
            this.OnShowPromoteAllView();
        }

        /// <summary>
        /// Read by the state machine states. Each view returns null when it has not been created or
        /// has been destroyed.
        /// </summary>
        public EditDeckView EditDeckView { get { return this.editDeckView; } }
        public UnitManagementModel UnitManagementModel { get { return this.unitManagementModel; } }
        public UpgradeView UpgradeView { get { return this.upgradeView; } }
        public AllUnitsView AllUnitsView { get { return this.allUnitsView; } }
        public UpgradeAllUnitsView UpgradeAllUnitsView { get { return this.upgradeAllUnitsView; } }
        public PromoteAllUnitsView PromoteAllUnitsView { get { return this.promoteAllUnitsView; } }
        public EvolutionView EvolutionView { get { return this.evolutionView; } }
        public EditFortressView EditFortressView { get { return this.editFortressView; } }
        public UnitManagementStateMachine StateMachine { get { return this.stateMachine; } }
    }
}
