/*
 * Detail screen for one unit, passed as a PlayerUnitVO under "playerUnitVO". On entry it creates
 * the unit info, picks a transition and stats tab from the previous state, shows the panel at the
 * end of the frame, and marks the unit as viewed. The tab is kept in a static field: it is saved
 * on exit and reused after upgrade or evolution. After evolution, failing cost checks raise a
 * popup once the panel is shown, and closing that popup goes back from the pushed state.
 */
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Client.GameStates.Overlay;
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class UnitInfoState : BaseUnitManagementState
    {
		public const string STATE_NAME = "UnitInfoState";
		private PlayerUnitVO playerUnitVO;
		/// <summary>
		/// Static, so it is shared by every UnitInfoState and outlives each instance; it starts at
		/// Battle.
		/// </summary>
		private static UnitInfoStatsWidget.Tabs lastTab = UnitInfoStatsWidget.Tabs.Battle;

		public UnitInfoState(UnitManagementUI targetObject, Hashtable stateData) : base(targetObject, stateData)
        {
            stateName = STATE_NAME;
        }

        public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<UnitManagementUI> stateMachine)
        {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			AssertStateData( new List<StateDataValidator>
				{
					new StateDataValidator("playerUnitVO", typeof(PlayerUnitVO))
				});

			playerUnitVO = stateData["playerUnitVO"] as PlayerUnitVO;

			TargetObject.CreateUnitInfo();

			// Any previous state not listed below keeps these values: Fade and Battle.
			UnitInfoStatsWidget.Tabs tab = UnitInfoStatsWidget.Tabs.Battle;
			UnitInfo.TransitionTypes transitionType = UnitInfo.TransitionTypes.Fade;
			if (lastStateName == EditDeckState.STATE_NAME)
			{
				transitionType = UnitInfo.TransitionTypes.Zoom;
			}
			else if (lastStateName == SelectorState.STATE_NAME)
			{
				// Since this constant equals ViewAllUnitsState's name, a return from the all-units
				// list lands here too; for example, with the active sort on PvP the panel zooms in
				// on the Fortress tab.
				transitionType = UnitInfo.TransitionTypes.Zoom;
				tab = GetTabFromSort();
			}
			else if (lastStateName == EditFortressState.STATE_NAME)
			{
				transitionType = UnitInfo.TransitionTypes.Zoom;
				tab = UnitInfoStatsWidget.Tabs.Fortress;
			}
			else if (lastStateName == UpgradeState.STATE_NAME)
			{
				transitionType = UnitInfo.TransitionTypes.Fade;
				tab = lastTab;

			}
			else if (lastStateName == EvolutionState.STATE_NAME)
			{
				// These checks only decide whether to wait for ShownEvent; OnUnitInfoShown runs
				// them again once the panel is up.
				if(!PlayerModel.Instance.ValidateAllCompanyCosts() || !PlayerModel.Instance.ValidateFortressCost())
				{
					GameStateController.Instance.UnitInfo.ShownEvent += new Action(OnUnitInfoShown);
				}
				transitionType = UnitInfo.TransitionTypes.Fade;
				tab = lastTab;
			}

			// Runs after CreateUnitInfo, at the end of the frame, so the HUD call and the viewed
			// mark below happen before the panel appears.
			DelayedCallController.WaitForEndOfFrame(() => 
				{ 
					GameStateController.Instance.ShowUnitInfo(playerUnitVO, transitionType, true, false, false, tab, true, true); 
				});

            GameStateController.Instance.Overlay.ShowTopHUD();

			// Update new unit sprite
			TargetObject.UnitManagementModel.PlayerCompanyEditVO.MarkUnitAsViewed(playerUnitVO);
        }
			
		/// <summary>
		/// A PvP active sort maps to the Fortress tab; every other stat type maps to Battle.
		/// </summary>
		private UnitInfoStatsWidget.Tabs GetTabFromSort()
		{
			return (TargetObject.UnitManagementModel.PlayerCompanyEditVO.SortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP) ? UnitInfoStatsWidget.Tabs.Fortress : UnitInfoStatsWidget.Tabs.Battle;
		}

        public override void OnExit()
        {
			// Read before DestroyUnitInfo so the next instance gets the tab the player last used.
			lastTab = GameStateController.Instance.GetLastUnitInfoTab();
			TargetObject.DestroyUnitInfo();
			OnExitComplete(null);
			base.OnExit();
        }

		private void OnHiddenComplete()
		{
			GameStateController.Instance.UnitInfo.HiddenEvent -= new Action(OnHiddenComplete);

			TargetObject.DestroyUnitInfo();
			OnExitComplete(null);
		}

		private void OnUnitInfoShown()
		{
			// A new delegate for the same method on this instance equals the one that was added,
			// so this unsubscribes the handler and it fires only once.
			GameStateController.Instance.UnitInfo.ShownEvent -= new Action(OnUnitInfoShown);

			// The company check comes first: when both costs fail, only the deck popup appears and
			// PromotionPutDeckOverCost is set.
			if(!PlayerModel.Instance.ValidateAllCompanyCosts())
			{
				// show impending notification
				TargetObject.UnitManagementModel.PlayerCompanyEditVO.PromotionPutDeckOverCost = true;
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("company_cost_over"), Localization.Get("company_cost_over_edit"), OnDeckCostNotifClosed, null);
			}
			else if(!PlayerModel.Instance.ValidateFortressCost())
			{
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_exceeded_cost_limit"), Localization.Get("ok"), OnDeckCostNotifClosed, null);
			}

			base.OnVisible();
		}

		private void OnDeckCostNotifClosed(UI.BasePopupState state)
		{
			TargetObject.OnClickedBackFromPushedState();
		}
	}
}
