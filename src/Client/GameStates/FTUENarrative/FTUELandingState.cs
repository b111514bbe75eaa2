/*
 * Landing state for tutorial steps, driven by the ftueEventKey string in the state data.
 * Preloading validates the key, plays music, hides the overlay and loads the asset of the matching
 * FTUE event. For every step except the introduction it shows an opaque loader, which is removed
 * when preloading completes. Initialization sets up the UI for the step, disables all overlay and
 * UI buttons and starts that step's tutorial sequence. Exit unloads the preloaded assets.
 */
using System.Collections;
using System.Collections.Generic;

using Poker.Shared.DataModel;
using Poker.Client.GameStates.Overlay;
using Poker.Client.Audio;
using Poker.Client.FTUE;

using Core;

namespace Poker.Client.GameStates.FTUENarrative
{
	public class FTUELandingState : GameState<FTUELandingUI>
	{
		private string ftueStepKey;

		public FTUELandingState( GameStateController targetObject, Hashtable stateData ) : base( targetObject, stateData )
		{
		}

		public override void OnPreloadAssets( string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
		{
			// Asserts that the key is present and is a string before it is read below.
			AssertStateData( new List<StateDataValidator>()
			{
				new StateDataValidator( "ftueEventKey", typeof( string ) )
			} );

			TargetObject.PlayMusic();

			TargetObject.Overlay.HideAll();

			ftueStepKey = stateData["ftueEventKey"] as string;

			FTUEEvent evt = FTUEManager.FindEvent(ftueStepKey);

			StringList assetsToProcess = new StringList();

			// With no matching event nothing is loaded and preloading completes at once, without
			// the opaque loader.
			if (evt != null)
			{
				assetsToProcess.Add(evt.AssetKey);
				assetLoadProxy = PreloadAssetManagerAssets(assetsToProcess, null);

				// Don't show the doors that cover all screens until the intro is shown...
				if (ftueStepKey != "FTUE_SHOW_INTRODUCTION")
				{
					OverlayUI.Instance.ShowOpaqueSimpleLoadingPanel();
				}
			}
			else
			{
				OnPreloadAssetsComplete();
			}
		}

		public override void OnInitialize( string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
		{
			base.OnInitialize( lastStateName, lastStateData, stateMachine );

			ui.Init( ftueStepKey );

			TargetObject.Overlay.ShowNavigationAndHUD();

			OverlayUI.Instance.EnableAllButtons( false );
			// Buttons on both the overlay and this UI are disabled before any tutorial sequence
			// starts.
			ui.EnableAllButtons( false );

			// Each known step logs a group start and begins its own sequence; any other key starts
			// none.
			if ( ftueStepKey == "FTUE_SHOW_INTRODUCTION" )
			{
				FTUEManager.LogFTUEGroupEvent( "FTUE:GROUP_START", "FTUE_SHOW_INTRODUCTION" );
				ui.BeginIntroductionFTUE();
			}
			else if ( ftueStepKey == "FTUE_BEGIN_SECOND_MISSION_NARRATIVE" )
			{
				FTUEManager.LogFTUEGroupEvent( "FTUE:GROUP_START", "FTUE_BEGIN_SECOND_MISSION_NARRATIVE" );
				ui.BeginEnterSecondMissionFTUE();
			}
			else if ( ftueStepKey == "FTUE_ENTER_RECRUIT_INTRO" )
			{
				FTUEManager.LogFTUEGroupEvent( "FTUE:GROUP_START", "FTUE_ENTER_RECRUIT_INTRO" );
				ui.BeginEnterRecruitFTUE();
			}
			else if ( ftueStepKey == "FTUE_ENTER_MANAGE_INTRO" )
			{
				FTUEManager.LogFTUEGroupEvent( "FTUE:GROUP_START", "FTUE_ENTER_MANAGE_INTRO" );
				ui.BeginEnterManageFTUE();
			}

			OnInitializeComplete();
		}

		public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
		{
			base.OnEnter( lastStateName, lastStateData, stateMachine );
		}

		public override void OnExit()
		{
			// The proxy is set only when an event was found, so this check covers the path without
			// preloading.
			if (assetLoadProxy != null)
			{
				AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);
				assetLoadProxy = null;
			}

			base.OnExit();
		}

		protected override void OnPreloadAssetsComplete()
		{
			// Hides the opaque loader only when it is showing.
			if (OverlayUI.Instance.IsOpaqueSimpleLoadingPanelShown())
			{
				OverlayUI.Instance.HideOpaqueSimpleLoadingPanel();
			}

			base.OnPreloadAssetsComplete();
		}

		protected override void OnVisible()
		{
			base.OnVisible();

			ui.OnVisible();
		}

		public void OnMissionsClicked()
		{
			TargetObject.ShowMissionSelect( (string)null );
		}

		public override string GetUIPath()
		{
			return "UI/FTUE/FTUELandingUI";
		}

		// Don't hide the loading doors at the end of a transition.
		// We want a continuous transition between FTUE screens,
		// because otherwise stuff flashes in between.
		public override bool ShowLoadingDoors
		{
			get { return false; }
		}

		// The sole progress screen to show when the loading doors are hidden.
		public override bool ShowSimpleLoader
		{
			get { return false; }  // handles its own screen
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
			get
			{
				// Unlike the daily reward and data refresh states, this state reports that it
				// handles data refresh itself.
				return true;
			}
		}
	}
}
