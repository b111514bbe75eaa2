/*
 * Game state for a banned player. On entry it hides the overlay and records a "banned.gamestart"
 * event with the player's hard currency. Because neither loading doors nor the simple loader are
 * shown, the base OnEnter calls OnVisible straight away.
 */
using Poker.Shared.DataModel;
using Poker.Client.Analytics;
using Poker.Client.Audio;

namespace Poker.Client.GameStates.Banned
{
	public class BannedState : GameState<BannedUI>
	{
		public BannedState(GameStateController targetObject, System.Collections.Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnInitialize (string lastStateName, System.Collections.Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize (lastStateName, lastStateData, stateMachine);
			OnInitializeComplete();
		}

		public override void OnEnter (string lastStateName, System.Collections.Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter (lastStateName, lastStateData, stateMachine);

			TargetObject.Overlay.HideAll();
			
			// The event is sent immediately, with the gem count passed as text.
			GameEventTracker.RecordGameEventImmediate("banned.gamestart", "gems", PlayerModel.Instance.HardCurrency.ToString());
		}

		public override string GetUIPath()
		{
			return "UI/BannedUI";
		}

		public override bool ShowLoadingDoors
		{
			get { return false; }
		}

		public override bool ShowSimpleLoader
		{
			get { return false; }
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
			get { return false; }
		}
	}
}
