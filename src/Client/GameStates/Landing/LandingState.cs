using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;
using Poker.Client.Managers;
using Poker.Client.API;
using Poker.Client.FTUE;
using Poker.Client.Analytics;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Social;
using Poker.Client.GameStates.Store;
using Core;
using PlayerModel = Poker.Shared.DataModel.PlayerModel;
#if UNITY_IOS
using UnityEngine.iOS;
#endif

namespace Poker.Client.GameStates.Landing
{
	public class LandingState : GameState<LandingUI> 
	{
		public LandingState (GameStateController targetObject, Hashtable stateData = null) : base (targetObject, stateData) {}
		static bool motdShownThisSession = false;//this controls if we show a MOTD at all

		bool motdPopupQueued;
		static long lastDailyRewardsPopTimestamp;
		
		#region implemented abstract members of State<GameStateController>
		public override void OnInitialize (string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine)
		{
			if (TryShowDailyRewards())
			{
				return;
			}
			
			base.OnInitialize (lastStateName, lastStateData, stateMachine);

			//add a sliver of a delay
			DelayedCallController.DelayCall (0.1f, () => {
				OnInitializeComplete();
			});
			
			TargetObject.Overlay.ShowNavigationAndHUD();
		}

		bool TryShowDailyRewards()
		{
			//no daily rewards during FTUE
			if (ShouldShowEnterMissionSelectFTUE)
			{
				return false;
			}

			bool shouldPop = false;

			if (lastDailyRewardsPopTimestamp > 0 && DateUtils.GetTimestamp() - lastDailyRewardsPopTimestamp < 14400) //secs in 4 hours
			{
				shouldPop = false;
			}
			else if (PlayerPrefs.HasKey("DailyReward.LastCheckIn"))
			{
				string timestamp = PlayerPrefs.GetString("DailyReward.LastCheckIn");
				System.DateTime lastCheckIn = DateUtils.FromTimestamp(timestamp);
				
				if (System.DateTime.Now.Date != lastCheckIn.Date)
				{
					shouldPop = true;
				}
			}
			else //our first session!
			{
				shouldPop = true;
			}

			if (shouldPop)
			{
				TargetObject.StateMachine.ChangeState (new DailyRewardState (GameStateController.Instance, null));
				lastDailyRewardsPopTimestamp = DateUtils.GetTimestamp();
			}

			return shouldPop;
		}

		protected override void LoadUI()
		{
			base.LoadUI();
			ui.UpdateAlerts();
			MessageManager.RefreshMessages(OnRefreshMessagesComplete, true);
		}

		protected override void OnVisible()
		{
			base.OnVisible();
			ui.OnVisible();
		}
		
		void OnRefreshMessagesComplete(bool success)
		{
			AlertCountManager.SetAlertCount("social_alert_key_mail", MessageManager.UnreadMessageCount);
			OverlayUI.Instance.UpdateSocialAlerts();
		}
		
		public override void OnEnter (string lastStateName, Hashtable lastStateData, Core.StateMachine<GameStateController> stateMachine) 
		{
			base.OnEnter (lastStateName, lastStateData, stateMachine);
			
			TargetObject.PlayMusic ();//this sucks but is prob necessary
			
			ProcessFTUEStep();
			
			if (FTUEManager.FTUEEventComplete("FTUE_RETURN_HOME_FROM_MANAGE")) //we don't want to prompt them randomly with notif stuff after the first mission
			{
				NotificationSettingsAPI.Instance.ValidateRemoteNotificationPermissions(null);
			}
			
			if (!ShouldShowEnterMissionSelectFTUE)
			{
				ESCKeyHandler.AddListener(OnESCKeyTapped);
			}
			
			TimerUtils.Record("LandingState:OnTasksCompleted");
		}
		
		void OnESCKeyTapped()
		{
			if (!ESCKeyHandler.CanExitState)
			{
				return;
			}

			OverlayUI.Instance.ShowSimpleNotif2BtnPopup(
				Localization.Get("quit_confirmation"),
				Localization.Get("continue"),
				Localization.Get("quit"),
				OnQuitCancel,
				OnQuitConfirm,
				null,
				OnQuitCancel);
		}
		
		void OnQuitCancel(BasePopupState popupState)
		{
			//nothing to do really
		}
		
		void OnQuitConfirm(BasePopupState popupState)
		{
			Application.Quit();
		}
		
		void ProcessFTUEStep()
		{
			if (ShouldShowEnterMissionSelectFTUE)
			{
				ui.ShowEnterMissionSelectFTUE();
			}
			else if(FTUEManager.CheckEvent("SKIP_MOTD_FIRST_PLAY"))
			{
				FTUEManager.MarkFTUEEventComplete("SKIP_MOTD_FIRST_PLAY");
			}
			else if (PlayerModel.Instance.AutopopStarterPack)
			{
				DelayedCallController.DelayCall (0.2f, AutopopStarterPack);
			}
			else if (!motdShownThisSession)
			{
				motdPopupQueued = true;
				DelayedCallController.DelayCall (0.5f, TryShowMOTDPopup);
			}

			motdShownThisSession = true;
		}

		void AutopopStarterPack()
		{
			if (!RuntimeManager.IsFeatureEnabled ("starterPacks"))
			{
				return;
			}
			
			LocalActionTracker.TrackAction ("starter_pack_autopopped", ServerTimestampManager.Now);
			OverlayUI.Instance.ShowStarterPackPopup ();
		}
		
