/*
 * Game state for choosing a deck before a battle. The constructor takes a BattleInfo from the
 * state data, and initialization passes that BattleInfo's allied commander to the UI. While the
 * state is entered it listens to the UI's play and back events and to Escape, and it removes those
 * listeners on exit. Play saves the UI's selected company as the player's active one and starts
 * the battle; back pops this state.
 */
using System.Collections;
using UnityEngine.Events;
using Core;
using Poker.Client.Audio;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.TeamSelect
{
	public class TeamSelectState : GameState<TeamSelectUI>
	{
		private BattleInfo battleInfo;

		//////////////////////////////
		/// CONSTRUCTOR
		//////////////////////////////	

		public TeamSelectState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
			// The state data must hold a BattleInfo under "battleInfo", because OnInitialize reads
			// its allied commander.
			battleInfo = stateData["battleInfo"] as BattleInfo;
		}

		//////////////////////////////
		/// GAME STATE OVERRIDE
		//////////////////////////////

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			ui.Init(battleInfo.AlliedCommander);
			OnInitializeComplete();
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			TargetObject.Overlay.ShowNavigationAndHUD();

			ui.PlayClicked += OnPlay;
			ui.BackClicked += OnBack;
			ESCKeyHandler.AddListener(OnBack);
		}

		public override void OnExit()
		{
			base.OnExit();
			ui.PlayClicked -= OnPlay;
			ui.BackClicked -= OnBack;
			ESCKeyHandler.RemoveListener(OnBack);
		}

		//////////////////////////////
		/// TeamSelect BUTTON EVENTS
		//////////////////////////////		

		public void OnPlay()
		{
			// The selection is written to the player model before BeginBattle is called.
			PlayerModel.Instance.ActiveCompanyIndex = ui.ActiveCompanyIndex;
			TargetObject.BeginBattle();
		}

		public void OnBack()
		{
			// Back is ignored while exiting isn't allowed or while a unit info view is open, so
			// Escape there doesn't also pop this state.
			if(!ESCKeyHandler.CanExitState || GameStateController.Instance.UnitInfoCurrentlyActive)
			{
				return;
			}

			TargetObject.StateMachine.PopState();
			// Removed at once so a second Escape before OnExit can't pop again.
			ESCKeyHandler.RemoveListener(OnBack);
		}

		//////////////////////////////
		/// TeamSelectUI Overrides
		//////////////////////////////	

		public override string GetUIPath()
		{
			return "UI/TeamSelectUI";
		}

		public override bool ShowLoadingDoors
		{
			get{ return false; }
		}

		public override bool ShowSimpleLoader
		{
			get{ return true; }
		}

		public override AudioDef.LoadPreferences AudioLoadPreference
		{
			get{ return AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get{ return false; }
		}

		public override bool HandlesDataRefresh
		{
			get { return true; }
		}
	}
}
