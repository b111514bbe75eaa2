/*
 * Game state for the friend-invite screen. It names the UI prefab path, hides the overlay HUD on
 * initialize and restores navigation and HUD on exit. Both the on-screen back button and the ESC
 * key go through OnClickBack, which pops this state once exiting is allowed. The property
 * overrides choose a simple loader over loading doors and skip audio preloading, the connection
 * check and data refresh.
 */
using Core;
using Poker.Client.Analytics;
using Poker.Client.Audio;
using Poker.Client.Campaigns;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Client.GameStates.Social;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    public class FriendInviteState : GameState<FriendInviteUI>
    {
        public FriendInviteState(GameStateController targetObject, Hashtable stateData)
            : base(targetObject, stateData)
        {
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
        }

        public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);
			// OnInitializeComplete is deferred by 0.1 seconds through DelayedCallController rather
			// than called inline.
			DelayedCallController.DelayCall(0.1f, new Action(OnInitializeComplete));

            OverlayUI.Instance.HideAll();
		}

        protected override void LoadUI()
        {
            base.LoadUI();

            ui.InitUI();
        }

        protected override void OnVisible()
        {
            base.OnVisible();
            ui.OnVisible();

            // The ESC listener is added only once the screen is visible. It is removed in both
            // OnClickBack and OnExit, so it is gone however the state ends.
            ESCKeyHandler.AddListener(this.OnClickBack);
        }

        //Button Callbacks
        public void OnClickBack()
        {
            //Need to make sure the page is done loading...
            if (!ESCKeyHandler.CanExitState)
            {
                // Back presses are ignored while ESCKeyHandler reports that the state cannot yet
                // be exited.
                return;
            }

            // Removing the listener before PopState stops a second ESC from re-entering during the
            // pop. OnExit removes it again, which is harmless.
            ESCKeyHandler.RemoveListener(this.OnClickBack);
            GameStateController.Instance.StateMachine.PopState();
        }

        public override void OnExit()
        {
            ESCKeyHandler.RemoveListener(this.OnClickBack);
            OverlayUI.Instance.ShowNavigationAndHUD();
			base.OnExit();
        }

		public override string GetUIPath()
		{
			// Returned to the base game state as the location of this screen's UI prefab.
			return "UI/IncentivizedInvite/FriendInviteUI";
		}
		
        public override bool ShowLoadingDoors
        {
            get
            {
                return false;
            }
        }

        public override bool ShowSimpleLoader
        {
            get
            {
                return true;
            }
        }

        public override AudioDef.LoadPreferences AudioLoadPreference
        {
            get
            {
                return AudioDef.LoadPreferences.None;
            }
        }

        public override bool ForceInternetConnectionCheck
        {
            get
            {
                return false;
            }
        }

        public override bool HandlesDataRefresh
        {
            get
            {
                return false;
            }
        }
    }
}
