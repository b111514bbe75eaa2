/*
 * Switches game states in stages, each stage continuing from the previous one's callback. A
 * request first covers the screen with loading doors, a simple loader, or neither, and then
 * refreshes server data if a refresh is due. It then waits for a connection if the incoming state
 * asks for that, preloads and initializes that state, and only then lets the base stack machine
 * make the swap. The pending state is held in a field for the whole chain. A refresh timestamp
 * shared with the resume handler limits how often data is refetched.
 */
using UnityEngine;
using System;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.Managers;
using Poker.Client.FTUE;
using Poker.Client.GameStates;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.DataRefresh;
using Core;
using PlayerModel = Poker.Shared.DataModel.PlayerModel;

namespace Poker.Client.GameStates
{
	public class GameStateMachine : StackStateMachine<GameStateController>
	{
		/// <summary>
		/// Becomes the incoming state only once the connection stage has passed; the preload and
		/// initialize stages read it from here.
		/// </summary>
		BaseGameState newState;
		GameStateController gameStateController;

		/// <summary>
		/// Holds the requested state while the loader, refresh and connection stages run
		/// asynchronously.
		/// </summary>
		BaseGameState prospectiveNewState;
		/// <summary>
		/// Set at construction, so the first refresh only becomes due after one full interval.
		/// </summary>
		DateTime lastDataRefresh = DateTime.Now;

		public override void ChangeState (State<GameStateController> newState)
		{
			prospectiveNewState = newState as BaseGameState;

			if (prospectiveNewState.ShowLoadingDoors)
			{
				if(GameStateController.Overlay.AreLoadingDoorsShown())
				{
					OnLoadingPanelShown();
				}
				else
				{
					// Subscribes before showing the doors so the completion event cannot be
					// missed; the handler unsubscribes itself.
					GameStateController.Overlay.LoadingPanelShown += OnLoadingPanelShown;
					GameStateController.Overlay.ShowLoadingDoors();
				}
			}
			else if(prospectiveNewState.ShowSimpleLoader)
			{
				if(GameStateController.Overlay.IsOpaqueSimpleLoadingPanelShown())
				{
					OnLoadingPanelShown();
				}
				else
				{
					GameStateController.Overlay.LoadingPanelShown += OnLoadingPanelShown;
					GameStateController.Overlay.ShowOpaqueSimpleLoadingPanel();
				}
			}
			else
			{
				// With no loader covering the screen, input is blocked here and turned back on in
				// OnConnectionValid.
				OverlayUI.EnableAllGraphicRaycasters (false);
				OnLoadingPanelShown();
			}
		}

		void OnLoadingPanelShown()
		{
			GameStateController.Overlay.LoadingPanelShown -= OnLoadingPanelShown;

			//Data refresh not needed before these states are shown.
			if(prospectiveNewState != null && prospectiveNewState.HandlesDataRefresh && !(newState is DataRefreshState) && ShouldRefreshData)
			{
				// Stamped before the request starts, so a state change during the refresh does not
				// start another one.
				lastDataRefresh = DateTime.Now;
				DataRefreshManager.RefreshData(OnDataRefreshed);
			}
			else
			{
				OnDataRefreshed();
			}
		}

		void OnDataRefreshed()
		{
			//Only prospective new states that force a connection will verify connected state first.
			if (prospectiveNewState == null || prospectiveNewState.ForceInternetConnectionCheck) 
			{
				NetworkConnectionManager.WaitForConnection (OnConnectionValid);
			}
			else
			{
				OnConnectionValid ();
			}
		}

		void OnConnectionValid()
		{
			OverlayUI.EnableAllGraphicRaycasters (true);

			newState = prospectiveNewState;
			// The outgoing state is cleaned up before the new one preloads, while the loading
			// panel still covers the screen.
			CleanupCurrentState();
			PreloadAssets ();
		}

		void PreloadAssets()
		{ 
			// The start and end calls for a timer must build the same key from the state's type
			// name to pair up.
			TimerUtils.StartSingleInstanceTimer (string.Format ("GameState.{0}.PreloadAssets", newState.GetType ().Name));

			newState.AssetsPreloadedEvent += OnStateAssetsPreloaded;
			newState.OnPreloadAssets (lastState, lastStateData, this);
		}

		void OnStateAssetsPreloaded (BaseGameState state)
		{
			TimerUtils.EndSingleInstanceTimer (string.Format ("GameState.{0}.PreloadAssets", newState.GetType ().Name));

			newState.AssetsPreloadedEvent -= OnStateAssetsPreloaded;

			TimerUtils.StartSingleInstanceTimer (string.Format ("GameState.{0}.Initialize", newState.GetType ().Name));

			newState.StateInitializedEvent += OnStateInitialized;
			newState.OnInitialize (lastState, lastStateData, this);
		}

		void OnStateInitialized(BaseGameState state)
		{
			TimerUtils.EndSingleInstanceTimer (string.Format ("GameState.{0}.Initialize", newState.GetType ().Name));

			newState.StateInitializedEvent -= OnStateInitialized;
			// The base machine only switches once the state has finished both preloading and
			// initializing.
			base.ChangeState (newState);

			GameStateController.UpdateNavigationHighlight();
		}
		
		void OnApplicationPause(bool pause)
		{
			//App pause will trigger on app exit, so don't do anything in this scenario
			if (pause == true) 
			{
				return;
			}

			// Resuming the app refetches data only when the interval has passed and the current
			// state handles refreshes.
			if(ShouldRefreshData && currentState != null && (currentState as BaseGameState).HandlesDataRefresh)
			{
				// Set to null first so the lambda can refer to itself and unsubscribe after
				// running once.
				Action onReadyToRefresh = null;
				onReadyToRefresh = delegate
				{
					GameStateController.Overlay.LoadingPanelShown -= onReadyToRefresh;

					lastDataRefresh = DateTime.Now;
					DataRefreshManager.RefreshData(GameStateController.Overlay.HideSimpleLoadingPanel);
				};

				GameStateController.Overlay.LoadingPanelShown += onReadyToRefresh;
				GameStateController.Overlay.ShowSimpleLoadingPanel();
			}
		}
		
		bool ShouldRefreshData
		{
			get
			{
				//don't refresh if we're still in the flow of FTUE'ing the player
				if (!FTUEManager.FTUEEventComplete("FTUE_ENTER_MISSION_SELECT_FROM_MANAGE"))
				{
					return false;
				}

				// Defaults to 60 seconds; for example, 75 seconds since the last refresh with a
				// 60-second interval returns true.
				float refreshInterval = GameSettings.GetFloat("Server", "version_check_interval", 60f);

				return (DateTime.Now - lastDataRefresh).TotalSeconds > refreshInterval;
			}
		}

		public GameStateController GameStateController
		{
			get
			{
				if (gameStateController == null)
				{
					// Looked up lazily and cached after the first access.
					gameStateController = GetComponent<GameStateController>();
				}

				return gameStateController;
			}
		}
	}
}
