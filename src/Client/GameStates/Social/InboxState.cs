/*
 * Game state for the inbox screen. OnInitialize picks the starting tab from optional state data
 * and refreshes messages, and reports initialization complete only once that refresh calls back.
 * OnEnter rebuilds the list and registers the ESC handler, which both OnBack and OnExit remove.
 */
using System.Collections;
using Core;
using Poker.Client.Audio;
using Poker.Client.Managers;

namespace Poker.Client.GameStates.Social
{
	public class InboxState : GameState<InboxUI>
	{
		public InboxState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData) { }

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			// Without a valid filter entry, Default lets InboxUI choose the tab with the most
			// unread messages.
			InboxUI.Filters filter = InboxUI.Filters.Default;
			if (ValidateStateDataEntry(new StateDataValidator("filter", typeof(InboxUI.Filters))))
			{
				filter = (InboxUI.Filters)stateData["filter"];
			}

			ui.CurrentFilter = filter;
			// Initialization completes in the refresh callback, whatever result it receives.
			MessageManager.RefreshMessages(result => 
			{ 
				OnInitializeComplete(); 
			}, false);
		}
		
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			TargetObject.Overlay.ShowNavigationAndHUD();
			ui.RefreshMessages();
			ESCKeyHandler.AddListener(OnBack);
		}
		
		public override void OnPreloadAssets(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine) {
			base.OnPreloadAssets(lastStateName, lastStateData, stateMachine);
		}

		public void OnBack() {
			// ESC is ignored while the handler reports that the state can't be exited, and the
			// listener stays registered.
			if (!ESCKeyHandler.CanExitState) {
				return;
			}

			ESCKeyHandler.RemoveListener(OnBack);
			// When the state is opened with returnToLandingState set to true, back goes to the
			// landing page instead of popping to the previous state.
			if (stateData.ContainsKey("returnToLandingState")) {
				bool returnToLanding = (bool)stateData["returnToLandingState"];
				if (returnToLanding) {
					GameStateController.Instance.ReturnToLandingPage();
					return;
				}
			}
			
			TargetObject.StateMachine.PopState();
		}

		public override void OnExit() {
			// The listener is removed here as well, so leaving the state by any route drops it.
			ESCKeyHandler.RemoveListener(OnBack);
			base.OnExit();
		}

		public override string GetUIPath()
		{
			return "UI/Social/Inbox/InboxUI";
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
			get { return AudioDef.LoadPreferences.None; }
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
			get { return false; }
		}
	}
}
