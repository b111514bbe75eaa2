/*
 * An intermediate state that refreshes game data and then moves on. It keeps the state to enter
 * next, and OnEnter starts DataRefreshManager.RefreshData. The completion callback either changes
 * to that state and sends session data or, when there is no next state, pops itself to return to
 * the state beneath. Loading doors, the simple loader, audio loading and the connection check are
 * all off here.
 */
using System.Collections;

using Poker.Client.Managers;
using Core;

namespace Poker.Client.GameStates.DataRefresh
{
	public class DataRefreshState : GameState<DataRefreshUI>
	{
		public const string LOG_CATEGORY = "Data Refresh State";

		private State<GameStateController> nextState;

		public DataRefreshState( State<GameStateController> nextState, GameStateController targetObject, Hashtable stateData ) : base( targetObject, stateData )
		{
			this.nextState = nextState;
		}

		public override void OnInitialize( string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
		{
			base.OnInitialize( lastStateName, lastStateData, stateMachine );

			// There is nothing to prepare, so initialization completes at once and the refresh
			// waits for OnEnter.
			OnInitializeComplete();
		}
 
		public override void OnEnter( string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine )
		{
			base.OnEnter( lastStateName, lastStateData, stateMachine );

			TimerUtils.Record("DataRefreshState:OnEnter");

			DataRefreshManager.RefreshData( OnDataRefreshComplete );
		}
		
		private void OnDataRefreshComplete()
		{
			// With no next state the refresh ends by popping this state, returning to whatever
			// lies beneath it.
			if ( nextState == null )
			{
				TargetObject.StateMachine.PopState();
				return;
			}

			TargetObject.StateMachine.ChangeState( nextState );

			// Session data is sent only on the ChangeState path, after the change is requested.
			GameStateController.Instance.SendSessionData();

			TimerUtils.Record("DataRefreshState:OnTasksCompleted");
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override string GetUIPath()
		{
			return "UI/DataRefreshUI";
		}

		// Intermediate states in dataflow shouldn't show or hide the doors.
		public override bool ShowLoadingDoors
		{
			get { return false; }
		}

		// Intermediate states do not show a simple progress bar, they show doors progress bar.
		public override bool ShowSimpleLoader
		{
			get { return false; }
		}

		// We don't want to tinker with the music volume in this intermediate state.
		public override Audio.AudioDef.LoadPreferences AudioLoadPreference
		{
			get { return Audio.AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get { return false; }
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
