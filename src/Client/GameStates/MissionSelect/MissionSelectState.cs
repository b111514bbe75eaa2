/*
 * Runs the mission select screen as a game state. After base initialization it waits 0.2 seconds,
 * then picks how to initialize the UI from stateData: a last played mission id wins; otherwise a
 * mission type, with an optional mission id and popDialogImmediately flag; otherwise Normal
 * missions. OnEnter hooks the back button and the ESC key to OnClickBack, and OnExit unhooks both.
 * Selecting a mission drops the ESC hook while the popup is open, and the popup's callbacks
 * restore it.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.Events;

using Poker.Client.Audio;
using Poker.Client.FTUE;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;

using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

using Core;

namespace Poker.Client.GameStates.MissionSelect
{
	public class MissionSelectState : GameState<MissionSelectUI>
	{
		public const string LOC_CATEGORY = "Mission Select State";

		public MissionSelectState(GameStateController targetObject, Hashtable stateData) : base(targetObject, stateData)
		{
		}

		public override void OnInitialize(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnInitialize(lastStateName, lastStateData, stateMachine);

			DelayedCallController.DelayCall(.2f, OnInitializeComplete);
		}

		protected override void OnInitializeComplete()
		{
			if (ValidateStateDataEntry(new StateDataValidator("lastPlayedMissionId", typeof(string))))
			{
				string lastPlayedMissionId = stateData["lastPlayedMissionId"] as string;
				// A returning player lands on the Normal set, focused on the mission just played,
				// with no dialog.
				ui.Init(MissionManager.FindMissionDef(lastPlayedMissionId), MissionSetDef.MissionSetTypes.Normal, null, false);
			}
			else if (ValidateStateDataEntry(new StateDataValidator("missionType", typeof(MissionSetDef.MissionSetTypes))))
			{
				if (ValidateStateDataEntry(new StateDataValidator("missionId", typeof(string))))
				{
					// A missing popDialogImmediately entry counts as false.
					bool popDialogImmediately = stateData.ContainsKey("popDialogImmediately") ? (bool)stateData["popDialogImmediately"] : false;
					ui.Init(null, (MissionSetDef.MissionSetTypes)(int)stateData["missionType"], (string)stateData["missionId"], popDialogImmediately);
				}
				else
				{
					ui.Init(null, (MissionSetDef.MissionSetTypes)(int)stateData["missionType"], null, false);
				}
			}
			else
			{
				ui.Init(null, MissionSetDef.MissionSetTypes.Normal, null, false);
			}

			// The base completion runs only after the UI has been initialized.
			base.OnInitializeComplete();
		}

		public override void OnEnter(string lastStateName, Hashtable lastStateData, StateMachine<GameStateController> stateMachine)
		{
			base.OnEnter(lastStateName, lastStateData, stateMachine);
			
			TargetObject.PlayMusic();
			TargetObject.Overlay.ShowNavigationAndHUD();

			//update our ui:
			ui.BackClicked += OnClickBack;
			ESCKeyHandler.AddListener(OnClickBack);
		}

		public override void OnExit()
		{
			base.OnExit();
			ESCKeyHandler.RemoveListener(OnClickBack);
			ui.BackClicked -= OnClickBack;
		}

		protected override void OnVisible()
		{
			base.OnVisible();
			ui.OnVisible();
		}

		public void SelectMission(MissionDef missionDef, bool animatePopupIntro)
		{
			// Without this, ESC while the popup is open would also leave the screen.
			ESCKeyHandler.RemoveListener(OnClickBack);
			
			//go inspect the mission first:
			TargetObject.ShowMissionSelectPopup(missionDef.Id, animatePopupIntro, MissionSelectPopupCancelClicked, MissionSelectPopupCancelClicked);
		}

		public bool MissionSelectPopupCancelClicked(string missionId)
		{
			// Removing first keeps the listener from being registered twice.
			ESCKeyHandler.RemoveListener(OnClickBack);
			ESCKeyHandler.AddListener(OnClickBack);

			return true;
		}

		public void OnClickBack()
		{
			// Back is ignored while state exits are blocked or while the UI has its back button
			// disabled.
			if (!ESCKeyHandler.CanExitState || !ui.BackButtonInteractable)
				return;

			// Unhooked before leaving so repeated presses during the transition do nothing.
			ESCKeyHandler.RemoveListener(OnClickBack);
			TargetObject.ReturnToLandingPage();
		}

		public override string GetUIPath()
		{
			return "UI/MissionSelectUI";
		}

		/// <summary>
		/// Loading this state shows the simple loader instead of the loading doors and loads no
		/// audio up front.
		/// </summary>
		public override bool ShowLoadingDoors
		{
			get { return false; }
		}

		public override bool ShowSimpleLoader
		{
			get { return true; }
		}

		public override AudioDef.LoadPreferences AudioLoadPreference
		{
			get { return AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get { return false; }
		}

		/// <summary>
		/// True marks this state as handling data refresh itself.
		/// </summary>
		public override bool HandlesDataRefresh
		{
			get { return true; }
		}

		public override bool ShouldFlushGameEventsOnVisible
		{
			get { return true; }
		}
	}
}
