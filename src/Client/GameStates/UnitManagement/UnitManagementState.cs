/*
 * Top-level game state for the unit management area, owning its UI and inner state machine.
 * Preloading fetches the player's fortress when PvP is unlocked and finishes at once otherwise.
 * Initialization starts the UI on a requested inner state or on the selector, and wires up the
 * back button. On exit it sends the ids in NewlyViewedUnitIds to the server and clears the
 * QuickViewPopup restore states. Back returns to the previous game state, unless that state is a
 * post-game screen, in which case it goes to the landing page.
 */
using Poker.Client.GameStates.Shared.UnitInfo;
using Core;
using System.Collections;
using UnityEngine;
using Poker.Client.GameStates.Overlay;
using Poker.Client.API;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.PostGame;
using Poker.Client.Audio;
using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
	public class UnitManagementState : GameState<UnitManagementUI>
	{
		private int assetLoadCount;

		public UnitManagementState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			// When PvP is locked, no fortress is fetched and preloading completes straight away.
			if(PlayerModel.Instance.IsPvPUnlocked)
			{
				TryLoadFortress();
			}
			else
			{
				OnFortressLoaded();
			}
		}

		private void TryLoadFortress()
		{
			PlayerModel.Instance.GetFortress(
				(fortressVO) => { OnFortressLoaded(); },
				(failureResponse) =>
				{
					// On failure, preloading never completes; the popup's button sends the player
					// to the landing page instead.
					OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("connectivity_issue"), Localization.Get("ok"), (popupState) => {TargetObject.ReturnToLandingPage();}, null);
				});
		}

		private void OnFortressLoaded()
		{
			OnPreloadAssetsComplete();
		}

		private void OnAssetPreloaded(AssetManager.AssetLoadProxy assetLoadProxy)
		{
			AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);

			if(--assetLoadCount <= 0)
			{
				DelayedCallController.WaitForEndOfFrame(OnPreloadAssetsComplete);
			}
		}

		protected override void OnPreloadAssetsComplete()
		{
			MemoryUtils.FlagUsedHeapSize("UnitManagement", "All Preload Complete");

			base.OnPreloadAssetsComplete();
		}

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			MemoryUtils.FlagUsedHeapSize("UnitManagement", "Initialize Enter");

			base.OnInitialize(lastStateName, lastStateData, stateMachine);
			// OnInitializeComplete removes this handler on its first call, so it runs once for
			// each initialization.
			UI.InitializedEvent += OnInitializeComplete;

            // The selector is used unless the state data has a "state" entry of type
            // UnitManagementUI.States.
            UnitManagementUI.States initialState = UnitManagementUI.States.Selector;
			if(ValidateStateDataEntry( new StateDataValidator("state", typeof(UnitManagementUI.States))))
			{
				initialState = (UnitManagementUI.States)stateData["state"];
			}

            ui.Init(initialState);
            TargetObject.Overlay.ShowNavigationAndHUD();
            ui.BackClicked += OnReturnToLastGameState;

			MemoryUtils.FlagUsedHeapSize("UnitManagement", "Initialize Exit");
        }

		protected override void OnInitializeComplete()
		{
			UI.InitializedEvent -= OnInitializeComplete;

			base.OnInitializeComplete();
		}

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
        {
			base.OnEnter(lastStateName, lastStateData, stateMachine);
        }

		protected override void OnVisible() 
		{
			base.OnVisible();

			UI.OnVisible();
		}

		public override void OnExit()
		{
			base.OnExit();

			ui.BackClicked -= OnReturnToLastGameState;

			// If We have any new unit IDs to mark as viewed set them here
			if(UI.UnitManagementModel.PlayerCompanyEditVO.NewlyViewedUnitIds.Count > 0)
			{
				// Sent with no callbacks, so the result is not awaited; the local list is cleared
				// right after, and nothing is sent while the list is empty.
				UnitManagementAPI.Instance.MarkUnitsAsViewed(UI.UnitManagementModel.PlayerCompanyEditVO.NewlyViewedUnitIds, null, null);
				UI.UnitManagementModel.PlayerCompanyEditVO.NewlyViewedUnitIds.Clear();
			}
			
			QuickViewPopup.RestoreStates.Clear();
		}
        
		private void OnReturnToLastGameState()
        {
			// If PeekState returns a PostGameState, back opens a new LandingState instead of
			// popping back into it.
			if(TargetObject.StateMachine.PeekState() is PostGameState)
			{
				TargetObject.StateMachine.ChangeState(new LandingState(TargetObject, null));
			}
			else
			{
				TargetObject.StateMachine.PopState();
			}

        }

		public void ReturnToSelector()
		{
			ui.ShowSelector();
		}

		public override string GetUIPath()
        {
            return "UI/UnitManagementUI";
        }

        /// <summary>
        /// The loading setup for this area: simple loader rather than loading doors, no audio
        /// preloading, no forced connectivity check, and HandlesDataRefresh reporting true.
        /// </summary>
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
				return true;
			}
		}

		public UnitManagementUI UI { get { return ui; } }
	}
}
