/*
 * Game state behind the draw store. It collects the active draw definitions while preloading their
 * storefront prefabs. The base class then builds GachaStoreUI, which reads ActiveGachaDefs to
 * create one entry per definition. When the UI reports a selection, this state pushes the box or
 * standard draw state. The order of calls matters: the list is filled during preload, read while
 * the UI is set up, and cleared on exit, when the preloaded assets are also unloaded.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using Poker.Client.Analytics;
using Poker.Client.Audio;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.GameStates
{
    public class GachaStoreState : GameState<GachaStoreUI>
    {
        public List<GachaDef> ActiveGachaDefs
        {
            get { return activeGachaDefs; }
        }

        /// <summary>
        /// Filled in PreloadAssets and emptied in OnExit, so it only holds content between those
        /// two calls.
        /// </summary>
        private List<GachaDef> activeGachaDefs = new List<GachaDef>();
 
        public GachaStoreState( GameStateController targetObject, Hashtable stateData ) 
            : base( targetObject, stateData )
        {
        }

        #region IState

        public override void OnEnter( 
            string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
        {
            base.OnEnter(lastStateName, lastStateData, stateMachine);
        }

        public override void OnPreloadAssets(
            string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
        {
            // The proxy is kept so OnExit can unload exactly the assets loaded here.
            assetLoadProxy = PreloadAssets( OnAssetManagerPreloadComplete );
        }

        private AssetManager.AssetLoadProxy PreloadAssets( Action< AssetManager.AssetLoadProxy > callback )
        {
            StringList assetKeys = new StringList();
            
            // The prefab key and the definition are added in the same pass, so every entry the UI
            // later creates has its prefab preloaded.
            foreach (var gachaDef in GachaDefinitionManager.GetActiveGachas())
            {
                assetKeys.Add(gachaDef.StoreFrontPrefabAssetKey);
                activeGachaDefs.Add(gachaDef);
            }

            return PreloadAssetManagerAssets( assetKeys, callback );
        }

        public override void OnInitialize(
            string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
        {
            base.OnInitialize(lastStateName, lastStateData, stateMachine);
            // The base call builds the UI. The selection hook is attached 0.1 seconds later in
            // OnInitializeComplete, and a tap before then is dropped because GachaSelected is
            // still null.
            DelayedCallController.DelayCall(0.1f, OnInitializeComplete);
        }

        protected override void OnInitializeComplete()
        {
            TargetObject.Overlay.ShowNavigationAndHUD();
            
            ui.GachaSelected += SelectGacha;

            base.OnInitializeComplete();
        }

        /// <summary>
        /// Box draws open GachaBoxState and every other type falls through to GachaStandardState;
        /// both get the definition under the "gachaDef" key. The analytics name embeds the id: id
        /// "abc" on a box gives "gameplay.recruit.box.abc.enter".
        /// </summary>
        private void SelectGacha(GachaDef gachaDef)
        {
            string eventName;
            switch (gachaDef.GachaType)
            {
                case GachaDef.GachaTypes.Box:
                    Hashtable boxData = new Hashtable();
                    boxData.Add("gachaDef", gachaDef);
                    TargetObject.StateMachine.PushState(new GachaBoxState(TargetObject, boxData));
                    eventName = "gameplay.recruit.box.GACHA_ID.enter".Replace("GACHA_ID", gachaDef.Id);
                    break;
                default:
                    Hashtable gachaData = new Hashtable();
                    gachaData.Add("gachaDef", gachaDef);
                    TargetObject.StateMachine.PushState(new GachaStandardState(TargetObject, gachaData));
                    eventName = "gameplay.recruit.standard.GACHA_ID.enter".Replace("GACHA_ID", gachaDef.Id);
                    break;
            }

            // The payload table is shared through the tracker, so it is cleared before this
            // event's two fields are added.
            GameEventTracker.SharedEventPayloadInput.Clear();
            GameEventTracker.SharedEventPayloadInput.Add("player level", PlayerModel.Instance.Level.ToString());
            GameEventTracker.SharedEventPayloadInput.Add("gacha id", gachaDef.Id);
            GameEventTracker.RecordGameEventImmediateMultiPayload(eventName, GameEventTracker.SharedEventPayloadInput);
        }

        public override void OnExit()
        {
            // Unhooked before base.OnExit disposes and destroys the UI.
            ui.GachaSelected -= SelectGacha;

            if (assetLoadProxy != null)
            {
                AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
                assetLoadProxy = null;
            }

            // Cleared so the next preload starts from an empty list instead of adding to the old
            // one.
            activeGachaDefs.Clear();

            base.OnExit();
        }

        public override string GetUIPath()
        {
            return "UI/Gacha/GachaStoreUI";
        }

        public override bool ShowLoadingDoors
        {
            get { return false; }
        }

        public override bool ShowSimpleLoader { get { return true; } }
        public override AudioDef.LoadPreferences AudioLoadPreference { get { return AudioDef.LoadPreferences.None; } }
        public override bool ForceInternetConnectionCheck { get { return false; } }
        public override bool HandlesDataRefresh { get { return true; } }

        #endregion
    }
}
