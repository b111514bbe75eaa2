/*
 * Game state for the campaign screen, loaded from a fixed UI path. It uses the simple loader
 * instead of loading doors, loads no audio, and skips the connection check and the data refresh.
 * On initialize it hides the overlay and schedules OnInitializeComplete 0.1 seconds later. Once
 * the screen is visible it notifies the UI and registers OnClickBack with the escape key handler.
 * Going back pops this state when leaving is allowed, and OnExit removes the listener and brings
 * back navigation and the HUD.
 */
namespace Poker.Client.GameStates
{
    using Core;
    using Poker.Client.GameStates.Overlay;
    using Poker.Client.UI;
    using System;
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Campaign state
    /// </summary>
    public class SonyCampaignState : GameState<SonyCampaignUI>
    {
        /// <summary>
        /// Gets the path of the UI to load
        /// </summary>
        /// <returns>Returns the UI path</returns>
        public override string GetUIPath()
        {
            // Resource path of the UI prefab loaded for this state.
            return "UI/Campaign/DORRINIA/Sony/SonyCampaignUI";
        }

        public override bool ShowLoadingDoors
        {
            get { return false; }
        }

        public override bool ShowSimpleLoader
        {
            get { return true; }
        }

        public override Poker.Client.Audio.AudioDef.LoadPreferences AudioLoadPreference
        {
            get { return Poker.Client.Audio.AudioDef.LoadPreferences.None; }
        }


        public override bool ForceInternetConnectionCheck
        {
            get { return false; }
        }

        public override bool HandlesDataRefresh
        {
            get { return false; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Poker.Client.GameStates.SonyCampaignState"/> class.
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        /// <param name="stateData">Data required for the state.</param>
        public SonyCampaignState(GameStateController targetObject, Hashtable stateData)
            : base(targetObject, stateData)
        {
        }

        /// <summary>
        /// Called when the state is entered
        /// </summary>
        /// <param name="lastStateName">Name of the last state</param>
        /// <param name="lastStateData">Any data used by the state</param>
        /// <param name="stateMachine">A reference to the state machine</param>
        public override void OnEnter( string lastStateName, System.Collections.Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine )
        {
            base.OnEnter( lastStateName, lastStateData, stateMachine );
        }

        public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            base.OnInitialize(lastStateName, lastStateData, stateMachine);

            // OnInitializeComplete runs 0.1 seconds later rather than inside this call.
            DelayedCallController.DelayCall(0.1f, new System.Action( OnInitializeComplete ));

            // Overlay navigation and HUD stay hidden while this screen is up; OnExit shows them
            // again.
            OverlayUI.Instance.HideAll();
        }

        /// <summary>
        /// Loads the UI
        /// </summary>
        protected override void LoadUI()
        {
            base.LoadUI();

            // Depends on base.LoadUI having loaded the ui it calls.
            ui.InitUI();
        }

        /// <summary>
        /// Called once the UI is visible
        /// </summary>
        protected override void OnVisible()
        {
            base.OnVisible();

            ui.OnVisible();

            // add listener for back CTA
            ESCKeyHandler.AddListener(OnClickBack);
        }

        /// <summary>
        /// Called when Backspace is clicked
        /// </summary>
        public void OnClickBack()
        {
            // When leaving is not allowed, the listener stays registered so a later press can try
            // again.
            if (!ESCKeyHandler.CanExitState)
            {
                return;
            }

            // remove listener
            ESCKeyHandler.RemoveListener(OnClickBack);

            // Returns to the state below this one; OnExit then removes the listener again and
            // restores the overlay.
            GameStateController.Instance.StateMachine.PopState();
        }

        /// <summary>
        /// Called before the state machine is recently requested to pop states into this state. The state stack has already been updated, so GetCurrent() will return the poppable state.
        /// </summary>
        public override void OnExit()
        {
            // Also removed here because the state can be left without passing through OnClickBack.
            ESCKeyHandler.RemoveListener(OnClickBack);

            // Undoes the HideAll done in OnInitialize.
            OverlayUI.Instance.ShowNavigationAndHUD();

            base.OnExit();
        }
    }
}
