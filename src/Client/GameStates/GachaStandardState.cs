/*
 * Runs the standard recruit screen as a game state. It preloads the UI prefab named by the
 * gachaDef in stateData, then reacts to the UI's back, select and event-ended events. A select
 * first applies the premium-recruit tutorial override if that event is pending, then checks the
 * balance. It either pushes an insufficient-funds popup or a confirmation popup that carries
 * selectedGachaData. Confirming sends a roll request; on success the returned unit ids go into the
 * same hashtable, analytics are recorded, and a GachaState is pushed with it. UI handlers are
 * attached in OnEnter and removed in OnExit.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.API;
using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using DataModel = Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates
{
    public class GachaStandardState : GameState<GachaStandardUI>
    {
        public const string STATE_NAME = "GachaStandardState";

        /// <summary>
        /// Definition in use. It is set from stateData in OnInitialize and replaced by the tutorial
        /// definition in OnGachaSelected when the premium-recruit tutorial event is pending, which
        /// also changes what GachaDef returns afterwards.
        /// </summary>
        DataModel.GachaDef gachaDef;

        /// <summary>
        /// Set only when the UI's countdown finishes and never cleared, so from then on every
        /// select shows the event-complete popup instead of drawing.
        /// </summary>
        bool gachaEventEnded;

        /// <summary>
        /// One hashtable reused for every selection. It is cleared on each select and filled before
        /// the confirmation popup. OnConfirmedGacha reads it back, the success path adds the unit
        /// id lists, and it becomes GachaState's state data.
        /// </summary>
        Hashtable selectedGachaData = new Hashtable();

        public GachaStandardState(GameStateController targetObject, Hashtable stateData)
            : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {            
            // Handlers are attached before the base call; OnExit detaches them only when ui is
            // non-null.
            ui.BackClicked += OnBackClicked;
            ui.SelectedGachaEvent += OnGachaSelected;
            ui.GachaEventEnded += OnGachaEventEnded;

            Overlay.OverlayUI.Instance.ShowTopHUD();

            base.OnEnter(lastStateName, lastStateData, stateMachine);
        }

        public override void OnExit()
        {
            if (ui != null)
            {
                ui.BackClicked -= OnBackClicked;
                ui.SelectedGachaEvent -= OnGachaSelected;
                ui.GachaEventEnded -= OnGachaEventEnded;
            }

            // Releases what OnPreloadAssets loaded and nulls the proxy, so a second exit skips the
            // unload.
            if (assetLoadProxy != null)
            {
                AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
                assetLoadProxy = null;
            }

            base.OnExit();
        }

        public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            // The proxy is kept for OnExit to unload; OnAssetManagerPreloadComplete is passed as
            // the completion callback.
            assetLoadProxy = PreloadAssets(OnAssetManagerPreloadComplete);
        }

        AssetManager.AssetLoadProxy PreloadAssets(System.Action<AssetManager.AssetLoadProxy> callback)
        {
            StringList stringList = new StringList();

            // Reads the definition straight from stateData rather than the field, which
            // OnInitialize fills. The only asset requested is that definition's UI prefab key.
            DataModel.GachaDef gachaDef = stateData["gachaDef"] as DataModel.GachaDef;
            stringList.Add(gachaDef.UIPrefabAssetKey);

            // Return the proxy
            return PreloadAssetManagerAssets(stringList, callback);
        }

        public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            // Assigned before the base call so the GachaDef property already returns it; the UI's
            // Init copies its definition from that property.
            gachaDef = stateData["gachaDef"] as DataModel.GachaDef;

            base.OnInitialize(lastStateName, lastStateData, stateMachine);

            // Delay just a tiny bit for any GC collections that may be happening at this moment
            DelayedCallController.DelayCall(0.1f, OnInitializeComplete);
        }

        public void OnBackClicked()
        {
            // Back goes to the recruit screen through the controller with no extra data rather
            // than popping this state.
            TargetObject.ShowRecruit(null);
        }

        void OnGachaSelected(int count)
        {
            // After the countdown has ended, a draw is refused; the popup's OK button pops this
            // state.
            if (gachaEventEnded)
            {
                Overlay.OverlayUI.Instance.ShowSimpleNotif1BtnPopup(
                    Localization.Get("pvp_event_complete"),
                    Localization.Get("ok"),
                    OnClickGachaEventEndedNotif);

                return;
            }

            // While the premium-recruit tutorial event is pending, the draw uses the definition
            // keyed by the event's gacha_definition_key action data (ftue_default if absent), the
            // event is marked complete and the tip is hidden. isFTUE holds the value from before
            // that, so the balance check below is skipped for this draw.
            bool isFTUE = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT");
            if (FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT"))
            {                
                DataModel.FTUEEvent ftueEvent = FTUEManager.FindEvent("FTUE_SELECT_PREMIUM_RECRUIT");                
                gachaDef = GachaDefinitionManager.GetGachaDef(ftueEvent.GetActionDataString("gacha_definition_key", "ftue_default"));                

                FTUEManager.MarkFTUEEventComplete("FTUE_SELECT_PREMIUM_RECRUIT");

                FTUETip.Hide();
            }

            // Clearing drops unitIds and newPlayerUnitIds left over from an earlier roll.
            selectedGachaData.Clear();

            // A short balance for GetCost(count) pushes the popup for that currency. A currency
            // type with no case here, such as Soft, pushes nothing and the select just ends.
            if (!isFTUE && !PlayerModel.Instance.ValidateCurrency(gachaDef.CurrencyType, gachaDef.GetCost(count)))
            {
                switch(gachaDef.CurrencyType)
                {
                    case PlayerModel.CurrencyTypes.Premium:
                        TargetObject.Overlay.PopupStateMachine.PushState(
                            new InsufficientFundsPopupState(TargetObject.Overlay, null));
                        break;
                    case PlayerModel.CurrencyTypes.PvP:
                        TargetObject.Overlay.PopupStateMachine.PushState(
                            new InsufficientPvPFundsPopupState(TargetObject.Overlay, null));
                        break;
                    case PlayerModel.CurrencyTypes.Social:
                        TargetObject.Overlay.PopupStateMachine.PushState(
                            new InsufficientSocialFundsPopupState(TargetObject.Overlay, null));
                        break;
                }
            }
            else
            {
                // Everything the confirm step needs travels in the hashtable, with
                // OnConfirmedGacha stored under onConfirm for the popup to call.
                selectedGachaData["gachaDef"] = gachaDef;
                selectedGachaData["gachaType"] = gachaDef.GachaType;
                selectedGachaData["rollCount"] = count;
                selectedGachaData["onConfirm"] = new BasePopupState.PopupStateCallbackDelegate(OnConfirmedGacha);
                TargetObject.Overlay.PopupStateMachine.PushState(
                    new GachaConfirmationPopupState(TargetObject.Overlay, selectedGachaData));
            }
        }

        void OnGachaEventEnded()
        {
            // Raised through the UI when its countdown reaches the event's end date.
            gachaEventEnded = true;            
        }

        void OnClickGachaEventEndedNotif(BasePopupState popupState)
        {
            TargetObject.StateMachine.PopState();
        }

        void OnConfirmedGacha(BasePopupState popupState)
        {
            // An opaque loading panel covers the screen until the reply; the failure path hides it
            // again. Type, id and roll count come from the hashtable filled in OnGachaSelected, so
            // the request matches what the player confirmed.
            TargetObject.Overlay.ShowOpaqueSimpleLoadingPanel();
            GachaAPI.Instance.Roll((DataModel.GachaDef.GachaTypes)selectedGachaData["gachaType"],
                        (selectedGachaData["gachaDef"] as DataModel.GachaDef).Id,
                        (int)selectedGachaData["rollCount"],
                        OnGachaRollSuccess,
                        OnGachaRollFailure);
        }

        void OnGachaRollSuccess(JSONObject response)
        {
            StringList unitIdsList = new StringList();
            // The response must carry a unitIds array. newPlayerUnitIds is optional and becomes an
            // empty list when it is absent or not an array.
            foreach (JSONObject unitObject in response["unitIds"].list)
            {
                unitIdsList.Add(unitObject.str);
            }

            StringList newPlayerUnitIdsList = new StringList();
            if (response.HasField("newPlayerUnitIds") && response["newPlayerUnitIds"].list != null)
            {
                foreach (JSONObject unitObject in response["newPlayerUnitIds"].list)
                {
                    newPlayerUnitIdsList.Add(unitObject.str);
                }
            }

            selectedGachaData["unitIds"] = unitIdsList;
            selectedGachaData["newPlayerUnitIds"] = newPlayerUnitIdsList;

            // Analytics gets all the rolled units, and the field gachaDef, which may be the
            // tutorial definition chosen at select time.
            TrackGameEvents(gachaDef, unitIdsList, false);

            // GachaState receives the same hashtable, now holding gachaDef, gachaType, rollCount,
            // onConfirm, unitIds and newPlayerUnitIds.
            TargetObject.StateMachine.PushState(new Gacha.GachaState(TargetObject, selectedGachaData));
        }

        /// <summary>
        /// Takes the rolled units' unique ids and reports their catalogue ids. Exactly one id
        /// records a single event. Its name is the tutorial one while the
        /// premium-recruit tutorial event is pending; otherwise it is the standard name with
        /// GACHA_ID replaced by the definition id, plus a reroll suffix when isReroll. Any other
        /// count, including zero, takes the ten branch, which ignores the tutorial state.
        /// </summary>
        public static void TrackGameEvents(DataModel.GachaDef gachaDef, List<string> uniqueUnitIds, bool isReroll)
        {
            StringList unitIds = new StringList();
            foreach (string uniqueUnitId in uniqueUnitIds)
            {
                unitIds.Add(PlayerModel.Instance.Inventory.GetUnit(uniqueUnitId).UnitId);
            }
            bool isFTUE = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT");

            string gameEventName;
            if (unitIds.Count == 1)
            {
                BaseUnitDef unitDef = UnitManager.GetPlayerUnitDef(unitIds[0]);

                if (isFTUE)
                {
                    gameEventName = "ftue.recruit.single";
                }
                else if (isReroll)
                {
                    gameEventName = "gameplay.recruit.standard.GACHA_ID.singlereroll".Replace("GACHA_ID", gachaDef.Id);
                }
                else
                {
                    gameEventName = "gameplay.recruit.standard.GACHA_ID.single".Replace("GACHA_ID", gachaDef.Id);
                }

                Analytics.GameEvent gameEvent = Analytics.GameEventTracker.RecordGameEvent(gameEventName);
                gameEvent.AddPayload("unit", unitIds[0]);
                gameEvent.AddPayload("player level", PlayerModel.Instance.Level.ToString());
                gameEvent.AddPayload("rarity", unitDef.Rarity.ToString().ToLower());                
            }
            else
            {
                // The highest rarity only rises from Common to Rare to VeryRare; other rarities
                // leave it unchanged. For Common, Rare, Common the result is Rare, and an empty
                // list stays Common.
                DataModel.Rarities highestRarity = DataModel.Rarities.Common;
                foreach (string unitId in unitIds)
                {
                    BaseUnitDef unitDef = UnitManager.GetPlayerUnitDef(unitId);
                    if (unitDef.Rarity == DataModel.Rarities.Rare && highestRarity == DataModel.Rarities.Common)
                    {
                        highestRarity = DataModel.Rarities.Rare;
                    }

                    if (unitDef.Rarity == DataModel.Rarities.VeryRare)
                    {
                        if (highestRarity == DataModel.Rarities.Common || highestRarity == DataModel.Rarities.Rare)    
                        {
                            highestRarity = DataModel.Rarities.VeryRare;
                        }
                    }
                }
                // Keeps only the units at that highest rarity, in list order. For Common, Rare,
                // Rare both Rare units are kept and reported below as unit0 and unit1.
                List<BaseUnitDef> newUnitDefs = new List<BaseUnitDef>();
                foreach (string unitId in unitIds)
                {
                    BaseUnitDef unitDef = UnitManager.GetPlayerUnitDef(unitId);
                    if (unitDef.Rarity != highestRarity)
                    {
                        continue;
                    }
                    newUnitDefs.Add(unitDef);
                }

                if (isReroll)
                {
                    gameEventName = "gameplay.recruit.standard.GACHA_ID.tenreroll".Replace("GACHA_ID", gachaDef.Id);
                }
                else
                {
                    gameEventName = "gameplay.recruit.standard.GACHA_ID.ten".Replace("GACHA_ID", gachaDef.Id);
                }

                Analytics.GameEvent gameEvent = Analytics.GameEventTracker.RecordGameEvent(gameEventName);

                int unitIndex = 0;
                foreach (BaseUnitDef unitDef in newUnitDefs)
                {
                    gameEvent.AddPayload("unit" + unitIndex.ToString(), unitDef.Id);
                    ++unitIndex;
                }

                gameEvent.AddPayload("currency type", gachaDef.CurrencyType.ToString());
                // The balance reported is whatever the player model holds when the event is
                // recorded.
                gameEvent.AddPayload("current player currency", PlayerModel.Instance.GetCurrencyAmtByType(gachaDef.CurrencyType).ToString());
                gameEvent.AddPayload("player level", PlayerModel.Instance.Level.ToString());
                gameEvent.AddPayload("highest rarity", highestRarity.ToString().ToLower());
            }
        }

        void OnGachaRollFailure(string result)
        {
            // The failure string is ignored. The panel is lifted and a generic failure notice with
            // one OK button is shown, leaving the player on this screen.
            TargetObject.Overlay.HideOpaqueSimpleLoadingPanel();
            TargetObject.Overlay.ShowSimpleNotif1BtnPopup(
                Localization.Get("general_failure"),
                Localization.Get("ok"));

            return;
        }

        public DataModel.GachaDef GachaDef
        {
            get { return gachaDef; }
        }

        public override string GetUIPath()
        {
            return "UI/Gacha/GachaStandardUI";
        }

        /// <summary>
        /// Screen settings: a simple loader instead of loading doors, no audio preloading, no
        /// forced connection check, and this state handles data refresh itself.
        /// </summary>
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
    }
}
