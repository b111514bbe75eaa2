/*
 * Shows the message-of-the-day popup and routes its call-to-action buttons to the store, unit
 * management, mission screens or a battle. Each handled action first closes the popup through
 * OnExitButtonClick, which re-enables raycasters, completes the state and runs an optional
 * completion action from state data once. The required flags shouldCountViews and
 * shouldIgnoreCooldown go to the popup unchanged.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using Core;

using Poker;
using Poker.Client;
using Poker.Client.GameStates;
using Poker.Client.GameStates.MOTD;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.UnitManagement;
using Poker.Client.Managers;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.UI
{
	public class MOTDPopupState : BasePopupState
	{
		public const string LOG_CATEGORY = "MOTD Popup State";

		private Action CompleteCallback;

		private MOTDPopup popup;

		private PopupStateCallbackDelegate onExitButtonClicked;

		private bool shouldCountViews = true;
		private bool shouldIgnoreCooldown = false;

		public MOTDPopupState(OverlayUI targetObject, Hashtable stateData) : base(targetObject, stateData) { }

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<OverlayUI> stateMachine) {
			base.OnEnter(lastStateName, lastStateData, stateMachine);

			// The completion action is optional; a missing or differently typed entry leaves it
			// null.
			if (stateData.ContainsKey("completeCallback") && stateData["completeCallback"] is Action) {
				CompleteCallback = stateData["completeCallback"] as Action;
			}

			AssertStateData(new List<StateDataValidator> {
				new StateDataValidator("shouldCountViews", typeof(bool)),
				new StateDataValidator("shouldIgnoreCooldown", typeof(bool))
			});

			shouldCountViews = (bool)stateData["shouldCountViews"];
			shouldIgnoreCooldown = (bool)stateData["shouldIgnoreCooldown"];

			this.popup = (MOTDPopup)TargetObject.CreatePopup(MOTDPopup.UniqueID);
			RegisterPopup(this.popup);

			this.popup.Initialize(OnExitButtonClick, OnCTAButtonClick, shouldCountViews, shouldIgnoreCooldown);

			// Raycasters stay off until OnExitButtonClick turns them back on.
			OverlayUI.EnableGraphicRaycasters(false);
		}

		private void OnCTAButtonClick(string ctaAction, string ctaData) {
			// ctaAction picks the destination, and ctaData names a mission or mission set where
			// one is needed; unknown actions are only logged and leave the popup open.
			switch(ctaAction) {
				case "Store":
					OnExitButtonClick();
					GameStateController.Instance.ShowStore();
					break;
				case "UnitManagement":
					OnExitButtonClick();
					GameStateController.Instance.ShowUnitManagement(UnitManagementUI.States.Selector);
					break;
				case "MissionSetSelect":
					OnExitButtonClick();
					GameStateController.Instance.ShowMissionSelect(null);
					break;
				case "MissionSelect":
					// MissionSelect and Battle check their data first. When it is empty or names
					// nothing known, they log and return without closing the popup, so the player
					// stays on the message.
					if(string.IsNullOrEmpty(ctaData)) {
						Core.Logger.LogWarning(LOG_CATEGORY, "CTA action: MissionSelect is missing cta data");
						return;
					}
					MissionSetDef missionSet = MissionManager.FindMissionSetDef(ctaData);
					if(missionSet == null) {
						Core.Logger.LogWarning(LOG_CATEGORY, "CTA action: MissionSelect cta data points to missing missionSetDef: "+ctaData);
						return;
					}
					OnExitButtonClick();
					// Opens mission select at the set's first mission id.
					GameStateController.Instance.ShowMissionSelect(missionSet.MissionIds[0]);
					break;
				case "Battle":
					if(string.IsNullOrEmpty(ctaData)) {
						Core.Logger.LogWarning(LOG_CATEGORY, "CTA action: Battle is missing cta data");
						return;
					}
					MissionDef missionDef = MissionManager.FindMissionDef(ctaData);
					if(missionDef == null) {
						Core.Logger.LogWarning(LOG_CATEGORY, "CTA action: Battle cta data points to missing missionDef: "+ctaData);
						return;
					}
					OnExitButtonClick();
					// Battle goes straight to commander selection for that mission id.
					GameStateController.Instance.ShowAlliedCommanderSelect(missionDef.Id);
					break;
				case "SpecOpsMissionSelect":
					// The spec-ops actions close the popup even when the lookup fails, and follow
					// the deep link with a null id in that case.
					string specOpsMissionId = null;
					MissionDef specialOpsMission = MissionManager.FindMissionDef(ctaData);
					if (specialOpsMission == null) {
						Core.Logger.LogWarning(LOG_CATEGORY, "CTA action: cta data points to missing missionDef: " + ctaData);
					} else {
						specOpsMissionId = ctaData;
					}
					OnExitButtonClick();
					DeepLinkManager.FollowLink(DeepLinkManager.Categories.MissionSelect_SpecialOps, specOpsMissionId);
					break;
				case "SpecOpsMissionSetSelect":
					string specOpsMissionSetMissionId = null;
					MissionSetDef specialOpsMissionSet = MissionManager.FindMissionSetDef(ctaData);
					if (specialOpsMissionSet == null) {
						Core.Logger.LogWarning(LOG_CATEGORY, "CTA action: MissionSetDef with id: " + ctaData + " could not be found.");
					} else if (specialOpsMissionSet.MissionIds != null && specialOpsMissionSet.MissionIds.Length > 0) {
						specOpsMissionSetMissionId = specialOpsMissionSet.MissionIds[0];
					}
					OnExitButtonClick();
					DeepLinkManager.FollowLink(DeepLinkManager.Categories.MissionSelect_SpecialOps, specOpsMissionSetMissionId);
					break;
				case "SpecialEventMissionSelect":
					// Holds the set's first mission id, or null when the set is missing or empty.
					string missionSetId = null;
					MissionSetDef specialEventMissionSet = MissionManager.FindMissionSetDef(ctaData);
					if (specialEventMissionSet == null) {
						Core.Logger.LogWarning(LOG_CATEGORY, "CTA action: MissionSetDef with id: " + ctaData + " could not be found.");
					} else if (specialEventMissionSet.MissionIds != null && specialEventMissionSet.MissionIds.Length > 0) {
						missionSetId = specialEventMissionSet.MissionIds[0];
					}
					OnExitButtonClick();
					DeepLinkManager.FollowLink(DeepLinkManager.Categories.MissionSelect_SpecialEvent, missionSetId);
					break;
				default:
					Core.Logger.LogWarning(LOG_CATEGORY, "CTA action: "+ctaAction+ " is not handled.");
					break;
			}
		}

		private void OnExitButtonClick() {
			// Returns when the popup is no longer active, so repeated clicks or a late CTA cannot
			// complete the state twice or rerun the completion action.
			if (!popup.Active) {
				return;
			}

			OverlayUI.EnableGraphicRaycasters(true);
			Complete();

			if (CompleteCallback != null) {
				// Cleared before the call so the action runs only once.
				Action handler = CompleteCallback;
				CompleteCallback = null;
				handler();
			}
		}

		protected override void OnPopupHidden(Popup popup) {
			base.OnPopupHidden(popup);

			if (onExitButtonClicked != null) {
				onExitButtonClicked(this);
			}
		}
	}
}
