/*
 * Startup game state that loads the game and then chooses where the player lands first. OnEnter
 * starts LoadingManager.Load, and its completion callback, OnGameLoaded, does the rest. A banned
 * player goes to BannedState. Otherwise the first pending tutorial event, checked in a fixed
 * order, picks an FTUELandingState, and if none is pending the player goes to LandingState. The
 * chosen state is never entered directly: it is handed to a DataRefreshState, and the state
 * machine changes to that. The property overrides switch off loading doors, the simple loader,
 * audio preloading, the forced connection check and data-refresh handling while this state is
 * active.
 */
using Core;
using Poker.Shared.DataModel;
using System.Collections;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.Banned;
using UnityEngine;
using Poker.Client.FTUE;
using Poker.Client.GameStates.FTUENarrative;
using Poker.Client.Analytics;
using Poker.Client.GameStates.DataRefresh;
using Poker.Client.Managers;
using Poker.Client.Utility;
using Poker.Client.Audio;

namespace Poker.Client.GameStates.Loading
{
    public class LoadingState : GameState<LoadingUI>
    {
        #region Constants

        public const string LOG_CATEGORY = "Loading State";

        #endregion

        public LoadingState(GameStateController targetObject, Hashtable stateData = null) : base(targetObject, stateData)
        {
        }

		#region GameState Initialize/Enter

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
            base.OnInitialize(lastStateName, lastStateData, stateMachine);

            // Nothing here runs asynchronously, so initialization is reported complete at once.
            OnInitializeComplete();
        }

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			// Start load process
			Load();
		}

		private void Load()
		{
			// Load all major game objects, because we need to know what the initial state is before transitioning
			TimerUtils.StartSingleInstanceTimer("LoadGame");
            // OnGameLoaded runs only once the load reports completion, because the initial state
            // depends on player and tutorial data that the load provides.
            LoadingManager.Load(OnGameLoaded);
        }

        private void OnGameLoaded()
        {
			if (Debug.isDebugBuild)
			{
				DebugCommands.Initialize();
			}

			// Closes the timer opened in Load, under the same "LoadGame" key.
			TimerUtils.EndSingleInstanceTimer("LoadGame");
            TimerUtils.Record("OnGameLoaded");

            BaseGameState initialState = null;

			// Check for banned players
			if (PlayerModel.Instance.IsBanned)
			{
				initialState = new BannedState(TargetObject, null);
			}
			else
			{
				// Determine the initial tutorial state, if there is one
				if (FTUEManager.CheckEvent("FTUE_SHOW_INTRODUCTION"))
				{
					initialState = new FTUELandingState(TargetObject, new Hashtable { { "ftueEventKey", "FTUE_SHOW_INTRODUCTION" } });
				}
				else if (FTUEManager.CheckEvent("FTUE_BEGIN_SECOND_MISSION_NARRATIVE"))
				{
					initialState = new FTUELandingState(TargetObject, new Hashtable { { "ftueEventKey", "FTUE_BEGIN_SECOND_MISSION_NARRATIVE" } });
				}
				else if (FTUEManager.CheckEvent("FTUE_ENTER_RECRUIT_INTRO"))
				{
					initialState = new FTUELandingState(TargetObject, new Hashtable { { "ftueEventKey", "FTUE_ENTER_RECRUIT_INTRO" } });
				}
				else if (FTUEManager.CheckEvent("FTUE_ENTER_MANAGE_INTRO"))
				{
					initialState = new FTUELandingState(TargetObject, new Hashtable { { "ftueEventKey", "FTUE_ENTER_MANAGE_INTRO" } });
				}
				// Otherwise normal startup
				else
				{
					initialState = new LandingState(TargetObject, null);
				}
			}

            // The initial state is passed to DataRefreshState rather than entered here, so the
            // refresh happens before the player sees it.
            stateMachine.ChangeState(new DataRefreshState(initialState, TargetObject, null));

			// Music starts after the state change has been requested.
			TargetObject.PlayMusic();
		}

		#endregion

		#region GameState Exit

		public override void OnExit()
		{
			base.OnExit();
		}

		#endregion

		#region Overrides

		public override string GetUIPath()
		{
			return "UI/LoadingUI";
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
				return false;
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

        /// <summary>
        /// False leaves data refreshing to the DataRefreshState that follows this one.
        /// </summary>
        public override bool HandlesDataRefresh
        {
            get
            {
                return false;
            }
        }

		#endregion
	}
}
