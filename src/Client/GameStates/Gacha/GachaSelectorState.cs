/*
 * Runs the recruit screen as a game state. It wires its UI's events on initialize and unwires them
 * on exit, and turns a player's pick of an offer into a draw. A pick goes through OnGachaSelected,
 * which checks inventory space and currency unless the premium-recruit FTUE step is active, and
 * then opens a confirmation popup. The popup's confirm callback sends the roll to the server and
 * logs analytics; on success it pushes the GachaState that shows the cards. All of these steps
 * share the selectedGachaData Hashtable, which is cleared at each new pick and filled in step by
 * step.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using AssetLoadProxy = Core.AssetManager.AssetLoadProxy;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Analytics;
using Poker.Client.GameStates.Landing;
using Poker.Client.API;

namespace Poker.Client.GameStates.Gacha
{
    public class GachaSelectorState : GameState<GachaSelectorUI>
    {
        /// <summary>
        /// Holds the load started by OnGachaEventEnded until OnUpdatePreloadComplete swaps it into
        /// assetLoadProxy, so the current assets stay loaded while the new ones arrive.
        /// </summary>
        private AssetLoadProxy secondaryAssetLoadProxy;
        List<GachaDef> activeGachas = new List<GachaDef>();
        /// <summary>
        /// One instance is reused for every pick. The confirmation popup and the GachaState receive
        /// this same reference, so it also carries the rolled unit ids to the card screen.
        /// </summary>
        Hashtable selectedGachaData = new Hashtable();

        public GachaSelectorState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData) {}

        #region State Overrides
        public override string GetUIPath()
        {
            return "UI/Gacha/GachaSelectorUI";
        }

        public override bool ShowLoadingDoors
        {
            get { return false; }
        }

        public override bool ShowSimpleLoader
        {
            get { return true; }
        }

        public override AudioDef.LoadPreferences AudioLoadPreference
        {
            get { return AudioDef.LoadPreferences.None; }
        }

        public override bool ForceInternetConnectionCheck
        {
            get { return false; }
        }

        public override bool HandlesDataRefresh
        {
            get { return true; }
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);
        }

        protected override void OnVisible()
        {
            base.OnVisible();
            ui.TryShowFTUE();
        }
        #endregion

        #region Asset Loading
        public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            assetLoadProxy = PreloadAssets(OnAssetManagerPreloadComplete);
            // When no load is started, completion is reported at once instead of waiting on a
            // callback.
            if (assetLoadProxy == null) { OnPreloadAssetsComplete(); }
        }

        AssetLoadProxy PreloadAssets(System.Action<AssetLoadProxy> completeHandler)
        {
			return null;
        }
        #endregion

        #region UI Initialization

        /// <summary>
        /// An initialization method to be overriden that contains customized initialization code. This function is called then all the right sequences occur as described in the general State documentation above. See the base class for more details.
        /// </summary>
        public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            base.OnInitialize(lastStateName, lastStateData, stateMachine);
            // Each handler added here is removed in OnExit. Keep the two lists matching so a
            // re-entered state is not called twice per event.
            ui.BackClicked += OnBackClicked;
            ui.GachaSelectedEvent += OnGachaSelected;
            ui.GachaEventEnded += OnGachaEventEnded;

            // Finishing is deferred to the end of the frame, after which OnInitializeComplete
            // builds the UI.
            DelayedCallController.WaitForEndOfFrame(OnInitializeComplete);
        }

        protected override void OnInitializeComplete()
        {
            TargetObject.Overlay.ShowNavigationAndHUD();

            // gachaTypeString is optional state data. When it is present as a string it is handed
            // to the UI to preselect that offer; otherwise Init runs without one.
            if (ValidateStateDataEntry(new StateDataValidator(
                    "gachaTypeString", typeof(string)
            )))
            {
                ui.Init(stateData["gachaTypeString"] as string);
            }
            else
            {
                ui.Init();
            }
            base.OnInitializeComplete();
        }

        public override void OnExit()
        {
            ui.BackClicked -= OnBackClicked;
            ui.GachaSelectedEvent -= OnGachaSelected;
            ui.GachaEventEnded -= OnGachaEventEnded;
            base.OnExit();
        }
        #endregion

        private void OnBackClicked()
        {
            // Returns to the previous state when there is one on the stack; otherwise goes
            // straight to the landing screen.
            if(TargetObject.CanPopState())
            {
                TargetObject.StateMachine.PopState();
            }
            else
            {
                TargetObject.StateMachine.ChangeState(new Landing.LandingState(TargetObject));
            }
        }

        private void OnGachaSelected(GachaDef.GachaTypes gachaType, int count)
        {
            GachaDef gachaDef = null;
            // ftueActive is read before the event is marked complete below, so it stays true for
            // the rest of this call and lets the tutorial draw skip the inventory and currency
            // checks.
            bool ftueActive = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT");
            if(FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT"))
            {
                FTUEEvent ftueEvent = FTUEManager.FindEvent("FTUE_SELECT_PREMIUM_RECRUIT");
                // During the tutorial the offer comes from the FTUE event's gacha_definition_key
                // action data, falling back to "ftue_default", rather than from the tapped type.
                gachaDef = GachaDefinitionManager.GetGachaDef(ftueEvent.GetActionDataString("gacha_definition_key", "ftue_default"));
                FTUEManager.MarkFTUEEventComplete("FTUE_SELECT_PREMIUM_RECRUIT");
                FTUETip.Hide();
            }

            if(ftueActive == false && !TargetObject.ValidatePlayerInventoryCount())
            {
                return;
            }

            // Cleared before refilling so that keys from an earlier pick, such as unitIds, do not
            // carry over into this one.
            selectedGachaData.Clear();
            if(gachaDef == null) { gachaDef = GachaDefinitionManager.GetActiveGachaDefByType(gachaType); }
            
            // GetCost(count) prices the whole batch. When the player cannot pay, the popup
            // matching the offer's currency is shown and no confirmation follows; a currency type
            // outside the four cases shows nothing.
            if(ftueActive == false && !PlayerModel.Instance.ValidateCurrency(gachaDef.CurrencyType, gachaDef.GetCost(count)))
			{
				switch(gachaDef.CurrencyType)
				{
					case PlayerModel.CurrencyTypes.Premium:
						TargetObject.Overlay.PopupStateMachine.PushState(new UI.InsufficientFundsPopupState(TargetObject.Overlay, null));
						break;
					case PlayerModel.CurrencyTypes.PvP:
						TargetObject.Overlay.PopupStateMachine.PushState(new UI.InsufficientPvPFundsPopupState(TargetObject.Overlay, null));
						break;
					case PlayerModel.CurrencyTypes.Soft:
						TargetObject.Overlay.PopupStateMachine.PushState(new UI.InsufficientSoftFundsPopupState(TargetObject.Overlay, null));
						break;
                    case PlayerModel.CurrencyTypes.Social:
                        TargetObject.Overlay.PopupStateMachine.PushState(new UI.InsufficientSocialFundsPopupState(TargetObject.Overlay, null));
                        break;
                }
			}
			else
			{
                selectedGachaData["gachaDef"] = gachaDef;
                selectedGachaData["gachaType"] = gachaType;
                selectedGachaData["rollCount"] = count;
                // The popup calls OnConfirmedGacha back through this delegate, so the roll only
                // starts after the player confirms.
                selectedGachaData["onConfirm"] = new BasePopupState.PopupStateCallbackDelegate(OnConfirmedGacha);
                TargetObject.Overlay.PopupStateMachine.PushState(new GachaConfirmationPopupState(TargetObject.Overlay, selectedGachaData));
            }
        }

        private void OnConfirmedGacha(BasePopupState popupState)
        {
            // The opaque loader blocks input while the server call runs; OnGachaRollFailure hides
            // it again.
            TargetObject.Overlay.ShowOpaqueSimpleLoadingPanel();
            GachaAPI.Instance.Roll((GachaDef.GachaTypes)selectedGachaData["gachaType"], (selectedGachaData["gachaDef"] as GachaDef).Id, (int)selectedGachaData["rollCount"], OnGachaRollSuccess, OnGachaRollFailure);

            // Analytics are recorded as soon as the request is sent, before the server answers.
            // The event name ends in the gacha type's enum name, e.g. gameplay.recruit.Premium for
            // a premium pick.
            GameEvent gameEvent = GameEventTracker.RecordGameEvent("gameplay.recruit." + ((GachaDef.GachaTypes)selectedGachaData["gachaType"]).ToString());
            gameEvent.AddPayload("player level", PlayerModel.Instance.Level.ToString());
            gameEvent.AddPayload("count", ((int)selectedGachaData["rollCount"]).ToString());
            gameEvent.AddPayload("id", (selectedGachaData["gachaDef"] as GachaDef).Id);

            bool ftueActive = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT");
            // Only premium draws made while the FTUE event is not active update the user counters.
            // A roll count of 10 adds to PremiumGachaTen, and any other count, such as 1, adds to
            // PremiumGachaSingle.
            if ((GachaDef.GachaTypes)selectedGachaData["gachaType"] == GachaDef.GachaTypes.Premium && !ftueActive)
            {
                if ((int)selectedGachaData["rollCount"] == 10)
                {
                    PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PremiumGachaTen);
                }
                else
                {
                    PlayerModel.Instance.TrackUserAttribute(PlayerModel.AttributeCounters.PremiumGachaSingle);
                }
            }
        }

        private void OnGachaRollSuccess(JSONObject response)
        {
            StringList unitIds = new StringList();
            // unitIds is read without a presence check, so the response must contain it.
            // newPlayerUnitIds below is optional and becomes an empty list when it is missing or
            // not an array.
            foreach (JSONObject jsonString in response["unitIds"].list)
            {
                string unitId = jsonString.str;
                unitIds.Add(unitId);
            }

            StringList newPlayerUnitIds = new StringList();
            if (response.HasField("newPlayerUnitIds") && response["newPlayerUnitIds"].list != null)
            {
                foreach (JSONObject jsonString in response["newPlayerUnitIds"].list)
                {
                    string unitId = jsonString.str;
                    newPlayerUnitIds.Add(unitId);
                }
            }

            // Both lists go into the shared Hashtable, which GachaState receives as its state
            // data.
            selectedGachaData["unitIds"] = unitIds;
            selectedGachaData["newPlayerUnitIds"] = newPlayerUnitIds;

            TrackGameEvents(newPlayerUnitIds);

            TargetObject.StateMachine.PushState(new GachaState(TargetObject, selectedGachaData));
        }

        public static void TrackGameEvents(List<string> unitIds)
        {
            bool ftueActive = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT");
            if (unitIds.Count == 1)
            {
                var unitDef = UnitManager.GetPlayerUnitDef(unitIds[0]);
            }
            else
            {
                Rarities highestRarity = Rarities.Common;
                foreach (string unitId in unitIds)
                {
                    var unitDef = UnitManager.GetPlayerUnitDef(unitId);
                    if (unitDef.Rarity == Rarities.Rare && highestRarity == Rarities.Common) { highestRarity = Rarities.Rare; }
                    if (unitDef.Rarity == Rarities.VeryRare)
                    {
                        if (highestRarity == Rarities.Common || highestRarity == Rarities.Rare) { highestRarity = Rarities.VeryRare; }
                    }
                }

                List<BaseUnitDef> unitDefs = new List<BaseUnitDef>();
                foreach (string unitId in unitIds)
                {
                    var unitDef = UnitManager.GetPlayerUnitDef(unitId);
                    if (unitDef.Rarity != highestRarity) { continue; }
                    unitDefs.Add(unitDef);
                }
            }
        }

        private void OnGachaRollFailure(string result)
        {
            // Hides the loader shown by OnConfirmedGacha before telling the player the draw
            // failed.
            TargetObject.Overlay.HideSimpleLoadingPanel();
            TargetObject.Overlay.ShowSimpleNotif1BtnPopup(Localization.Get("general_failure"), Localization.Get("ok"));
        }


        private void OnGachaEventEnded()
        {
            // If a fresh load starts, a loader covers the screen until OnUpdatePreloadComplete
            // refreshes the view; otherwise the items are refreshed at once.
            secondaryAssetLoadProxy = PreloadAssets(OnUpdatePreloadComplete);
            if(secondaryAssetLoadProxy != null)
            {
                TargetObject.Overlay.ShowSimpleLoadingPanel();
            }
            else
            {
                ui.UpdateView();
            }
        }

        private void OnUpdatePreloadComplete(AssetLoadProxy assetLoadProxy)
        {
            // The old load is released only after the new one has finished, so the screen always
            // has assets loaded. The secondary field is then cleared for the next event.
            if (this.assetLoadProxy != null){  AssetManager.UnloadAssets(this.assetLoadProxy.LoadHandle); }
            this.assetLoadProxy = secondaryAssetLoadProxy;
            secondaryAssetLoadProxy = null;
            ui.UpdateView();
            TargetObject.Overlay.HideSimpleLoadingPanel();
        }
    }
}
