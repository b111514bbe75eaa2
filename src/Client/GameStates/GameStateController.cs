/*
 * Boots the game's services and then owns all screen navigation. Start configures Unity runtime
 * settings and starts Helpshift, then initializes Facebook. Facebook's completion callback starts
 * GameSparks with a JSON descriptor, and GameSparks' callback enters the loading state. After
 * that, other code reaches the public Show/Begin methods through the static Instance; these push,
 * change or pop states on StateMachine and drive the lazily created OverlayUI. Battle entry runs
 * shared validation checks, then fills one BattleInfo kept in currentBattleData and hands that
 * table to later states, so the battle methods depend on running in order. Asynchronous steps are
 * chained through loading-door events using handlers that unsubscribe themselves.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using gs;
using Poker.Shared.DataModel;
using Poker.Client.UI;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.Managers;
using Poker.Client.Audio;
using Poker.Client.Analytics;
using Poker.Client.API;
using Core;
using Poker.Client.Platform;
using Poker.Client.Init;
using Poker.Client.GameStates.Loading;
using Poker.Client.GameStates.MissionSelect;
using Poker.Client.GameStates.PvPPregame;
using Poker.Client.GameStates.AlliedCommanderSelect;
using Poker.Client.GameStates.TeamSelect;
using Poker.Client.GameStates.Landing;
using Poker.Client.GameStates.Store;
using Poker.Client.GameStates.UnitManagement;
using Poker.Client.GameStates.Social;
using Poker.Client.GameStates.More;
using Poker.Client.GameStates.Gacha;
using Poker.Client.GameStates.Info;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Autoplay;
using Poker.Client.GameStates.PostGame;
using Environment = Core.Environment;
using Logger = Core.Logger;

namespace Poker.Client.GameStates
{
	/// <summary>
	/// A single scene-level MonoBehaviour; its public methods are reached through Instance once
	/// Start has run.
	/// </summary>
	public class GameStateController : MonoBehaviour 
	{
		private const string LOG_CATEGORY = "Game State Controller";
		
		/// <summary>
		/// PlayerPrefs key whose presence means a session event has already been sent on this
		/// device; SendSessionData writes it the first time.
		/// </summary>
		public const string PLAYER_PREF_INSTALL = "gamestatecontroller.install";
		
		/// <summary>
		/// Stays null until Start runs, so callers must not use it earlier; if several controllers
		/// start, the last one to run Start wins.
		/// </summary>
		public static GameStateController Instance = null;
		
		/// <summary>
		/// Never assigned in this class, so it must be set before the initialization callbacks
		/// change to the loading state.
		/// </summary>
		public GameStateMachine StateMachine;
		
		public enum SessionTypes
		{
			Install,
			Update,
			None
		}
		
		/// <summary>
		/// Start sets this to Install when PlatformComponent reports an install. OnApplicationPause
		/// clears it to None on resume while registeredInstall is false.
		/// </summary>
		[DoNotSerialize] public SessionTypes SessionType = SessionTypes.None;
		
		private OverlayUI overlay;
		private UnitInfo unitInfo;
		private Helpshift.HelpshiftSdk help;
		
		/// <summary>
		/// This one table instance is reused for every battle, and its "battleInfo" key is
		/// overwritten each time. States receive the table by reference, so later writes such as
		/// the allied commander are visible to them.
		/// </summary>
		private Hashtable currentBattleData = new Hashtable();
		/// <summary>
		/// Holds the battle being prepared. BeginBattle, ShowTeamSelect and OnStartBattle read it
		/// after an entry method has created it.
		/// </summary>
		private BattleInfo currentBattleInfo;
		
		private bool registeredInstall;
				
		/// <summary>
		/// Static, so it survives a re-created controller and limits the session event to one per
		/// app process.
		/// </summary>
		private static bool sessionSent = false;
		
		void Start() 
		{
			TimerUtils.Mark("InitalGameEntry");
			Instance = this;
			
			// Caps rendering at 45 frames per second for the whole app.
			Application.targetFrameRate = 45;
			
			LoggerConfig.Instance.UpdateCategoryMap();
			NetworkConnectivityCanvas.Init();

			// disable multitouch
			Input.multiTouchEnabled = false;
			
			// Time.timeScale is global and persists across scene loads, so it is reset to normal
			// speed here.
			Time.timeScale = 1.0f;
			
			// find out if we just installed/updated the app
			if (PlatformComponent.Instance.IsInstall)
			{
				SessionType = SessionTypes.Install;
			}
			
			Init.Android.Init();

			//Device Identifier
			string deviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
			Debug.Log("Device Unique Identifier:" + deviceUniqueIdentifier);
			
			//Init HelpShift
			help = Helpshift.HelpshiftSdk.getInstance();
			help.install();
			//Track HelpShift notifications
			help.getNotificationCount(true);
			
			//Init Facebook. Upon success, start networking the game.
			FB.Init(OnFbInitComplete, null);
		}
		
		/// <summary>
		/// Rebuilt every time it is read. The verbatim literal uses single quotes for readability.
		/// Placeholders are substituted first, and then every single quote becomes a double quote
		/// so the text is valid JSON before parsing.
		/// </summary>
		private Dictionary<string, object> initDescriptor
		{	
			get {
			    string jsonString = @"
				{
				'gameId'  : 'poker-heroes',
				'appId' : '[APP ID]',
				'version' : 2,
				'appVersion' : '[APP VERSION HERE]',
				'idfa' : '[ADVERTISING IDENTIFIER]',
				'analytics': { 'server': 'http://analytics.example/' },
				'platform' : 'mobile',
				'features': { 'offlineMode': { } },
				}";
			    
			    // Puts the client version and the Android identifier into the descriptor.
			    jsonString = jsonString.Replace("[APP VERSION HERE]", Environment.Instance.LatestClientVersion);
			    jsonString = jsonString.Replace("[ADVERTISING IDENTIFIER]", Environment.AndroidId);	
			    
			    // environment settings
			    jsonString = jsonString.Replace("[APP ID]", "YOUR_GAMESPARKS_APP_ID");
			    
			    // convert formatting from one-quote to two-quote
			    jsonString = jsonString.Replace('\'', '\"');
			    Debug.Log("GS Init JSON " + jsonString);
			    // Returns the parsed descriptor as a dictionary, which GS.Init receives in
			    // OnFbInitComplete.
			    Dictionary<string, object> table = gs.data.JSON.Parse<Dictionary<string, object>>(jsonString);
			    return table;
			}
		}
		
		/// <summary>
		/// Runs only after Facebook initialization finishes. Language setup happens before the
		/// backend starts, so it is in place when the loading state is entered from the GS.Init
		/// callback.
		/// </summary>
		public void OnFbInitComplete()
		{
			string lang = SwrveComponent.Instance.SDK.Language;
			LanguageSupport.Init(lang);
			GS.Init(initDescriptor, ()=>
			{					
				Loading.LoadingState state = new Loading.LoadingState(this);
				StateMachine.ChangeState(state);
			});
		}
		
		/// <summary>
		/// Records at most one session event per process. The session type depends on the
		/// PlayerPrefs key, not on SessionType. On the first call after a fresh install the key is
		/// missing, so the type is "IN" and the key is written; on every later launch the key
		/// exists and the type is "NONE".
		/// </summary>
		public void SendSessionData()
		{
			if (sessionSent == true)
			{
				return;
			}
			
			sessionSent = true;
			
			// find out if we just installed/updated the app
			string sessionType = "NONE";
			if(PlayerPrefs.HasKey(PLAYER_PREF_INSTALL) == false)
			{
				sessionType = "IN";
				PlayerPrefs.SetString(PLAYER_PREF_INSTALL, "installed");
			}
			else
			{
				sessionType = "NONE";
			}
			// The event's payload holds the session type, the lower-cased language code, the
			// notification token, the backend client id when one is present, and the advertising
			// id.
			GameEvent gameEvent = GameEventTracker.RecordGameEvent("SESSION_DATA");
			gameEvent.AddPayload("session_type", sessionType);
			gameEvent.AddPayload("loc", LanguageSupport.ActualLanguageCode.ToLower());
			gameEvent.AddPayload("token_id", GameSparksNotificationSettingsAPI.GetNotificationToken());
			
			// Note: This may be empty for the first session sent after install.
			if(!string.IsNullOrEmpty(GS.Api.ClientId))
				gameEvent.AddPayload("backend_id", GS.Api.ClientId);
			gameEvent.AddPayload("advertiser_id", Environment.GoogleAdvertisingId);

			Debug.Log("Sending Session Data");
		}
		
		/// <summary>
		/// Unity calls this with true when the app is paused and false when it resumes.
		/// </summary>
		public void OnApplicationPause(bool pauseStatus)
		{
					
			if(pauseStatus == false) // app resuming...
			{			
				if(registeredInstall == false)
					SessionType = SessionTypes.None;
				
				Debug.Log("Application resuming......");
			}
			else
			{
				Debug.Log("Application pausing......");
			}
		}
		
		/// <summary>
		/// Returns the model's inventory check. On failure it shows the over-capacity navigator,
		/// passing the optional continue callback, so callers must stop their action when this
		/// returns false.
		/// </summary>
		public bool ValidatePlayerInventoryCount(System.Action onNavigatorContinue = null)
		{		
			bool valid = PlayerModel.Instance.ValidateInventoryCount();
			
			if(!valid)
			{
				overlay.ShowNavigator(NavigatorPopup.NavigatorTypes.OverCapacity, onNavigatorContinue);
			}
			
			return valid;
		}
		
		/// <summary>
		/// On failure the popup's single button opens unit management in selector mode, so the
		/// player can edit teams whose cost is too high.
		/// </summary>
		public bool ValidatePlayerCompanyCosts()
		{		
			bool valid = PlayerModel.Instance.ValidateAllCompanyCosts();
			
			if(!valid)
			{
				overlay.ShowSimpleNotif1BtnPopup( Localization.Get("company_cost_over"),
					Localization.Get("company_cost_over_edit"), 
					OnShowUnitManagement);
			}
			
			return valid;
		}
		
		/// <summary>
		/// Idempotent; the handlers are subscribed only on the first creation. HideAll leaves the
		/// overlay invisible until a state shows it. Methods that use the overlay field directly
		/// rather than the Overlay property depend on this having already run.
		/// </summary>
		private void CreateOverlay()
		{
			if(overlay != null)
			{
				return;
			}
			
			overlay = ObjectManager.Instantiate(Resources.Load("UI/OverlayUI") as GameObject).GetComponent<OverlayUI>();
			overlay.Init();
			overlay.HomeClicked += OnClickHome;
			overlay.ManageClicked += OnShowUnitManagement;
			overlay.StoreClicked += OnClickStore;
			overlay.RecruitClicked += OnClickRecruit;
			overlay.SocialClicked += OnClickSocial;
			overlay.SettingsClicked += OnShowSettings;
			overlay.HideAll();
		}
		
		private void OnClickHome()
		{
			ReturnToLandingPage();
		}
		
		/// <summary>
		/// Does nothing if the landing state is already current, which avoids re-entering it.
		/// </summary>
		public void ReturnToLandingPage()
		{
			// Non-popping navigation should always use ChangeState instead
			if( !(StateMachine.CurrentState is LandingState) )
			{				
				overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Home);
				StateMachine.ChangeState(new LandingState(this), true);
			}
		}

		/// <summary>
		/// If the profile-setup tutorial event is pending, that popup is shown instead. Its
		/// completion callback calls this method again, so the state checks run a second time once
		/// setup is done.
		/// </summary>
		public void EnterPvPPregame()
		{
			// Non-popping navigation should always use ChangeState instead
			if( !(StateMachine.CurrentState is PvPPregameState) )
			{
				if(FTUEManager.CheckEvent("SHOW_PROFILE_SETUP"))
				{
					this.Overlay.PopupStateMachine.PushState(
						new FTUEProfileSetupState(this.Overlay,
                       new Hashtable {{"completeCallback", new Action(this.EnterPvPPregame) }
					} ));
				}
				else
				{
				overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Home);
				StateMachine.PushState(new PvPPregameState(this));
				}
			}
		}

		/// <summary>
		/// Refuses to stack another mission flow on top of mission select, allied commander select
		/// or team select. The profile-setup gate works as in EnterPvPPregame, and its callback
		/// retries with the same mission id.
		/// </summary>
		public void ShowMissionSelect(string lastPlayedMissionId)
		{
			// Non-popping navigation should always use ChangeState instead
			// Note: States always pop just fine by themselves
			if( !(StateMachine.CurrentState is MissionSelectState) &&
				!(StateMachine.CurrentState is AlliedCommanderSelectState) &&
				!(StateMachine.CurrentState is TeamSelectState) )
			{
				if(FTUEManager.CheckEvent("SHOW_PROFILE_SETUP"))
				{
					Action completeCallback = null;
					completeCallback = () => 
					{
						ShowMissionSelect(lastPlayedMissionId);
					};
					this.Overlay.PopupStateMachine.PushState(
						new FTUEProfileSetupState(this.Overlay,
								   new Hashtable { { "completeCallback", completeCallback} }));
		
				}
				else
				{
					overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Home);
					
					// The mission select state receives only the last played mission id under
					// "lastPlayedMissionId".
					StateMachine.PushState(new MissionSelectState(this, new Hashtable(){{"lastPlayedMissionId", lastPlayedMissionId}}));
				}
			}
		}
		
		/// <summary>
		/// Uses the same guards as the other overload but passes mission type, mission id and the
		/// immediate-dialog flag to the state.
		/// </summary>
		public void ShowMissionSelect(MissionSetDef.MissionSetTypes missionType, string missionId = null, bool popDialogImmediately = false)
		{
			// Non-popping navigation should always use ChangeState instead
			// Note: States always pop just fine by themselves
			if( !(StateMachine.CurrentState is MissionSelectState) &&
				!(StateMachine.CurrentState is AlliedCommanderSelectState) &&
				!(StateMachine.CurrentState is TeamSelectState) )
			{
				if(FTUEManager.CheckEvent("SHOW_PROFILE_SETUP"))
				{
					Action completeCallback = null;
					completeCallback = () => 
					{
						ShowMissionSelect(missionType);
					};
					this.Overlay.PopupStateMachine.PushState(
						new FTUEProfileSetupState(this.Overlay,
								   new Hashtable { { "completeCallback", completeCallback} }));
		
				}
				else
				{
					overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Home);
							
					StateMachine.PushState(new MissionSelectState(this, 
						new Hashtable()
							{
							{"missionType", missionType},
							{"missionId", missionId},
							{"popDialogImmediately", popDialogImmediately }
							}));
				}
			}
		}
		
		// Note: This should not be used for missions that grant points (such as BOUNTY)
		public void ShowMissionSelectPopup(string missionId, bool animateIntro, MissionSelectPopupState.MissionSelectCallback cancelCallback, MissionSelectPopupState.MissionSelectCallback missionStartFailedCallback)
		{
			// Play goes to ShowAlliedCommanderSelect and autoplay goes to BeginAutoplay. Both take
			// a mission id and return whether the start passed validation; the caller supplies the
			// cancel and start-failure callbacks.
			overlay.PopupStateMachine.PushState(new MissionSelectPopupState(overlay, 
				new Hashtable()
					{
					{"missionId", missionId},
					{"playCallback", new MissionSelectPopupState.MissionSelectCallback(ShowAlliedCommanderSelect)},
					{"autoplayCallback", new MissionSelectPopupState.MissionSelectCallback(BeginAutoplay)},
					{"cancelCallback", cancelCallback},
					{"missionStartFailedCallback", missionStartFailedCallback },
					{"animateIntro", animateIntro }
					}));
		}
		
		/// <summary>
		/// The checks short-circuit, so only the first failing check shows its popup. For example,
		/// with an autoplay cost of 12 and a max energy of 10, only the max-energy popup appears.
		/// The return value covers only these checks; the availability branch below still returns
		/// true.
		/// </summary>
		public bool BeginAutoplay(string missionId)
		{
			if(!ValidateMissionMaxEnergyCost(missionId, true) ||
				!ValidateMissionEnergyCost(missionId, true) ||
				!ValidatePlayerCompanyCosts() || !ValidatePlayerInventoryCount())
			{				
				return false;
			}
			
			MissionDef missionDef = MissionManager.FindMissionDef(missionId);
			currentBattleInfo = new BattleInfo();
			currentBattleInfo.MissionId = missionId;
			currentBattleData[ "battleInfo" ] = currentBattleInfo;
			
			// determine if there are any active mission set multipliers (this should probably go inside of backend data?)
			string missionSetId = missionDef.MissionSetId;
			// A non-null event that is not available means the mission set's window has closed, so
			// a popup is shown instead of starting the battle.
			CalendarEventDef eventDef = Poker.Shared.Managers.CalendarEventManager.GetMissionAvailabilityEvent(missionSetId);
			
			if(eventDef != null && !eventDef.IsAvailable)
			{
				Overlay.ShowSimpleNotif1BtnPopup( Localization.Get("mission_no_longer_available"),
					Localization.Get("ok"), 
					OnMissionAvailabilityEnded);
			}
			else
			{				
				currentBattleInfo.CoinBonusMultiplier = CalendarEventManager.GetActiveMissionSetCoinMultiplier(missionSetId);
				// Each multiplier is raised to at least 1, so the reward is never reduced: 0.5
				// becomes 1, while 2 stays 2.
				currentBattleInfo.CoinBonusMultiplier = Mathf.Max(currentBattleInfo.CoinBonusMultiplier, 1f);
				currentBattleInfo.XPYieldBonusMultiplier = CalendarEventManager.GetActiveMissionSetXPMultiplier(missionSetId);
				currentBattleInfo.XPYieldBonusMultiplier = Mathf.Max(currentBattleInfo.XPYieldBonusMultiplier, 1f);

				// block input
				OverlayUI.EnableAllGraphicRaycasters(false);
				// The handler is subscribed before the doors are shown so the shown event cannot
				// be missed.
				overlay.LoadingPanelShown += OnLoaderShownForAutoplay;
				overlay.ShowLoadingDoors(false);
				
				// track game event, which tells Swrve data
				// below fields are needed for deserialization into the base server.
				GameEvent gameEvent = GameEventTracker.RecordGameEvent("ROUND_START"); // rs
				gameEvent.AddPayload("level_cd", PlayerModel.Instance.Level.ToString()); // l
				// The room id is prefixed with "autoplay:", so mission "m1" is reported as
				// "autoplay:m1".
				gameEvent.AddPayload("room_id", "autoplay:" + missionId);
			}
			return true;
		}
		
		/// <summary>
		/// Unsubscribes first, so a later door close does not start a second autobattle.
		/// </summary>
		void OnLoaderShownForAutoplay()
		{
			overlay.LoadingPanelShown -= OnLoaderShownForAutoplay;
			// Reads the BattleInfo back from the shared table, which BeginAutoplay has just
			// filled.
			BattleAPI.Instance.PlayAutobattle(currentBattleData["battleInfo"] as BattleInfo, OnAutoplaySuccess, OnAutoplayFailure);
		}
		
		void OnAutoplaySuccess(BattleResultVO result)
		{
			// Replaces the current state with the autoplay result screen, passing the result under
			// "battleResultVO".
			StateMachine.ChangeState(new AutoplayState(this, 
				new Hashtable()
				{
					{"battleResultVO", result}
				}));
		}
		
		/// <summary>
		/// Re-enables input at once, then opens the doors. The failure popup waits until the doors
		/// are hidden so it is not covered. The handler removes itself so it fires only once.
		/// </summary>
		void OnAutoplayFailure(string result)
		{
			System.Action loadingPanelHidden = null;
			OverlayUI.EnableAllGraphicRaycasters(true);
			
			loadingPanelHidden = ()=>{
				overlay.LoadingPanelHidden -= loadingPanelHidden;
				
				switch(result)
				{
					case "insufficient-energy":
						Overlay.PopupStateMachine.PushState(new InsufficientEnergyPopupState(PlayerModel.EnergyTypes.PvE, Overlay, null));
						break;
					default:
						// Any other failure code is shown to the player inside the localized
						// request-failed message.
						overlay.ShowSimpleNotif1BtnPopup(Localization.Get("request_failed_error", new StringList(){result}),
						Localization.Get("ok"),
						null);
						break;
				}
			};
				
			overlay.LoadingPanelHidden += loadingPanelHidden;
			overlay.HideLoadingDoors();
			
		}
		
		/// <summary>
		/// Switches to the results screen for both story and versus battles, passing the results
		/// and the isPvP flag.
		/// </summary>
		public void ShowPostGameState(BattleResultVO results, bool isPvP)
		{
			StateMachine.ChangeState(new PostGameState(this, 
				new Hashtable()
				{
					{"results", results},
					{"isPvP", isPvP }
				}));
		}
		
		/// <summary>
		/// Uses the manual-play energy rule in both energy checks. On success it starts a fresh
		/// non-versus BattleInfo. If the enable_allies requirement is met, it pushes the allied
		/// commander screen with the shared table; otherwise it goes straight to BeginBattle.
		/// </summary>
		public bool ShowAlliedCommanderSelect(string missionId)
		{
			if(!ValidateMissionMaxEnergyCost(missionId, false) ||
				!ValidateMissionEnergyCost(missionId, false) ||
				!ValidatePlayerCompanyCosts() ||
				!ValidatePlayerInventoryCount())
			{				
				return false;
			}
			
			currentBattleInfo = new BattleInfo();
			currentBattleInfo.MissionId = missionId;
			currentBattleInfo.IsPvP = false;
			currentBattleData[ "battleInfo" ] = currentBattleInfo;
			
			if(PlayerRequirementManager.CheckRequirement("enable_allies", false) == true)
				StateMachine.PushState(new AlliedCommanderSelectState(this, currentBattleData));
			else
				BeginBattle();
			
			return true;
		}
		
		/// <summary>
		/// The cost is the autoplay cost for autoplay; otherwise it is the replay cost for a
		/// completed mission and the first-time cost for an uncompleted one. The cost is compared
		/// with the maximum energy, so a failure means the player could never afford it: a cost of
		/// 12 against a maximum of 10 fails even with a full bar.
		/// </summary>
		bool ValidateMissionMaxEnergyCost(string missionId, bool autoplay)
		{
			MissionDef missionDef = MissionManager.FindMissionDef(missionId);
			
			int energyCost = 0;
			
			if(autoplay)
			{
				energyCost = missionDef.AutoplayEnergyCost;
			}
			else
			{
				// Completion status decides which of the two manual costs applies.
				energyCost = PlayerModel.Instance.IsMissionComplete(missionId) ? missionDef.ReplayEnergyCost : missionDef.EnergyCost;
			}
			
			if(energyCost > PlayerModel.Instance.MaxEnergy)
			{
				this.Overlay.PopupStateMachine.PushState(new InsufficientMaxEnergyPopupState(this.Overlay, null));
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Uses the same cost rule as ValidateMissionMaxEnergyCost but compares against current
		/// energy. For example, a cost of 6 with 5 energy shows the insufficient-energy popup.
		/// </summary>
		bool ValidateMissionEnergyCost(string missionId, bool autoplay)
		{
			MissionDef missionDef = MissionManager.FindMissionDef(missionId);
			
			int energyCost = 0;
			
			if(autoplay)
			{
				energyCost = missionDef.AutoplayEnergyCost;
			}
			else
			{
				energyCost = PlayerModel.Instance.IsMissionComplete(missionId) ? missionDef.ReplayEnergyCost : missionDef.EnergyCost;
			}
			
			if(energyCost > PlayerModel.Instance.IntEnergy)
			{
				this.Overlay.PopupStateMachine.PushState(new InsufficientEnergyPopupState(PlayerModel.EnergyTypes.PvE, Overlay, null));
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Does nothing if no battle is being prepared. Otherwise it records the chosen commander
		/// on the shared BattleInfo and pushes team select with the same table.
		/// </summary>
		public void ShowTeamSelect(AlliedCommander alliedCommander)
		{
			// If we failed to start the game for some reason, just stop applying commander...
			if(currentBattleData == null || currentBattleInfo == null)
				return;
			
			currentBattleInfo.AlliedCommander = alliedCommander;
			StateMachine.PushState(new TeamSelectState(this, currentBattleData));
		}
		
		/// <summary>
		/// Requires currentBattleInfo to hold a mission id from ShowAlliedCommanderSelect. The
		/// multipliers are stored as returned, without the minimum of 1 that BeginAutoplay applies.
		/// </summary>
		public void BeginBattle()
		{
			// determine if there are any active mission set multipliers (this should probably go inside of backend data?)
			MissionDef missionDef = MissionManager.FindMissionDef(currentBattleInfo.MissionId);
			string missionSetId = missionDef.MissionSetId;
			CalendarEventDef eventDef = Poker.Shared.Managers.CalendarEventManager.GetMissionAvailabilityEvent(missionSetId);
			
			if(eventDef != null && !eventDef.IsAvailable)
			{
				Overlay.ShowSimpleNotif1BtnPopup( Localization.Get("mission_no_longer_available"),
					Localization.Get("ok"), 
					OnMissionAvailabilityEnded);
			}
			else
			{				
				currentBattleInfo.CoinBonusMultiplier = CalendarEventManager.GetActiveMissionSetCoinMultiplier(missionSetId);
				currentBattleInfo.XPYieldBonusMultiplier = CalendarEventManager.GetActiveMissionSetXPMultiplier(missionSetId);
				
				// Energy is spent only after this availability check passes.
				OnStartBattle();
			}
		}
		
		/// <summary>
		/// Tutorial battles skip every validation and the energy spend, and replace the current
		/// state with the battle directly.
		/// </summary>
		public void BeginFTUEBattle(string missionId)
		{
			currentBattleInfo = new BattleInfo();
			currentBattleInfo.MissionId = missionId;
			currentBattleInfo.IsPvP = false;
			currentBattleData[ "battleInfo" ] = currentBattleInfo;
			
			StateMachine.ChangeState(new BattleState(this, currentBattleData), true);
		}
		
		/// <summary>
		/// Versus battles also skip the energy checks here. Battle errors are left to BattleState.
		/// </summary>
		public void BeginPvPBattle(string missionId, PlayerProfile opponentProfile)
		{
			currentBattleInfo = new BattleInfo();
			currentBattleInfo.MissionId = missionId;
			currentBattleInfo.IsPvP = true;
			currentBattleInfo.PvPOpponentProfile = opponentProfile;
			currentBattleData[ "battleInfo" ] = currentBattleInfo;
			
			StateMachine.ChangeState(new BattleState(this, currentBattleData), true); // for now, this state handles error handling, etc..
		}
		
		/// <summary>
		/// Leaves the current state when the mission set is no longer available.
		/// </summary>
		void OnMissionAvailabilityEnded(BasePopupState popupState)
		{
			StateMachine.PopState();
		}
		
		/// <summary>
		/// Runs after the server accepts the energy spend. It restores input and replaces the
		/// current state with the battle, using the shared table.
		/// </summary>
		void OnSpendEnergySuccess(JSONObject response)
		{
			OverlayUI.EnableAllGraphicRaycasters(true);
			StateMachine.ChangeState(new BattleState(this, currentBattleData), true);
		}
		
		/// <summary>
		/// Waits until the doors are hidden, then restores input. Only "insufficient-energy" shows
		/// a popup; "GLOBAL_AUTH" and any other code show nothing here.
		/// </summary>
		void OnSpendEnergyFailure(string response)
		{
			System.Action onDoorsOpen = null;
			onDoorsOpen = () =>
			{
				GameStates.Overlay.OverlayUI.Instance.LoadingPanelHidden -= onDoorsOpen;
				OverlayUI.EnableAllGraphicRaycasters(true);
				switch(response)
				{
					case "insufficient-energy":
						this.Overlay.PopupStateMachine.PushState(new InsufficientEnergyPopupState(PlayerModel.EnergyTypes.PvE, Overlay, null));
						break;
					case "GLOBAL_AUTH":
						// Silently fail out - The player failed global auth, and should be handled by the global error handler
						break;
					default:
						break;
				}
			};
			
			GameStates.Overlay.OverlayUI.Instance.LoadingPanelHidden += onDoorsOpen;
			GameStates.Overlay.OverlayUI.Instance.HideLoadingDoors();
		}
		/// <summary>
		/// Blocks input and closes the doors. Once they are shown, the handler unsubscribes and
		/// asks the model to spend the manual-play cost; success or failure continues in the two
		/// handlers above.
		/// </summary>
		void OnStartBattle()
		{
			System.Action onDoorsClosed = null;
			OverlayUI.EnableAllGraphicRaycasters(false);
			onDoorsClosed = () =>
			{
				GameStates.Overlay.OverlayUI.Instance.LoadingPanelShown -= onDoorsClosed;
				
				MissionDef missionDef = MissionManager.FindMissionDef(currentBattleInfo.MissionId);
				// Recomputes the cost with the same replay-or-first-time rule the validation used,
				// so the amount spent matches the amount checked.
				int energyCost = PlayerModel.Instance.IsMissionComplete(currentBattleInfo.MissionId) ? missionDef.ReplayEnergyCost : missionDef.EnergyCost;

				PlayerModel.Instance.SpendEnergy(PlayerModel.EnergyTypes.PvE,
					energyCost,
					OnSpendEnergySuccess,
					OnSpendEnergyFailure);
			};
			
			GameStates.Overlay.OverlayUI.Instance.LoadingPanelShown += onDoorsClosed;
			GameStates.Overlay.OverlayUI.Instance.ShowLoadingDoors(true);
		}
		
		/// <summary>
		/// If unit management is already current, it returns to its selector in place instead of
		/// pushing a duplicate state.
		/// </summary>
		public void ShowUnitManagement(UnitManagementUI.States manageState)
		{		
			// Non-popping navigation should always use ChangeState instead
			if( !(StateMachine.CurrentState is UnitManagementState) )
			{
				overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Manage);
				StateMachine.PushState(new UnitManagementState(this, new Hashtable(){{"state", manageState}}));
			}
			else
			{
				(StateMachine.CurrentState as UnitManagementState).ReturnToSelector();
			}
		}
		
		/// <summary>
		/// Adapts the popup callback signature to the parameterless overload.
		/// </summary>
		void OnShowUnitManagement(BasePopupState popupState)
		{
			// Popup callbacks aren't unified
			OnShowUnitManagement();
		}
		
		void OnShowUnitManagement()
		{
			ShowUnitManagement(UnitManagementUI.States.Selector);
		}
		
		public void ShowStore()
		{
			// Non-popping navigation should always use ChangeState instead
			if( !(StateMachine.CurrentState is StoreState) )
			{
				overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Store);
				StateMachine.PushState(new StoreState(this));
			}
		}

		public void ShowGemStore()
		{
			PremiumCurrencyStorePopupState.TryShow();
		}
		
		void OnClickStore()
		{
			ShowStore();
		}
		
		void OnClickRecruit()
		{
			ShowRecruit( null );
		}

		/// <summary>
		/// With no data, it opens the gacha store. Otherwise the first active gacha whose type name
		/// or id equals the string wins. For example, "Box" matches the first active Box-type gacha
		/// and opens GachaBoxState. Unmatched data logs a warning and falls back to the store.
		/// </summary>
		public void ShowRecruit(string gachaData = null)
		{
			GachaDef gacha = null;

			if(gachaData == null)
			{
				// Non-popping navigation should always use ChangeState instead
				if( !(StateMachine.CurrentState is GachaStoreState) )
				{
					Overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Recruit);
					StateMachine.PushState(new GachaStoreState(this, new Hashtable()));
				}

				// Don't search any further
				return;
			}

			// Find a gacha that matches the data provided. Compare by GachaType, then by Id.
			foreach(GachaDef gachaDef in GachaDefinitionManager.GetActiveGachas())
			{
				if(gachaDef.GachaType.ToString() == gachaData || gachaDef.Id == gachaData)
				{
					gacha = gachaDef;
					break;
				}
			}

			if(gacha != null)
			{
				if(gacha.GachaType != GachaDef.GachaTypes.Box)
				{
					StateMachine.PushState( new GachaStandardState( this, 
							new Hashtable()
							{
								{"gachaDef", gacha}
							})
					);
				}
				else
				{
					StateMachine.PushState( new GachaBoxState( this, 
							new Hashtable()
							{
								{"gachaDef", gacha}
							})
					);
				}
			}
			else
			{
				Logger.LogWarning("Invalid Deep Link Gacha Data: " + gachaData);
				// Non-popping navigation should always use ChangeState instead
				if( !(StateMachine.CurrentState is GachaStoreState) )
				{
					Overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Recruit);
					StateMachine.PushState(new GachaStoreState(this, new Hashtable()));
				}
			}
		}

		/// <summary>
		/// Returns false when PeekState gives null or a PostGameState, so navigation cannot step
		/// back past the results screen.
		/// </summary>
		public bool CanPopState()
		{
			State<GameStateController> state = StateMachine.PeekState();
			return (state != null && !( state is PostGameState ));
		}
		
		/// <summary>
		/// Maps the current state to a navigation button. States not listed here, such as
		/// StoreState or InboxState, leave the highlight as it was.
		/// </summary>
		public void UpdateNavigationHighlight()
		{
			if(StateMachine.CurrentState is LandingState ||
				StateMachine.CurrentState is MissionSelectState ||
				StateMachine.CurrentState is AlliedCommanderSelectState ||
				StateMachine.CurrentState is BattleState ||
				StateMachine.CurrentState is TeamSelectState)
			{
				Overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Home);
			}
			else if(StateMachine.CurrentState is UnitManagementState)
			{
				Overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Manage);
			}
			else if(StateMachine.CurrentState is Poker.Client.GameStates.Gacha.GachaState ||
			        StateMachine.CurrentState is Poker.Client.GameStates.Gacha.GachaSelectorState)
			{
				Overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Recruit);
			}
			else if(StateMachine.CurrentState is SocialState)
			{
				Overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Social);
			}
			else if(StateMachine.CurrentState is MoreState)
			{
				Overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Settings);
			}
		}
		
		void OnClickSocial()
		{
			ShowSocial();
		}
		
		/// <summary>
		/// Social replaces the current state rather than pushing, and is skipped if already
		/// current.
		/// </summary>
		public void ShowSocial()
		{
			if( StateMachine.CurrentState is SocialState )
			{
				return;
			}
			
			overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Social);
			StateMachine.ChangeState(new SocialState(this));
		}

		/// <summary>
		/// The inbox is pushed and highlights the Social button. The returnToLandingState flag is
		/// passed through for the inbox state to use.
		/// </summary>
		public void ShowInbox(InboxUI.Filters filter, bool returnToLandingState = false)
		{
			if(StateMachine.CurrentState is InboxState)
			{
				return;
			}
			
			overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Social);
			StateMachine.PushState(new InboxState(this,
				new Hashtable()
				{ 
					{"filter", filter}, 
					{"returnToLandingState", returnToLandingState} 
				}
				));
		}
		
		void OnShowSettings()
		{
			ShowSettings(false);
		}
		
		/// <summary>
		/// Always replaces the current state, even when settings is already showing. The flag and
		/// question are passed through for the settings state.
		/// </summary>
		public void ShowSettings(bool autopopHelpShift, string helpQuestion = "")
		{
			overlay.UpdateButtonStateHighlight(OverlayUI.ButtonStates.Settings);
			StateMachine.ChangeState(new MoreState(this, 
				new Hashtable(){{"autopopHelpShift", autopopHelpShift}, {"helpQuestion", helpQuestion}}));
		}

		/// <summary>
		/// Idempotent. The panel is parented under the UI container without keeping world position,
		/// and it is placed as the first sibling so it draws behind later siblings.
		/// </summary>
		public void InitUnitInfo()
		{
			if(unitInfo != null)
			{
				return;
			}
			
			unitInfo = ObjectManager.Instantiate(Resources.Load("UI/UnitInfo") as GameObject).GetComponent<UnitInfo>();
			unitInfo.transform.SetParent(UIContainer.Instance.transform, false);
			
			// Ensure it's on the bottom just like the overlay
			unitInfo.transform.SetAsFirstSibling();
			unitInfo.Init();
		}
		
		/// <summary>
		/// Disposes and then destroys the panel, and clears the field so InitUnitInfo can create it
		/// again.
		/// </summary>
		public void DestroyUnitInfo()
		{
			if(unitInfo == null)
			{
				Logger.LogWarning(LOG_CATEGORY, "UnitInfo has not been initialized");
				return;
			}
			
			unitInfo.Dispose();
			
			GameObject.Destroy(unitInfo.gameObject);
			unitInfo = null;
		}
		
		/// <summary>
		/// Only forwards to the panel; it logs a warning and does nothing before InitUnitInfo has
		/// run.
		/// </summary>
		public void ShowUnitInfo(PlayerUnitVO playerUnitVO, UnitInfo.TransitionTypes transitionType, 
			bool allowUpgradeEvo, bool autoHide, bool showFirstTimeFTUE, UnitInfoStatsWidget.Tabs defaultStatTab, bool playAudio, bool allowPromoViewNav = false)
		{
			if(unitInfo == null)
			{
				Logger.LogWarning(LOG_CATEGORY, "UnitInfo has not been initialized");
				return;
			}
			
			unitInfo.Show(playerUnitVO, transitionType, allowUpgradeEvo, autoHide, showFirstTimeFTUE, defaultStatTab, playAudio, allowPromoViewNav);
		}
		
		public void HideUnitInfo(UnitInfo.TransitionTypes transitionType)
		{
			if(unitInfo == null)
			{
				Logger.LogWarning(LOG_CATEGORY, "UnitInfo has not been initialized");
				return;
			}
			
			unitInfo.Hide(transitionType);
		}
		
		/// <summary>
		/// False when the panel has not been created.
		/// </summary>
		public bool UnitInfoCurrentlyActive
		{
			get
			{
				if(unitInfo == null)
				{
					return false;
				}
				
				return unitInfo.CurrentlyActive;
			}
		}
		
		/// <summary>
		/// Falls back to the Battle tab when the panel does not exist.
		/// </summary>
		public UnitInfoStatsWidget.Tabs GetLastUnitInfoTab()
		{
			if(unitInfo == null)
			{
				return UnitInfoStatsWidget.Tabs.Battle;
			}
			
			return unitInfo.GetLastTab();		
		}
		
		/// <summary>
		/// When the message of the day closes, the navigation highlight is recomputed from the
		/// current state.
		/// </summary>
		public void ShowMOTD(bool shouldCountViews = true, bool shouldIgnoreCooldown = false)
		{
			MOTDManager.ShowMOTD(OnMOTDClosed, shouldCountViews, shouldIgnoreCooldown);
		}
		
		void OnMOTDClosed()
		{
			UpdateNavigationHighlight();
		}
		
		/// <summary>
		/// Closes a stray simple loading panel before replacing the current state with the info
		/// screen.
		/// </summary>
		public void ShowInfoUI(string text, string buttonText, System.Action callback)
		{
			// We have a few points where this gets called that don't properly clean up the loading panel...
			if(overlay.IsSimpleLoadingPanelShown())
			{
				overlay.HideSimpleLoadingPanel();
			}
			
			StateMachine.ChangeState( new InfoState(this, 
				new Hashtable()
				{
					{"text", text},
					{"buttonText", buttonText},
					{"callback", callback}
				}));
		}
		
		/// <summary>
		/// The user identifier is sent only in the production environment. Metadata always includes
		/// Level and Buyer. Buyers also get exactly one tag, whale or buyer, and their in-app
		/// purchase total is formatted with two decimals, so 12.5 becomes "12.50 USD". An empty
		/// question opens the FAQ list instead of a single entry.
		/// </summary>
		public void ShowHelpShift(string helpQuestion = "")
		{
			if(Environment.Instance.CurrentEnvironment == Environment.Environments.Prod)
			{
				Helpshift.HelpshiftSdk.getInstance().setUserIdentifier(PlayerProfileManager.CurrentPlayer.Id);
			}
			
			Dictionary<string, object> config = new Dictionary<string, object>();

			Dictionary<string, object> metadata = new Dictionary<string, object>();
			metadata.Add("Level", PlayerModel.Instance.Level);

			PlayerCurrencyTracker currencyTracker = PlayerModel.Instance.CurrencyTracker;
			metadata.Add("Buyer", currencyTracker.IsBuyer ? "Yes" : "No");

			if(currencyTracker.IsBuyer )
			{ 
				if(currencyTracker.IsWhale)
				{
					metadata.Add("hs-tags", new string[] {"whale"});
				}
				else
				{
					metadata.Add("hs-tags", new string[] {"buyer"});
				}
				metadata.Add("Spend", currencyTracker.GetReceived(PlayerModel.CurrencyTypes.IAP).ToString("N2")+" USD");
			}
			
			config.Add("hs-custom-metadata", metadata);

			if(string.IsNullOrEmpty(helpQuestion))
			{
				Helpshift.HelpshiftSdk.getInstance().showFAQs(config);
			}
			else
			{
				Helpshift.HelpshiftSdk.getInstance().showSingleFAQ(helpQuestion, config);
			}
		}
		
		/// <summary>
		/// Starts menu music only if it is not already playing, so returning to a menu does not
		/// restart the track.
		/// </summary>
		public void PlayMusic()
		{
			if(!AudioManager.IsMusicPlaying("ID_MENU_MUSIC"))
			{
				AudioManager.PlayMusic("ID_MENU_MUSIC", AudioManager.MusicTransition.FAST_CROSSFADE);
			}
		}
		
		/// <summary>
		/// Creates the overlay on first access. Code that needs the overlay to exist should read
		/// this property instead of the field.
		/// </summary>
		public OverlayUI Overlay
		{
			get
			{
				if(overlay == null)
				{
					CreateOverlay();
				}
				
				return overlay;
			}
		}
		
		/// <summary>
		/// Returns null until InitUnitInfo has run and after DestroyUnitInfo.
		/// </summary>
		public UnitInfo UnitInfo
		{
			get
			{
				return unitInfo;
			}
		}
	}
}
