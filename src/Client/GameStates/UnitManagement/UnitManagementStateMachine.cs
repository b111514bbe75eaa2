/*
 * Stack state machine that hides each switch behind the simple loading panel. If a state is
 * already active and the panel is down, it stores the request, shows the panel, and swaps when the
 * panel reports shown. Otherwise it swaps at once.
 */
using Core;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.GameStates.UnitManagement
{
	public class UnitManagementStateMachine : StackStateMachine<UnitManagementUI>
	{
		private State<UnitManagementUI> newState;

		public override void ChangeState(State<UnitManagementUI> newState)
		{
			// Only the latest request is kept; OnReadyToChangeState reads it when the swap
			// happens.
			this.newState = newState;

			if(currentState != null && !OverlayUI.Instance.IsSimpleLoadingPanelShown())
			{
				OverlayUI.Instance.LoadingPanelShown += OnReadyToChangeState;
				OverlayUI.Instance.ShowSimpleLoadingPanel();
			}
			else
			{
				OnReadyToChangeState();
			}
		}

		protected void OnReadyToChangeState()
		{
			// Removing a handler that was never added does nothing, so the immediate path can
			// share this method safely.
			OverlayUI.Instance.LoadingPanelShown -= OnReadyToChangeState;
			OverlayUI.Instance.HideSimpleLoadingPanel();

			base.ChangeState(newState);
		}
	}
}
