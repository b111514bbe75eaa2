/*
 * Runs the lifecycle of the PvP pregame screen. Before entering, it preloads the small portrait of
 * each company's Ace unit. On initialize it refreshes the PvP event data, and it reports
 * initialization complete only when that refresh answers, whatever the result. The UI's back event
 * is wired in that callback and removed again in OnExit. Entering shows the navigation HUD and
 * plays music. Becoming visible hands control to the UI to start matchmaking, so the event data
 * has already been loaded when the UI checks it.
 */
using Core;
using Poker.Client.Audio;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Managers;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Error;
using System.Collections;
using UnityEngine;

namespace Poker.Client.GameStates.PvPPregame
{
	/// <summary>
	/// The state for the pvp pregame page.
	/// This is where the player selects a deck and waits for an opponent copmapy to be found.
	/// </summary>
	public class PvPPregameState : GameState<PvPPregameUI>
	{
		/*============================CONSTRUCTOR-REGION===========================*/
		/// <summary>
		/// Initializes a new instance of the <see cref="Poker.Client.GameStates.PvPPregame.PvPPregameState"/> class.
		/// </summary>
		/// <param name="targetObject">Target object.</param>
		/// <param name="stateData">State data.</param>
		public PvPPregameState(GameStateController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
		{
        }
        /*===========================END CONSTRUCTOR-REGION========================*/

        /*===============================PUBLIC-REGION=============================*/
        /// <inheritdoc />
        public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
        {
            // Collects one small portrait asset id per company, taken from its Ace unit; companies
            // whose Ace slot is empty add nothing, so the list can be shorter than the company
            // count, or empty.
            StringList unitImagesList = new StringList();

            foreach (PlayerCompanyVO company in PlayerModel.Instance.Companies)
            {
                PlayerUnitVO unit = company.GetUnit(FaceValues.Ace);

                if (!unit.IsEmpty)
                {
                    unitImagesList.Add(Poker.Shared.Managers.UnitManager.GetUnitPortraitSmallAssetId(unit.UnitDef.AssetKey));
                }
            }

            assetLoadProxy = PreloadAssetManagerAssets(unitImagesList);
        }

        /// <summary>
        /// Dos the stuff that needs to be done to initialize the state
        /// </summary>
        /// <param name="lastStateName">Last state name.</param>
        /// <param name="lastStateData">Last state data.</param>
        /// <param name="stateMachine">State machine.</param>
        /// <inheritdoc />
        public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            base.OnInitialize(lastStateName, lastStateData, stateMachine);

            // The second argument is the same forceRefresh flag the UI passes when the event ends;
            // here it is false, and initialization continues in OnPvPEventLoaded.
            PvPEventManager.Refresh(OnPvPEventLoaded, false);
        }
        
        /// <inheritdoc />
        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			TargetObject.Overlay.ShowNavigationAndHUD();
            TargetObject.PlayMusic();
        }

        /// <inheritdoc />
        protected override void OnVisible()
        {
            base.OnVisible();

            // Matchmaking starts only once the UI is visible, after OnInitialize has refreshed the
            // event that BeginMatchmaking reads.
            ui.BeginMatchmaking();
        }

        /// <inheritdoc />
        public override void OnExit()
        {
            // The null check covers an exit before a UI exists; the handler is only ever added in
            // OnPvPEventLoaded.
            if (ui != null)
            {
                ui.BackClicked -= OnBackClicked;
            }

            base.OnExit();
        }

        /// <summary>
        /// The success flag is not read, so initialization completes even when the event refresh
        /// fails; the back handler is attached right after OnInitializeComplete, at a point where
        /// ui is used as already present.
        /// </summary>
        private void OnPvPEventLoaded(bool success)
        {
            OnInitializeComplete();

            ui.BackClicked += OnBackClicked;
        }

        private void OnBackClicked()
        {
            //There are two main paths that lead here; either from the landing page, or from the pvplanding page.  Therefore, if the state under this
            //one in the state history is a landing page, then just pop back.  Otherwise, go to the landing page.
            if (TargetObject.StateMachine.PeekState() is Client.GameStates.Landing.LandingState)
            {
                TargetObject.StateMachine.PopState();
            }
            else
            {
                TargetObject.StateMachine.ChangeState(new Landing.LandingState(TargetObject, null));
            }
        }

        /// <inheritdoc />
        public override string GetUIPath()
        {
            return "UI/PvPPregameUI";
        }
        /*============================END-PUBLIC-REGION============================*/

        /*============================PROPERTY-REGION==============================*/
        /// <inheritdoc />
        public override bool ShowLoadingDoors         { get { return false; } }
        /// <summary>
        /// Uses the simple loader instead of loading doors, preloads no audio, skips the forced
        /// connection check and reports that this state handles data refresh itself.
        /// </summary>
        public override bool ShowSimpleLoader         { get { return true;  } }
        public override Poker.Client.Audio.AudioDef.LoadPreferences AudioLoadPreference { get { return Poker.Client.Audio.AudioDef.LoadPreferences.None; } }
        public override bool ForceInternetConnectionCheck { get { return false; } }
        public override bool HandlesDataRefresh { get { return true; } }
        /*==========================END-PROPERTY-REGION============================*/
    }
}
