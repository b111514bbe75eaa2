/*
 * Drives the menu overlay: the bottom navigation bar, the top HUD, three loading panels, a stack
 * of popup states and badge counts on the navigation buttons. Init must run before anything else,
 * because it sets the static Instance, finds every child by path, builds the button maps and one
 * AlertNotif per button, and makes sure a PopupStateMachine exists. Badge counts flow one way: the
 * Update*Alerts methods write counts into AlertCountManager under keys from GetAlertNotifKey, and
 * AlertChangedEvent then makes every AlertNotif redraw. Each Show*Popup method packs its arguments
 * into a Hashtable of string keys and hands a new popup state to the state machine. Navigation
 * taps are re-raised as events and sent to analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Poker.Client.UI;
using Core;
using Poker.Client.Audio;
using Poker.Client.UI.FTUE;
using Poker.Client.FTUE;
using Poker.Client.Analytics;
using Poker.Shared.DataModel;
using Poker.Client.Utility;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Overlay
{
	/// <summary>
	/// Every public member here depends on fields that are only filled in by Init.
	/// </summary>
	public class OverlayUI : BaseUI
	{
		public const string LOG_CATEGORY = "Overlay UI";

		/// <summary>
		/// The values are dictionary keys, and FTUE data parses them from strings. Their
		/// lower-cased names form the badge keys, so renaming a value changes its key, for example
		/// Manage becomes "overlay_manage".
		/// </summary>
		public enum ButtonStates {
			Home = 0,
			Manage = 1,
			Store = 2,
			Recruit = 3,
			Social = 4,
			Settings = 5
		};
		
		/// <summary>
		/// This is null until Init runs, and it points at whichever overlay ran Init last.
		/// </summary>
		static OverlayUI instance;

		RectTransform navigation;
		TopHUDUI topHUDUI;
		
		/// <summary>
		/// Both maps get one entry per ButtonStates value in Init; the button map is built from the
		/// keys of the RectTransform map.
		/// </summary>
		Dictionary<ButtonStates, RectTransform> buttonStateToButtonRectTransformMap = new Dictionary<ButtonStates, RectTransform>();
		Dictionary<ButtonStates, UnityEngine.UI.Button> buttonStateToButtonMap = new Dictionary<ButtonStates, UnityEngine.UI.Button>();
		/// <summary>
		/// Holds one badge per navigation button, added in the order the map's keys are enumerated.
		/// </summary>
		List<AlertNotif> buttonAlertNotifs = new List<AlertNotif>();

		SimpleNotificationPopup notificationPopup;
		
		// Overlay Popup state:
		public PopupStateMachine PopupStateMachine;

		// Loading panel
		LoadingDoors loadingDoors;
		LoadingPanel simpleLoadingPanel;
		LoadingPanel opaqueSimpleLoadingPanel;

		// Button state highlight
		RectTransform buttonStateHighlight;

		/// <summary>
		/// This is the sibling index where FitPopup inserts popups, computed once in Init.
		/// </summary>
		int popupChildIndex;
		Transform cachedTransform;

		// We use these to save the state of which elements are visible (if any) to the top level UI,
		// so that we can restore that state after other things might have swapped out
		bool savedTopHudState = false;
		/// <summary>
		/// These are written only by StoreNavigationAndHUDState and read only by
		/// RestoreNavigationAndHUDState.
		/// </summary>
		bool savedNavigationState = false;

		// NGUI input guard veil. This covers the screen with a 2d collider to stop NGUI receiving input.
		GameObject nguiInputVeil;
		
		/// <summary>
		/// Each of these is raised by its OnClick* method, and analytics are recorded only when the
		/// event has a subscriber.
		/// </summary>
		public event ClickNotifDelegate HomeClicked;
		public event ClickNotifDelegate ManageClicked;
		public event ClickNotifDelegate StoreClicked;
		public event ClickNotifDelegate RecruitClicked;
		public event ClickNotifDelegate SettingsClicked;
		public event ClickNotifDelegate SocialClicked;

		/// <summary>
		/// All three loading panels raise these, so a subscriber can't tell which panel changed.
		/// </summary>
		public event System.Action LoadingPanelShown;
		public event System.Action LoadingPanelHidden;

		public override void Init()
		{
			instance = this; // set this here instead of awake, because awake order matter between different scripts
			base.Init();
			cachedTransform = transform;

			// FindChild returns null for a missing child, so the prefab must contain "Navigation"
			// and "TopHUD" or Init fails here.
			navigation = cachedTransform.FindChild("Navigation") as RectTransform;
			topHUDUI = cachedTransform.FindChild("TopHUD").GetComponent<TopHUDUI>();

			//Loading doors
			loadingDoors = GameObjectUtils.FindChildComponent<LoadingDoors>(cachedTransform, "LoadingPanel");
			// The panel is initialised before its Shown and Hidden events are hooked up.
			loadingDoors.Init();
			loadingDoors.Shown += OnLoadingPanelShown;
			loadingDoors.Hidden += OnLoadingPanelHidden;

			simpleLoadingPanel = GameObjectUtils.FindChildComponent<LoadingPanel>(cachedTransform, "SimpleLoader");
			simpleLoadingPanel.Init();
			simpleLoadingPanel.Shown += OnLoadingPanelShown;
			simpleLoadingPanel.Hidden += OnLoadingPanelHidden;

			opaqueSimpleLoadingPanel = GameObjectUtils.FindChildComponent<LoadingPanel>(cachedTransform, "SimpleLoaderOpaque");
			opaqueSimpleLoadingPanel.Init();
			opaqueSimpleLoadingPanel.Shown += OnLoadingPanelShown;
			opaqueSimpleLoadingPanel.Hidden += OnLoadingPanelHidden;
			
			// Popups go directly after the earlier of the doors and the simple loader, and the
			// opaque loader is left out. For example, with the doors at index 3 and the simple
			// loader at 5, the index is 4: a popup placed there draws above the doors and below
			// the simple loader.
			popupChildIndex = Mathf.Min(loadingDoors.transform.GetSiblingIndex(), simpleLoadingPanel.transform.GetSiblingIndex()) + 1;
			
			// Setup buttons
			buttonStateToButtonRectTransformMap.Add(ButtonStates.Home, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Navigation/Buttons/Home"));
			buttonStateToButtonRectTransformMap.Add(ButtonStates.Manage, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Navigation/Buttons/Manage"));
			buttonStateToButtonRectTransformMap.Add(ButtonStates.Store, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Navigation/Buttons/Store"));
			buttonStateToButtonRectTransformMap.Add(ButtonStates.Recruit, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Navigation/Buttons/Recruit"));
			buttonStateToButtonRectTransformMap.Add(ButtonStates.Social, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Navigation/Buttons/Social"));
			// The Settings state is bound to the child named "More".
			buttonStateToButtonRectTransformMap.Add(ButtonStates.Settings, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Navigation/Buttons/More"));

			foreach (ButtonStates state in buttonStateToButtonRectTransformMap.Keys) 
			{
				buttonStateToButtonMap.Add(state, buttonStateToButtonRectTransformMap[state].gameObject.GetComponent<UnityEngine.UI.Button>());
			}

			// Every button needs an "Alert" child, whose AlertNotif is given the key for its
			// state, for example "overlay_social".
			foreach (ButtonStates state in buttonStateToButtonRectTransformMap.Keys) 
			{
				UnityEngine.UI.Button button = buttonStateToButtonMap[state];
				AlertNotif notif = GameObjectUtils.FindChildComponent<AlertNotif>(button.transform, "Alert");
				notif.Init(GetAlertNotifKey(state));
				buttonAlertNotifs.Add(notif);
			}

			// Button state highlight
			buttonStateHighlight = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Navigation/NavigationHighlight");
			
			// Debug
			cachedTransform.FindChild("Debug").gameObject.SetActive(Debug.isDebugBuild);

			// Setup Popup State machine
			PopupStateMachine = gameObject.GetComponent<PopupStateMachine>();
			// EmptyPopupState is pushed only when the component is newly added, so it sits at the
			// bottom of the stack. A PopupStateMachine that already existed is left as it was.
			if (PopupStateMachine == null) {
				PopupStateMachine = gameObject.AddComponent<PopupStateMachine>();
				PopupStateMachine.PushState(new EmptyPopupState(this, null));
			}

			//Alert notifs
			UpdateSocialAlerts();
			
			// Any change to an alert count makes every navigation badge redraw.
			AlertCountManager.AlertChangedEvent += UpdateAlerts;

			// A change to any of the four currencies recomputes every badge count through
			// UpdateState.
			PlayerModel.Instance.HardCurrencyChangedEvent += OnCurrencyChanged;
			PlayerModel.Instance.PvPCurrencyChangedEvent += OnCurrencyChanged;
			PlayerModel.Instance.SocialCurrencyChangedEvent += OnCurrencyChanged;
			PlayerModel.Instance.SoftCurrencyChangedEvent += OnCurrencyChanged;

			// Make sure the veil is not visible to start off with
			ShowVeil( false );
		}

		/// <summary>
		/// The new amount is ignored and all badges are recomputed.
		/// </summary>
		void OnCurrencyChanged (int value)
		{
			UpdateState();
		}

		/// <summary>
		/// For example, ButtonStates.Recruit gives "overlay_recruit".
		/// </summary>
		public static string GetAlertNotifKey(ButtonStates buttonState) {
			return "overlay_" + buttonState.ToString().ToLower();
		}

		/// <summary>
		/// Counts as empty when there is no state at all, or when the current state is the
		/// EmptyPopupState placeholder.
		/// </summary>
		public bool IsPopupStateMachineEmpty
		{
			get
			{
				State<OverlayUI> currState = PopupStateMachine.PeekState();

				if( currState == null )
				{
					return true;
				}

				if( PopupStateMachine.CurrentState != null && PopupStateMachine.CurrentState is EmptyPopupState )
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// The error code is passed as its decimal integer string, and the button always calls
		/// QuitApplication.
		/// </summary>
		public void ShowGeneralErrorPopup( Poker.Shared.Error.ErrorCodes errorCode )
		{
			BasePopupState.PopupStateCallbackDelegate onBtnClick = QuitApplication;
			int errorCodeAsInt = (int)errorCode;
			PopupStateMachine.PushState(new ErrorPopupState(this, new Hashtable()
			{
				{ "text", "It looks like communications have been disrupted! Please restart the app!" },
				{ "errorCode", errorCodeAsInt.ToString() },
				{ "btnText", "RESTART" },
				{ "onBtnClick", onBtnClick },
			}));
		}

		/// <summary>
		/// Its signature matches PopupStateCallbackDelegate so it can be used as a popup button
		/// callback. The popup argument is ignored.
		/// </summary>
		static void QuitApplication( BasePopupState basePopupState )
		{
			Core.Logger.Log( LOG_CATEGORY, "Quitting application" );
			Application.Quit();
		}

		public void ShowErrorPopup( string text, string errorCode, string btnText, BasePopupState.PopupStateCallbackDelegate onBtnClick = null )
		{
			PopupStateMachine.PushState(new ErrorPopupState(this, new Hashtable()
			{
				{ "text", text },
				{ "errorCode", errorCode },
				{ "btnText", btnText },
				{ "onBtnClick", onBtnClick }
			}));
		}
		
		/// <summary>
		/// Merges customParams into the default keys, and the defaults win. For example, a
		/// customParams entry "text" is logged as an error and dropped, and the text argument is
		/// used. A null onBtnClick is still stored under its key.
		/// </summary>
		public void ShowSimpleNotif1BtnPopup(string text, string btnText, BasePopupState.PopupStateCallbackDelegate onBtnClick = null, Hashtable customParams = null)
		{
			Hashtable defaultTable = new Hashtable();
			defaultTable.Add( "text", text );
			defaultTable.Add( "btnText", btnText );
			defaultTable.Add( "onBtnClick", onBtnClick );
			if ( customParams != null )
			{
				foreach( object key in customParams.Keys )
				{
					if ( !defaultTable.ContainsKey( key ) )
					{
						defaultTable.Add( key, customParams[key] );
					}
					else
					{
						Core.Logger.LogError( LOG_CATEGORY, "Hashtable already contains an object with key: " + key.ToString() + " !" );
					}

				}
			}

			PopupStateMachine.PushState(new SimpleNotif1BtnPopupState(this, defaultTable));
		}

		/// <summary>
		/// "onCancel" is always added, even when it is null, so customParams can't supply it; any
		/// attempt is logged and dropped like the other duplicates.
		/// </summary>
		public void ShowSimpleNotif2BtnPopup(string text, string btnText_1, string btnText_2, BasePopupState.PopupStateCallbackDelegate onBtnClick_1, BasePopupState.PopupStateCallbackDelegate onBtnClick_2, Hashtable customParams = null, BasePopupState.PopupStateCallbackDelegate onCancel = null)
		{
			Hashtable defaultTable = new Hashtable();
			defaultTable.Add( "text", text );
			defaultTable.Add( "btnText_1", btnText_1 );
			defaultTable.Add( "btnText_2", btnText_2 );
			defaultTable.Add( "onBtnClick_1", onBtnClick_1 );
			defaultTable.Add( "onBtnClick_2", onBtnClick_2 );
			defaultTable.Add( "onCancel", onCancel );
			if ( customParams != null )
			{
				foreach( object key in customParams.Keys )
				{
					if ( !defaultTable.ContainsKey( key ) )
					{
						defaultTable.Add( key, customParams[key] );
					}
					else
					{
						Core.Logger.LogError( LOG_CATEGORY, "Hashtable already contains an object with key: " + key.ToString() + " !" );
					}
				}	
			}
			PopupStateMachine.PushState(new SimpleNotif2BtnPopupState(this, defaultTable));
		}

		public void ShowFTUEPopup( FTUEEvent ftueEvent, BasePopupState.PopupStateCallbackDelegate onBtn1Click = null, BasePopupState.PopupStateCallbackDelegate onBtn2Click = null, BasePopupState.PopupStateCallbackDelegate onBackBtnClick = null )
		{
			// The back-button callback is stored under "onBackButtonClick", not under its
			// parameter name.
			PopupStateMachine.PushState( new FTUEPopupState( this, new Hashtable()
			{
				{ "ftueEvent", ftueEvent },
				{ "onBtn1Click", onBtn1Click },
				{ "onBtn2Click", onBtn2Click },
				{ "onBackButtonClick", onBackBtnClick }
			} ) );
		}

		public void ShowHelpMenu( FTUEHelpMenuDef.Locations location, System.Action closedCallback )
		{
			PopupStateMachine.PushState( new Poker.Client.UI.FTUE.FTUEHelpMenuPopupState( this, new Hashtable()
			{
				{ "location", location },
				{ "closedCallback", closedCallback },
			} ) );
		}

		public void ShowNavigator( NavigatorPopup.NavigatorTypes navigatorTypes, System.Action completeCallback )
		{
			// completeCallback is stored under the key "continueCallback".
			PopupStateMachine.PushState( new NavigatorPopupState( this, new Hashtable()
			{
				{ "navigatorType", navigatorTypes },
				{ "continueCallback", completeCallback }
			} ) );
		}

		public void ShowComingSoon()
		{
			// Passes no callback and no custom params, so only the localized text and an OK label
			// are set.
			ShowSimpleNotif1BtnPopup(Localization.Get("coming_soon"), Localization.Get("ok"), null, null);
		}

		public void ShowStarterPackPopup()
		{
			// Does nothing when the "starterPacks" feature flag is off; otherwise
			// StarterPackPopupState decides whether to show.
			if (!RuntimeManager.IsFeatureEnabled("starterPacks"))
				return;

			StarterPackPopupState.TryShow();
		}
		
		public void ShowChipKingPopup()
		{
			if (!RuntimeManager.IsFeatureEnabled("chipKingSale"))
				return;

			ChipKingPopupState.TryShow();
		}

		public void ShowRewardPopup( string title, string body, string extra, RewardPopup.RewardTypes rewardType )
		{
			// Unlike the other Show methods, which call PushState, this one calls ChangeState.
			PopupStateMachine.ChangeState( new RewardPopupState( title, body, extra, rewardType, this, null ) );
		}
		
		public Popup CreatePopup(string uniqueID)
		{
			// Loads the object by its ID, takes its Popup component and places it in the overlay
			// through FitPopup.
			Popup p = ObjectManager.LoadAndGetGameObject( uniqueID, false, 0 ).GetComponent<Popup>();
			FitPopup( p );

			return p;
		}

		public void FitPopup( Popup p )
		{
			// Stretches the popup over the overlay's rect, moves it to popupChildIndex and resets
			// its scale to one. Each new popup takes that same index, which moves any popup
			// already there up by one sibling.
			GameObjectUtils.ParentStretchRectTransform(this.cachedTransform as RectTransform, (p.transform as RectTransform));
			p.transform.SetSiblingIndex(popupChildIndex);
			p.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// The social, manage and recruit counts are written before UpdateAlerts redraws the
		/// badges, and the settings count is computed after that redraw.
		/// </summary>
		public void UpdateState()
		{
			UpdateSocialAlerts();
			UpdateManageAlerts();
			UpdateGachaAlerts();
			UpdateAlerts();
			UpdateSettingsAlerts();
		}

		void UpdateAlerts()
		{
			foreach (var notif in buttonAlertNotifs)
			{
				notif.UpdateView();
			}
		}

		/// <summary>
		/// Does nothing until the player meets "manage_jewel_notif_requirement". The count is the
		/// new units plus the promotable units, for example 2 + 1 = 3.
		/// </summary>
		public void UpdateManageAlerts()
		{
			if (!PlayerRequirementManager.CheckRequirement("manage_jewel_notif_requirement"))
				return;

			AlertCountManager.SetAlertCount(GetAlertNotifKey(ButtonStates.Manage), GetManageAlertCount());
		}

	    /// <summary>
	    /// Gated by its own requirement; the Recruit badge shows the player's available gacha
	    /// count.
	    /// </summary>
	    private void UpdateGachaAlerts()
		{
			if (!PlayerRequirementManager.CheckRequirement("recruit_jewel_notif_requirement"))
				return;

			AlertCountManager.SetAlertCount(GetAlertNotifKey(ButtonStates.Recruit), PlayerModel.Instance.GetAvailableGachaCount());
		}

		/// <summary>
		/// Has no requirement gate, unlike the other counts. Example: with the FTUE event active,
		/// ActionData "overlay_settings,settings_help" and the feedback alert due, count is 1 and
		/// settings_help is set to 1. The feedback alert makes count 2, and reading settings_help
		/// back adds 1, so the badge shows 3.
		/// </summary>
		void UpdateSettingsAlerts()
		{
			string settingsButtonKey = GetAlertNotifKey(ButtonStates.Settings);
			int count = 0;

			if (FTUEManager.CheckEvent("SHOW_NOTIF_SETTINGS_JEWEL", false))
			{
				FTUEEvent ev = FTUEManager.FindEvent("SHOW_NOTIF_SETTINGS_JEWEL");
				if (ev != null && !String.IsNullOrEmpty(ev.ActionData))
				{
					// Each comma-separated key in ActionData other than the Settings button's key
					// gets an alert count of 1; the Settings key itself adds 1 to this badge.
					string[] keys = ev.ActionData.Split(',');

					foreach (string key in keys)
					{
						if (key == settingsButtonKey)
						{
							count++;
						}
						else
						{
							AlertCountManager.SetAlertCount(key, 1);
						}
					}
				}
			}

			if (PlayerModel.Instance.ShouldShowSendFeedbackAlert())
			{
				count++;
				// The "settings_sendfeedback" alert is set here but not read back, while
				// "settings_help" is added in below.
				AlertCountManager.SetAlertCount("settings_sendfeedback", 1);
			}

			count += AlertCountManager.GetAlertCount("settings_help");
			AlertCountManager.SetAlertCount(settingsButtonKey, count);
		}

		/// <summary>
		/// Gated by "social_jewel_notif_requirement". The badge is the sum of four sub-counts, for
		/// example 2 mail and 1 ally list give 3.
		/// </summary>
		public void UpdateSocialAlerts()
		{
			if (!PlayerRequirementManager.CheckRequirement("social_jewel_notif_requirement"))
				return;

			var sum = 0;
			sum += AlertCountManager.GetAlertCount("social_alert_key_mail");
			sum += AlertCountManager.GetAlertCount("social_alert_key_invite_allies");
			sum += AlertCountManager.GetAlertCount("social_alert_key_ally_list");
			sum += AlertCountManager.GetAlertCount("social_alert_key_invite_via_sms");
			AlertCountManager.SetAlertCount(GetAlertNotifKey(ButtonStates.Social), sum);

		}

	    int GetManageAlertCount()
		{
			int alerts = 0;
			alerts += PlayerModel.Instance.GetNewUnitCount();
			alerts += PlayerModel.Instance.GetPromotableUnitCount();
			return alerts;
		}
		
		/// <summary>
		/// Each of these Show methods also activates the overlay object itself.
		/// </summary>
		public void ShowNavigationAndHUD()
		{
			navigation.gameObject.SetActive(true);
			topHUDUI.Enable();
			
			gameObject.SetActive(true);
		}

		public void ShowNavigation()
		{
			navigation.gameObject.SetActive(true);
			topHUDUI.Disable();
			gameObject.SetActive(true);
		}
		
		public void ShowTopHUD()
		{
			navigation.gameObject.SetActive(false);
			topHUDUI.Enable();
			gameObject.SetActive(true);
		}
		/// <summary>
		/// activeInHierarchy is false whenever the overlay object is inactive, so storing while the
		/// overlay is hidden records the navigation bar as off.
		/// </summary>
		public void StoreNavigationAndHUDState()
		{
			savedNavigationState = navigation.gameObject.activeInHierarchy;
			savedTopHudState = topHUDUI.enabled;
		}
		
		/// <summary>
		/// When both saved flags are false, nothing changes and whatever is currently visible
		/// stays.
		/// </summary>
		public void RestoreNavigationAndHUDState()
		{
			if( savedTopHudState == true && savedNavigationState == true )
			{
				ShowNavigationAndHUD();
			}
			else if( savedTopHudState == true && savedNavigationState == false )
			{
				ShowTopHUD();
			}
			else if ( savedTopHudState == false && savedNavigationState == true )
			{
				ShowNavigation();
			}
		}

		/// <summary>
		/// The door-close sound plays every time the doors are shown, and the door-open sound every
		/// time they are hidden.
		/// </summary>
		public void ShowLoadingDoors(bool showGameTip = false)
		{
			loadingDoors.Show(showGameTip);
			AudioManager.PlayAudio("ID_LOADING_DOOR_CLOSE");
		}
		public void HideLoadingDoors()
		{
			loadingDoors.Hide();
			AudioManager.PlayAudio("ID_LOADING_DOOR_OPEN");

		}
		/// <summary>
		/// Also returns true while the doors are still animating in.
		/// </summary>
		public bool AreLoadingDoorsShown()
		{
			return loadingDoors.IsShownOrShowing();
		}

		public void ShowSimpleLoadingPanel()
		{
			simpleLoadingPanel.Show();
		}

		public void HideSimpleLoadingPanel()
		{
			simpleLoadingPanel.Hide();
		}

		public bool IsSimpleLoadingPanelShown()
		{
			return simpleLoadingPanel.IsShownOrShowing();
		}

		public void ShowOpaqueSimpleLoadingPanel()
		{
			opaqueSimpleLoadingPanel.Show();
		}
		
		public void HideOpaqueSimpleLoadingPanel()
		{
			opaqueSimpleLoadingPanel.Hide();
		}

		public bool IsOpaqueSimpleLoadingPanelShown()
		{
			return opaqueSimpleLoadingPanel.IsShownOrShowing();
		}

		/// <summary>
		/// All three loading panels share this relay.
		/// </summary>
		void OnLoadingPanelShown() 
		{
			if (LoadingPanelShown != null)
			{
				LoadingPanelShown();	
			}
		}

		void OnLoadingPanelHidden()
		{
			if (LoadingPanelHidden != null)
			{
				LoadingPanelHidden();	
			}
		}

		/// <summary>
		/// Leaves the overlay object, the loading panels and any popups as they are.
		/// </summary>
		public void HideAll()
		{
			navigation.gameObject.SetActive(false);
			topHUDUI.Disable();
		}
		
		/// <summary>
		/// The click is re-raised first, and then the player level is recorded as a string. Nothing
		/// is recorded when no one listens.
		/// </summary>
		public void OnClickHome() 
		{
			if (HomeClicked != null) 
			{
				HomeClicked();
				GameEventTracker.RecordGameEventImmediate("gameplay.navbar.home", "player level", PlayerModel.Instance.Level.ToString());
			} 
		}

		public void OnClickManage() 
		{
			if (ManageClicked != null) 
			{
				ManageClicked();
				GameEventTracker.RecordGameEventImmediate("gameplay.navbar.manage", "player level", PlayerModel.Instance.Level.ToString());
			}
		}

		public void OnClickStore() 
		{
			if (StoreClicked != null) 
			{
				StoreClicked();
				GameEventTracker.RecordGameEventImmediate("gameplay.navbar.store", "player level", PlayerModel.Instance.Level.ToString());
			}
		}
		
		public void OnClickRecruit() 
		{
			if (RecruitClicked != null) 
			{
				RecruitClicked();
				GameEventTracker.RecordGameEventImmediate("gameplay.navbar.recruit", "player level", PlayerModel.Instance.Level.ToString());
			}
		}

		public void OnClickSocial() 
		{
			if (SocialClicked != null) 
			{
				SocialClicked();
				GameEventTracker.RecordGameEventImmediate("gameplay.navbar.social", "player level", PlayerModel.Instance.Level.ToString());
			}
		} 
		
		public void OnClickSettings() 
		{
			if (SettingsClicked != null) 
			{
				SettingsClicked();
				// The Settings tap is recorded as "more", after the child's name.
				GameEventTracker.RecordGameEventImmediate("gameplay.navbar.more", "player level", PlayerModel.Instance.Level.ToString());
			}
		}
		
		public void OnClickDebug()
		{
			DebugPanel.Show(true);
		}		

		/// <summary>
		/// States not in the map are ignored. Stopping any running tween first keeps two tweens
		/// from fighting over the highlight. An immediate move copies the button's full anchored
		/// position, while the animated move tweens only x over 0.15 s.
		/// </summary>
		public void UpdateButtonStateHighlight(ButtonStates buttonState, bool immediate = false)
		{
			if(!buttonStateToButtonRectTransformMap.ContainsKey(buttonState)) return;

			iTween.Stop(buttonStateHighlight.gameObject);
			
			if(immediate){
				buttonStateHighlight.anchoredPosition = buttonStateToButtonRectTransformMap[buttonState].anchoredPosition;
			}
			else{
				float time = 0.15f;
				Hashtable hargs = new Hashtable();
				hargs.Add("time", time);
				hargs.Add("from", buttonStateHighlight.anchoredPosition.x);
				hargs.Add("to", buttonStateToButtonRectTransformMap[buttonState].anchoredPosition.x);
				// iTween calls UpdateButtonStateHighlightX by name on this object every frame,
				// passing the current x.
				hargs.Add("onupdate", "UpdateButtonStateHighlightX");
				hargs.Add("onupdatetarget", gameObject);
				iTween.ValueTo(buttonStateHighlight.gameObject, hargs);
			}
		}
		
		/// <summary>
		/// Keeps the highlight's y and sets only x, so the animated path never changes the vertical
		/// position.
		/// </summary>
		void UpdateButtonStateHighlightX(float x)
		{
			Vector2 newPos = buttonStateHighlight.anchoredPosition;
			newPos.x = x;
			buttonStateHighlight.anchoredPosition = newPos;
		}

		/// <summary>
		/// Needs a "UI Container" object and a set Instance. With enable true, every raycaster is
		/// turned on. With false, every raycaster is turned off except the one on the overlay, so
		/// the top HUD still takes input.
		/// </summary>
		public static void EnableGraphicRaycasters(bool enable)
		{
			//we need to keep the top HUD always altive
			var uiContainer = GameObject.Find("UI Container");
			UnityEngine.UI.GraphicRaycaster[] graphicRaycasters = uiContainer.GetComponentsInChildren<UnityEngine.UI.GraphicRaycaster>();
			UnityEngine.UI.GraphicRaycaster topHUD = OverlayUI.Instance.GetComponent<UnityEngine.UI.GraphicRaycaster>();
			foreach (var item in graphicRaycasters)
			{
				item.enabled = ((enable == true)?true:(item != topHUD)?false:true);
			}
		}

		public static void EnableAllGraphicRaycasters(bool enable)
		{
			var uiContainer = GameObject.Find("UI Container");
			UnityEngine.UI.GraphicRaycaster[] graphicRaycasters = uiContainer.GetComponentsInChildren<UnityEngine.UI.GraphicRaycaster>();
			foreach (var item in graphicRaycasters)
			{
				item.enabled = enable;
			}
	
		}

		public void ShowTipAndForceClick( string ftueEventKey )
		{
			// FindEvent's result is used without a null check, so the key must name an existing
			// FTUE event.
			FTUEEvent clip = FTUEManager.FindEvent( ftueEventKey );

			// "active_nav" names the button to highlight, with Home passed as the fallback.
			ButtonStates buttonState = Core.EnumUtils.StringToEnum<ButtonStates>( clip.GetActionDataString( "active_nav", string.Empty ), ButtonStates.Home );

			// Every other navigation button is made non-interactable, and nothing in this method
			// turns them back on; that takes a later EnableAllButtons(true).
			EnableAllButtons( false );
			buttonStateToButtonMap[buttonState].interactable = true;

			// "tip_size" defaults to 250 and "tip_side" to Top; the tip is placed at the button's
			// world position.
			int tipSize = clip.GetActionDataInt( "tip_size", 250 );
			FTUETip.Sides tipSide = Core.EnumUtils.StringToEnum<FTUETip.Sides>( clip.GetActionDataString( "tip_side", string.Empty ), FTUETip.Sides.Top );

			FTUETip.Show( buttonStateToButtonRectTransformMap[buttonState].transform.position, tipSize, tipSide, clip.BodyStringId, clip.GetActionDataBool( "show_hand_tap", false ) );
		}

		public void EnableAllButtons( bool enabled )
		{
			foreach ( var button in buttonStateToButtonMap.Values )
			{
				button.interactable = enabled;
			}
		}

		/// <summary>
		/// Looks up the "Veil" child on every call, so it must exist under the overlay.
		/// </summary>
		public void ShowVeil( bool show )
		{
			cachedTransform.FindChild("Veil").gameObject.SetActive( show );
		}
		public static OverlayUI Instance
		{
			get
			{
				return instance;
			}
		}
	}
}
