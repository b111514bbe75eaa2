/*
 * Runs the quick-view popup over a list of player units. It fills default options into the state
 * data, adds its own exit, upgrade, promote and view callbacks, and passes the whole table to the
 * popup. Upgrade and promote push states onto the UnitManagementUI state machine, so they do
 * nothing when the popup was not opened from there. Viewing a unit opens UnitInfo and listens for
 * its HiddenEvent; on hide, the HUD can be restored, the popup resumed if suspension was
 * requested, and an optional closed callback run.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using UnityEngine;
using Poker.Client.GameStates;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Client.GameStates.UnitManagement;

namespace Poker.Client.UI
{
	public class QuickViewPopupState : BasePopupState
	{
		// Data
		private QuickViewPopup popup;
		/// <summary>
		/// Non-null only when WasCreatedInUnitManagement matched in OnEnter.
		/// </summary>
		private UnitManagementUI unitManagementUI;
		private bool suspendOnShowUnitInfo;
		private bool restoreHUDStateOnHideUnitInfo;
		/// <summary>
		/// Set by OnUnitInfoHidden so that Resume acts once after unit info closes; any other
		/// Resume call is ignored.
		/// </summary>
		private bool allowRestore;

		// Constructor \ Public
		public QuickViewPopupState( OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		// Methods
		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine)
		{

			base.OnEnter(lastStateName, lastStateData, stateMachine);
			AssertStateData( new List<StateDataValidator>() 
			        {
						new StateDataValidator( "playerUnitVOs", typeof(List<PlayerUnitVO>)),
						new StateDataValidator( "initialUnitVOIndex", typeof(int)),
					});
			
			// If any of these properies doesn't exist, add some default values
			if (!stateData.ContainsKey("hideBattleTab")) { stateData["hideBattleTab"] = false; }
			// Each missing option gets a default, so the popup and the casts below find every key.
			if (!stateData.ContainsKey("hideFortressTab")) { stateData["hideFortressTab"] = false; }
			if (!stateData.ContainsKey("hideCTAButtons")) { stateData["hideCTAButtons"] = false; }
			if (!stateData.ContainsKey("hideUpgradeButton")) { stateData["hideUpgradeButton"] = false; }
			if (!stateData.ContainsKey("hideViewButton")) { stateData["hideViewButton"] = false; }
			if (!stateData.ContainsKey("hidePromoteButton")) { stateData["hidePromoteButton"] = false; }
			if (!stateData.ContainsKey("canShowDeckValue")) { stateData["canShowDeckValue"] = false; }
			if (!stateData.ContainsKey("deckValueCompanyVO")) { stateData["deckValueCompanyVO"] = null; }
			if (!stateData.ContainsKey("isAllyUnitList")) { stateData["isAllyUnitList"] = false; }
			if (!stateData.ContainsKey("unitChangedCallback")) { stateData["unitChangedCallback"] = null; }
			if (!stateData.ContainsKey("playerCompanyEditVO")) { stateData["playerCompanyEditVO"] = null; }
			if (!stateData.ContainsKey("unitInfoClosedCallback")) { stateData["unitInfoClosedCallback"] = null; }
			if (!stateData.ContainsKey("markAsAllyList")) { stateData["markAsAllyList"] = null; }
			if (!stateData.ContainsKey("suspendOnShowUnitInfo")) { stateData["suspendOnShowUnitInfo"] = false; }
			if (!stateData.ContainsKey("restoreHUDStateOnHideUnitInfo")) { stateData["restoreHUDStateOnHideUnitInfo"] = false; }
			if (WasCreatedInUnitManagement()){
				unitManagementUI = stateData["unitManagementUI"] as UnitManagementUI;
				stateData["wasCreatedInUnitManagement"] = true;
			}else{
				stateData["wasCreatedInUnitManagement"] = false;
			}
			// The popup reaches this state only through these delegates placed in the table it
			// receives.
			stateData["exitClickedCallback"] = (System.Action<PlayerUnitVO,bool>)OnExitClicked;
			stateData["upgradeClickedCallback"] = (System.Action<PlayerUnitVO>)OnUpgradeClicked;
			stateData["promoteClickedCallback"] = (System.Action<PlayerUnitVO>)OnPromoteClicked;
			stateData["viewClickedCallback"] = (System.Action<PlayerUnitVO, bool>)OnViewClicked;

			// These unboxing casts throw if a caller stored a non-bool value under either key.
			suspendOnShowUnitInfo = (bool)stateData["suspendOnShowUnitInfo"];
			restoreHUDStateOnHideUnitInfo = (bool)stateData["restoreHUDStateOnHideUnitInfo"];

			// Create and show popup
			popup = (QuickViewPopup)TargetObject.CreatePopup( QuickViewPopup.UniqueID);
			RegisterPopup( popup);

			popup.Initialize(stateData);
			popup.Show();
		}

		public override void Resume ()
		{
			// Unless all three conditions hold, even base.Resume is skipped and the state is left
			// as it was.
			if ((popup != null) && suspendOnShowUnitInfo && allowRestore){
				base.Resume();
				popup.Resume();
				// Cleared so that a later Resume does nothing until unit info is hidden again.
				allowRestore = false;
			}
		}

		void OnExitClicked(PlayerUnitVO playerUnitVO, bool closedForCTA)
		{
			// Temporarily store unitInfoHiddenCallback in case ExitClicked was called by internal UnitInfo
			System.Action unitInfoHiddenCallback = stateData["unitInfoClosedCallback"] as System.Action;

			// When a closed callback exists the HiddenEvent listener is kept, so OnUnitInfoHidden
			// still runs that callback after an exit raised from inside unit info.
			if (GameStateController.Instance.UnitInfo != null && unitInfoHiddenCallback == null)
			{
				// Remove listener only if unitInfoHiddenCallback callback doesn't exist for the QuikView that was created through DeckState.
				GameStateController.Instance.UnitInfo.HiddenEvent -= OnUnitInfoHidden;
			}

			// If event wasn't broadcast from internal UnitInfo dismissal, (i.e. it was broadcast from one of the CTA buttons)
			if (!closedForCTA)
			{
				if (stateData.ContainsKey("popupClosedCallback") && stateData["popupClosedCallback"] != null)
				{
					System.Action<PlayerUnitVO> popupClosedCallback = stateData["popupClosedCallback"] as System.Action<PlayerUnitVO>;
					popupClosedCallback(playerUnitVO);
				}
			}

			Complete();
		}

		void OnUpgradeClicked(PlayerUnitVO playerUnitVO)
		{
			// Outside unit management there is no state machine to push onto, so the click is
			// ignored.
			if (unitManagementUI != null)
			{
				GameStateController.Instance.Overlay.ShowTopHUD();
				unitManagementUI.StateMachine.PushState(new UpgradeState(unitManagementUI, new Hashtable {{"playerUnitVO", playerUnitVO}}));
			}
		}

		void OnPromoteClicked(PlayerUnitVO playerUnitVO)
		{
			if (unitManagementUI != null)
			{
				GameStateController.Instance.Overlay.ShowTopHUD();
				unitManagementUI.StateMachine.PushState(new EvolutionState(unitManagementUI, new Hashtable {{"playerUnitVO", playerUnitVO}}));
			}
		}

		void OnViewClicked(PlayerUnitVO playerUnitVO, bool showBattleTab)
		{
			// Runs before the HiddenEvent subscription below, which reads
			// GameStateController.Instance.UnitInfo.
			GameStateController.Instance.InitUnitInfo();

			if (unitManagementUI != null)
			{
				unitManagementUI.OnShowUnitInfo(playerUnitVO);
			}
			else
			{
				// Example: showBattleTab true opens the Battle tab; false opens the Fortress
				// tab.
				UnitInfoStatsWidget.Tabs tab = showBattleTab ? UnitInfoStatsWidget.Tabs.Battle : UnitInfoStatsWidget.Tabs.Fortress;
				if (restoreHUDStateOnHideUnitInfo)
				{
					// Saved here so that OnUnitInfoHidden can restore the same navigation and HUD
					// state.
					GameStateController.Instance.Overlay.StoreNavigationAndHUDState();
				}
				GameStateController.Instance.Overlay.ShowTopHUD();
				GameStateController.Instance.ShowUnitInfo(playerUnitVO, UnitInfo.TransitionTypes.Fade, WasCreatedInUnitManagement(), true, false, tab, false, false);
			}
			// Removing the handler before adding it keeps exactly one subscription, however many
			// times a unit is viewed.
			GameStateController.Instance.UnitInfo.HiddenEvent -= OnUnitInfoHidden;
			GameStateController.Instance.UnitInfo.HiddenEvent += OnUnitInfoHidden;
		}

		bool WasCreatedInUnitManagement()
		{
			// Requires an exact type match, so an instance of a subclass of UnitManagementUI does
			// not count.
			return stateData.ContainsKey("unitManagementUI") && stateData["unitManagementUI"] != null && stateData["unitManagementUI"].GetType().Equals(typeof(UnitManagementUI));
		}

		void OnUnitInfoHidden()
		{
			// Unsubscribes first so that this handler runs once per unit-info show.
			GameStateController.Instance.UnitInfo.HiddenEvent -= OnUnitInfoHidden;
			if (restoreHUDStateOnHideUnitInfo)
			{
				GameStateController.Instance.Overlay.RestoreNavigationAndHUDState();
			}

			if (suspendOnShowUnitInfo)
			{
				allowRestore = true;
				Resume();
			}

			System.Action unitInfoHiddenCallback = stateData["unitInfoClosedCallback"] as System.Action;
			if (unitInfoHiddenCallback != null)
			{
				unitInfoHiddenCallback();
			}
		}
	}
}