		public bool ShouldShowEnterMissionSelectFTUE
		{
			//if we have completed exiting, but have not yet entered for the first time
			get{ return FTUEManager.CheckEvent("FTUE_ENTER_MISSION_SELECT_FROM_MANAGE") && !FTUEManager.CheckEvent("MANAGE"); }
		}
		
		void TryShowMOTDPopup()
		{
			if(motdPopupQueued)
			{
				if (MOTDManager.IsNewSession)//this is a new session, so this is our app.store.msg
				{
					MOTDManager.IsNewSession = false;//once a MOTD has been queued in this session, we want to stick with what we've got
					
					int validMsgCount = MOTDManager.GetValidMOTDList(false).Count;
					
					if (validMsgCount > 0)
					{
						ShowMOTDPopup();
					}
				}
				else
				{
					StorageAPI.Instance.UpdateLastPlayedTimestamp();
				}
			}

			motdPopupQueued = false;
		}
		
		public void ShowLeaderboard()
		{
			ESCKeyHandler.RemoveListener(OnESCKeyTapped);
			
			TargetObject.StateMachine.PushState (new Leaderboard.LeaderboardState(TargetObject, null));
			GameEventTracker.RecordGameEventImmediate("gameplay.landingui.leaderboard", "player level", PlayerModel.Instance.Level.ToString());
		}
		
		public void ShowMOTDPopup(bool shouldCountViews = true, bool shouldIgnoreCooldown = false)
		{
			GameStateController.Instance.ShowMOTD (shouldCountViews, shouldIgnoreCooldown);
			GameEventTracker.RecordGameEventImmediate("gameplay.landingui.news", "player level", PlayerModel.Instance.Level.ToString());
		}

		public void ShowDailyRewardPopup()
		{
			ESCKeyHandler.RemoveListener(OnESCKeyTapped);
			
			GameStateController.Instance.StateMachine.PushState(new DailyRewardState(GameStateController.Instance,  null));
			GameEventTracker.RecordGameEventImmediate("gameplay.landingui.daily reward", "player level", PlayerModel.Instance.Level.ToString());
		}
		
		public void ShowInbox()
		{
			ESCKeyHandler.RemoveListener(OnESCKeyTapped);

			GameStateController.Instance.ShowInbox(InboxUI.Filters.Default, false);
			GameEventTracker.RecordGameEventImmediate("gameplay.landingui.inbox", "player level", PlayerModel.Instance.Level.ToString());
		}
		
		public void ShowPlatformPopup()
		{
			ESCKeyHandler.RemoveListener(OnESCKeyTapped);

			TargetObject.Overlay.PopupStateMachine.PushState(new Poker.Client.UI.GooglePlayPlatformPopupState(TargetObject.Overlay, OnNavigatorContinue, null));
		}
		
		public void OnMissionsClicked()
		{
			ESCKeyHandler.RemoveListener(OnESCKeyTapped);

			TargetObject.ShowMissionSelect((string)null);
			GameEventTracker.RecordGameEventImmediate("gameplay.landingui.mission", "player level", PlayerModel.Instance.Level.ToString());
		}
		
		public void OnPvPClicked()
		{
			ESCKeyHandler.RemoveListener(OnESCKeyTapped);

			bool companyCostsValidated = TargetObject.ValidatePlayerCompanyCosts();
			
			if (companyCostsValidated && TargetObject.ValidatePlayerInventoryCount(OnNavigatorContinue))
			{
				TargetObject.EnterPvPPregame();
			}
			GameEventTracker.RecordGameEventImmediate("gameplay.landingui.invade", "player level", PlayerModel.Instance.Level.ToString());
		}

		public void OnNavigatorContinue()
		{
			ESCKeyHandler.AddListener(OnESCKeyTapped);
		}
		
		public void OnClickIncentivizedInvites()
		{
			ESCKeyHandler.RemoveListener(OnESCKeyTapped);

			GameStateController.Instance.StateMachine.PushState(new FriendInviteState(GameStateController.Instance, new Hashtable()));
			GameEventTracker.RecordGameEventImmediate("gameplay.landingui.incentivized invite", "player level", PlayerModel.Instance.Level.ToString());
		}
		
		public void OnChatClicked()
		{
			OverlayUI.Instance.ShowComingSoon();
		}
		
		public void OnStarterPackClicked()
		{
			TargetObject.ShowGemStore();
			GameEventTracker.RecordGameEventImmediate("gameplay.landingui.starter pack", "player level", PlayerModel.Instance.Level.ToString());
		}

		public override void OnExit () 
		{
			motdPopupQueued = false;
			
			ESCKeyHandler.RemoveListener(OnESCKeyTapped);
			base.OnExit ();
		}

		public override string GetUIPath () { return "UI/LandingUI"; }

		public override bool ShowLoadingDoors
		{
			get{ return false; }
		}
		
		public override bool ShowSimpleLoader
		{
			get{ return true; }
		}


		public override Poker.Client.Audio.AudioDef.LoadPreferences AudioLoadPreference
		{
			get{ return Poker.Client.Audio.AudioDef.LoadPreferences.None; }
		}

		public override bool ForceInternetConnectionCheck
		{
			get{ return false; }
		}

		public override bool HandlesDataRefresh
		{
			get{ return true; }
		}
		
		public override bool ShouldFlushGameEventsOnVisible
		{
			get{ return true; }
		}
		#endregion
	}
}
