/*
 * Game state for the store screen. It loads the prefab at its UI path and signals completion right
 * after base setup, because it fetches nothing of its own. It asks for a simple loader instead of
 * loading doors, with no audio preload, no forced connection check and no data-refresh handling.
 */
using System.Collections;

namespace Poker.Client.GameStates.Store
{
	/**
	 * Store State
	 */
	public class StoreState : GameState<StoreUI> 
	{
		//////////////////////////////
		/// CONSTRUCTOR
		//////////////////////////////	

		public StoreState(GameStateController targetObject, Hashtable stateData = null) : base(targetObject, stateData) 
		{			
		}

		//////////////////////////////
		/// GAME STATE OVERRIDE
		//////////////////////////////		

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			// Nothing is loaded here, so completion follows base initialization directly.
			OnInitializeComplete();
		}

		public override string GetUIPath()
		{
			return "UI/StoreUI";
		}

		public override bool ShowLoadingDoors
		{
			get{ return false; }
		}

		public override bool ShowSimpleLoader
		{
			get{ return true; }
		}

		public override Client.Audio.AudioDef.LoadPreferences AudioLoadPreference
		{
			get{ return Client.Audio.AudioDef.LoadPreferences.None; }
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
