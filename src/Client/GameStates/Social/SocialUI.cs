/*
 * Social menu screen with inbox, invite allies, ally list and invite via SMS entries, each
 * carrying an alert badge keyed by one of the ALERT_KEY constants. Init binds each badge to its
 * key, hides the SMS entry unless the friendInvites feature is enabled and shows the player's name
 * when a profile is loaded. Badges redraw whenever AlertCountManager raises AlertChangedEvent, and
 * ESC goes to the home screen. Dispose removes both subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.Analytics;
using Poker.Client.Managers;
using Poker.Client.API;
using Poker.Client.Messages;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Social
{
	public class SocialUI : BaseGameStateUI<SocialState>
	{
		/// <summary>
		/// InboxUI also uses this key and updates it whenever an inbox item is read or removed.
		/// </summary>
		public const string ALERT_KEY_MAIL = "social_alert_key_mail";
		public const string ALERT_KEY_INVITE_ALLIES = "social_alert_key_invite_allies";
		public const string ALERT_KEY_ALLY_LIST = "social_alert_key_ally_list";
		public const string ALERT_KEY_INVITE_VIA_SMS = "social_alert_key_invite_via_sms";
		
		private Transform cachedTransform;
		/// <summary>
		/// Each entry maps an alert key to its menu button, which holds the badge under
		/// Content/Alert.
		/// </summary>
		private Dictionary<string, RectTransform> alertButtonsMap = new Dictionary<string, RectTransform>();
		private List<AlertNotif> buttonAlertNotifs = new List<AlertNotif>();
		
		public SocialUI()
		{
		}
		
		private void Awake()
		{
			InitCamera();
		}

		public override void Init()
		{
			base.Init();

			cachedTransform = transform;
			alertButtonsMap.Add(ALERT_KEY_MAIL, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content/MenuItemInbox"));
			alertButtonsMap.Add(ALERT_KEY_INVITE_ALLIES, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content/MenuItemInviteAllies"));
			alertButtonsMap.Add(ALERT_KEY_ALLY_LIST, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content/MenuItemAllyList"));
			alertButtonsMap.Add(ALERT_KEY_INVITE_VIA_SMS, GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content/MenuItemInviteViaSMS"));

			// The SMS invite entry is shown only when the friendInvites feature is enabled at
			// runtime.
			cachedTransform.FindChild("Content/ScrollView/Content/MenuItemInviteViaSMS").gameObject.SetActive(RuntimeManager.IsFeatureEnabled("friendInvites"));

			// Without a current player profile, the name row is hidden rather than left blank.
			if (PlayerProfileManager.CurrentPlayer == null) 
			{
				cachedTransform.FindChild("Content/ScrollView/Content/PlayerName").gameObject.SetActive(false);
			} 
			else 
			{
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ScrollView/Content/PlayerName/Content/Label").text = Localization.Get("name_label");
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ScrollView/Content/PlayerName/Content/Value").text = PlayerProfileManager.CurrentPlayer.Name;
			}
			
			foreach (string key in alertButtonsMap.Keys)
			{
				AlertNotif alertNotif = GameObjectUtils.FindChildComponent<AlertNotif>(alertButtonsMap[key], "Content/Alert");
				alertNotif.Init(key);
				buttonAlertNotifs.Add(alertNotif);
			}

			// This subscription and the ESC listener are both undone in Dispose.
			AlertCountManager.AlertChangedEvent += UpdateAlerts;
			ESCKeyHandler.AddListener(OnBackButtonClicked);
		}

		public override void Dispose()
		{
			ESCKeyHandler.RemoveListener(OnBackButtonClicked);
			base.Dispose();
			AlertCountManager.AlertChangedEvent -= UpdateAlerts;
		}

		/// <summary>
		/// Each click handler navigates first and then records an analytics event tagged with the
		/// player's level.
		/// </summary>
		public void OnClickInbox()
		{
			State.OnShowInbox();
			GameEventTracker.RecordGameEventImmediate("gameplay.social.inbox", "player level", PlayerModel.Instance.Level.ToString());
		}

		public void OnClickFindAllies()
		{
			State.OnFindAllies();
			GameEventTracker.RecordGameEventImmediate("gameplay.social.find allies", "player level", PlayerModel.Instance.Level.ToString());
		}

		public void OnClickAllies()
		{
			State.OnShowAllies();
			GameEventTracker.RecordGameEventImmediate("gameplay.social.ally list", "player level", PlayerModel.Instance.Level.ToString());
		}

		public void OnClickInviteSMS()
		{
			// The invite screen is pushed directly on the controller's state machine with empty
			// state data.
			GameStateController.Instance.StateMachine.PushState(new FriendInviteState(GameStateController.Instance, new Hashtable()));
			GameEventTracker.RecordGameEventImmediate("gameplay.social.invite friends", "player level", PlayerModel.Instance.Level.ToString());
		}

		private void OnBackButtonClicked()
		{
			// ESC leaves the social menu through the overlay's home handler.
			OverlayUI.Instance.OnClickHome();
		}

		public void UpdateAlerts()
		{
			
			foreach (AlertNotif alert in buttonAlertNotifs)
			{
				alert.UpdateView();
			}
		}
	}
}
