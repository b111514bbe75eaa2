/*
 * Builds the lobby screen and keeps it in step with player state. Init finds child objects by
 * hierarchy path and shows either the locked or the unlocked invade button. It also wires alert
 * badges to AlertCountManager's change event, shows the sale button and starts repeating wiggle
 * animations. Dispose must undo those event subscriptions and repeating invokes. While the
 * mission-select tutorial is pending, the gacha, gift and sale buttons stay hidden, and
 * ShowEnterMissionSelectFTUE leaves only the missions button clickable until OnMissionsClicked
 * completes the tutorial. The PvP and leaderboard buttons fetch the player's fortress and check
 * that it is valid before handing control to LandingState.
 */
using UnityEngine;
using Core;
using Poker.Client.UI;
using GameSparks.Core;
using System.Collections.Generic;
using Poker.Client.Analytics;
using Poker.Shared.DataModel;
using Poker.Client.GameStates.Overlay;
using Poker.Client.FTUE;
using Poker.Client.UI.FTUE;
using Poker.Shared.Managers;
using TMPro;
using Poker.Client.Campaigns;
using UnityEngine.UI;

namespace Poker.Client.GameStates.Landing
{
	public class LandingUI : BaseGameStateUI<LandingState>
	{
		/// <summary>
		/// Static, so it is shared by every lobby instance. TryTrackInteractive clears it, so the
		/// startup metric is recorded only once while the app runs, however often the lobby is
		/// rebuilt.
		/// </summary>
		public static bool FirstTimeView = true;

		// -----------------------
		// Private Fields
		// -----------------------
		private Animator starterPackButtonWiggleAnimator;
		/// <summary>
		/// Both animators are looked up in Init and played by the repeating invokes. Dispose
		/// cancels those invokes before it sets the animators to null.
		/// </summary>
		private Animator giftsButtonWiggleAnimator;

		/// <summary>
		/// The _cached transform. Cached for performance.
		/// </summary>
		private Transform cachedTransform;

		/// <summary>
		/// Maps an alert key to the button whose child "Alert" badge shows that key. Dictionary.Add
		/// throws on a duplicate key, so Init must run only once per instance.
		/// </summary>
		private Dictionary<string, RectTransform> alertButtonsMap = new Dictionary<string, RectTransform>();
		/// <summary>
		/// Left uninitialised and hidden while the mission-select tutorial is pending.
		/// </summary>
		private GachaBoxEventButton gachaBoxEventButton;
		/// <summary>
		/// Every badge that UpdateAlerts refreshes, including the gifts badge when campaign rewards
		/// are wired.
		/// </summary>
		private List<AlertNotif> buttonAlertNotifs = new List<AlertNotif>();

		/// <summary>
		/// Sets up the camera when the component is created, before Init runs.
		/// </summary>
		private void Awake()
		{
			InitCamera();
		}

		public override void Init()
		{
			base.Init();

			cachedTransform = transform;

            // The two invade buttons are siblings, and exactly one of them is left active. The
            // locked one shows the unlock requirement instead of starting a battle.
            if (PlayerModel.Instance.IsPvPUnlocked)
            {
                GameObjectUtils.FindChildComponent<Transform>(cachedTransform, "Content/BattleButtonsWidget/InvadeButtons/InvadeButtonLocked").gameObject.SetActive(false);
                GameObjectUtils.FindChildComponent<Transform>(cachedTransform, "Content/BattleButtonsWidget/InvadeButtons/InvadeButton").gameObject.SetActive(true);
            }
            else
            {
                // The requirement value is placed into the localized "unlocks_at_level" text, the
                // same text the click handlers show.
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/BattleButtonsWidget/InvadeButtons/InvadeButtonLocked/Locked").text = Localization.Get("unlocks_at_level", new StringList { PlayerRequirementManager.GetRequirementValue("pvp_requirement") });

                GameObjectUtils.FindChildComponent<Transform>(cachedTransform, "Content/BattleButtonsWidget/InvadeButtons/InvadeButton").gameObject.SetActive(false);
                GameObjectUtils.FindChildComponent<Transform>(cachedTransform, "Content/BattleButtonsWidget/InvadeButtons/InvadeButtonLocked").gameObject.SetActive(true);
            }

			// Each key is handed to its badge's AlertNotif.Init in the loop below.
			alertButtonsMap.Add("social_alert_key_mail", GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/IconButtonsWidget/MailButton"));
			alertButtonsMap.Add("LandingButtonStates.News", GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/IconButtonsWidget/NewsButton"));
			alertButtonsMap.Add("LandingButtonStates.Leaderboard", GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/IconButtonsWidget/LeaderboardButton"));

            // The chat button is hidden here whatever the player state.
            GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/IconButtonsWidget/ChatButton").gameObject.SetActive(false);

			gachaBoxEventButton = GameObjectUtils.FindChildComponent<GachaBoxEventButton>(cachedTransform, "Content/LargeIconButtons/GachaBoxEventButton");

			// During the tutorial the gacha button is hidden and its Init is skipped.
			if (State.ShouldShowEnterMissionSelectFTUE)
			{
				gachaBoxEventButton.gameObject.SetActive(false);
			}
			else
			{
				gachaBoxEventButton.Init();
			}

			// Every mapped button must have a child named "Alert" carrying an AlertNotif.
			foreach (string alertCountKey in alertButtonsMap.Keys)
			{
				AlertNotif alertNotif = GameObjectUtils.FindChildComponent<AlertNotif>(alertButtonsMap[alertCountKey], "Alert");
				alertNotif.Init(alertCountKey);
				buttonAlertNotifs.Add(alertNotif);
			}

			// Campaign Rewards
			if (!State.ShouldShowEnterMissionSelectFTUE && RuntimeManager.IsFeatureEnabled("friendInvites"))
			{
				// The gifts badge is added only when a Campaign instance exists. Otherwise the
				// gifts button stays visible with no badge.
				if (Campaign.Instance != null)
				{
					AlertNotif giftAlert = GameObjectUtils.FindChildComponent<AlertNotif>(cachedTransform, "Content/LargeIconButtons/GiftsButton/Alert");
					giftAlert.Init("campaign-rewards-available");
					buttonAlertNotifs.Add(giftAlert);
				}
			}
			else
			{
				// Reached when the tutorial is pending or the friendInvites feature is off.
				GameObjectUtils.FindChildComponent<Transform>(cachedTransform, "Content/LargeIconButtons/GiftsButton").gameObject.SetActive(false);
			}

			// A static event holds a reference to this instance until Dispose removes the handler.
			AlertCountManager.AlertChangedEvent += UpdateAlerts;

			// With no current player, the whole name row is hidden instead of showing an empty
			// value.
			if (PlayerProfileManager.CurrentPlayer == null)
			{
				cachedTransform.FindChild("Content/PlayerName").gameObject.SetActive(false);
			}
			else
			{
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/PlayerName/Label").text = Localization.Get("name_label");
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/PlayerName/Value").text = PlayerProfileManager.CurrentPlayer.Name;
			}

			starterPackButtonWiggleAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/LargeIconButtons/StarterPackButton/Icon");
			giftsButtonWiggleAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/LargeIconButtons/GiftsButton/Icon");

			// InvokeRepeating finds the method by its name string, so a renamed method would stop
			// the wiggle silently. It fires almost at once, then every 4 seconds.
			InvokeRepeating("PlayGiftsButtonWiggle", 0.0001f, 4f);

			// Only the first lobby shown since startup records the metric.
			TryTrackInteractive();

			UpdateSaleButton();
		}

		/// <summary>
		/// Tutorial pending means the button is hidden. Otherwise it is shown when either offer is
		/// live: for example, starterPacks enabled with no pack available, but chipKingSale enabled
		/// with a sale available, still shows it.
		/// </summary>
		private void UpdateSaleButton()
		{
			PaymentsManager.PurchaseComplete -= OnPurchaseComplete;

			if (State.ShouldShowEnterMissionSelectFTUE)
			{
				ActivateSaleButton(false);
			}
			else if ((RuntimeManager.IsFeatureEnabled("starterPacks") && PlayerModel.Instance.StarterPackAvailable) ||
				(RuntimeManager.IsFeatureEnabled("chipKingSale") && PlayerModel.Instance.ChipKingSaleAvailable))
			{
				ActivateSaleButton(true);
			}
			else
			{
				ActivateSaleButton(false);
			}
		}

		/// <summary>
		/// First removes the purchase handler and cancels the wiggle, so repeated calls never stack
		/// handlers or timers. Both are added again only when activating.
		/// </summary>
		private void ActivateSaleButton(bool activate)
		{
			PaymentsManager.PurchaseComplete -= OnPurchaseComplete;

			CancelInvoke("PlayStarterPackButtonWiggle");

			Transform saleButtonTransform = cachedTransform.FindChild("Content/LargeIconButtons/StarterPackButton");

			// SetActive is called only when the state actually changes.
			if (saleButtonTransform.gameObject.activeSelf != activate)
			{
				saleButtonTransform.gameObject.SetActive(activate);
			}

			if (activate)
			{
				PaymentsManager.PurchaseComplete += OnPurchaseComplete;
				// Starts half a second after activation, then repeats every 4 seconds.
				InvokeRepeating("PlayStarterPackButtonWiggle", 0.5f, 4f);
			}
		}

		/// <summary>
		/// Expects the FTUE event to exist. The tip size falls back to 250 and the side to Top when
		/// the event's action data does not supply them. The tip is placed by converting the
		/// missions button's world position to a screen point through the UI camera.
		/// </summary>
		public void ShowEnterMissionSelectFTUE()
		{
			FTUEEvent ftueEvent = FTUEManager.FindEvent("FTUE_ENTER_MISSION_SELECT_FROM_MANAGE");

			RectTransform missionButtonRectTransform = cachedTransform.FindChild("Content/BattleButtonsWidget/MissionsButton") as RectTransform;

			int size = ftueEvent.GetActionDataInt("tip_size", 250);
			FTUETip.Sides side = EnumUtils.StringToEnum<FTUETip.Sides>(ftueEvent.GetActionDataString("tip_side", string.Empty), FTUETip.Sides.Top);
			FTUETip.Show(UIContainer.Instance.UICamera.WorldToScreenPoint(missionButtonRectTransform.position), size, side, ftueEvent.BodyStringId, ftueEvent.GetActionDataBool("show_hand_tap", false));

			// Disable all the buttons except the mission button

			// hide top left alert buttons
			cachedTransform.FindChild("Content/IconButtonsWidget/MailButton").gameObject.SetActive(false);
			cachedTransform.FindChild("Content/IconButtonsWidget/NewsButton").gameObject.SetActive(false);
			cachedTransform.FindChild("Content/IconButtonsWidget/LeaderboardButton").gameObject.SetActive(false);
			cachedTransform.FindChild("Content/IconButtonsWidget/CheckInButton").gameObject.SetActive(false);
			cachedTransform.FindChild("Content/IconButtonsWidget/ChatButton").gameObject.SetActive(false);

			// PvP option is locked until they've gone through enter mission select
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/BattleButtonsWidget/InvadeButtons/InvadeButtonLocked").interactable = false;

			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/BattleButtonsWidget/InvadeButtons/InvadeButton").interactable = false;

			// Overlay buttons stay disabled until OnMissionsClicked re-enables them.
			OverlayUI.Instance.EnableAllButtons(false);

			// only keep mission button clickable
			missionButtonRectTransform.GetComponent<Button>().interactable = true;
		}

		private void PlayStarterPackButtonWiggle()
		{
			// Playing state "Wiggle" on layer 0 from normalized time 0 restarts the animation on
			// every tick.
			starterPackButtonWiggleAnimator.Play("Wiggle", 0, 0);
		}

		private void PlayGiftsButtonWiggle()
		{
			giftsButtonWiggleAnimator.Play("Wiggle", 0, 0);
		}

		/// <summary>
		/// The purchase may have used up the offer, so visibility is decided again.
		/// </summary>
		private void OnPurchaseComplete(Bundle bundle)
		{
			UpdateSaleButton();
		}

		#region Interactive/TTI

		/// <summary>
		/// On the first call, records real seconds since startup under "LF:INTERACTIVE", skipping
		/// any event that CreateEvent returns as null. The flag is cleared even when no event was
		/// created, so it is never retried.
		/// </summary>
		public static void TryTrackInteractive()
		{
			if (FirstTimeView)
			{
				AnalyticsEvent landingInteractiveMetric = AnalyticsManager.CreateEvent("LF:INTERACTIVE");
				if (landingInteractiveMetric != null)
				{
					landingInteractiveMetric.AddMetric("ElapsedTime", Time.realtimeSinceStartup);
					AnalyticsManager.RecordEvent(landingInteractiveMetric);
				}

				AnalyticsEvent ttiMetric = AnalyticsManager.CreateEvent("TTI");
				if (ttiMetric != null)
				{
					ttiMetric.AddMetric("TTI", Time.realtimeSinceStartup);
				}
				FirstTimeView = false;
			}
		}

		/// <summary>
		/// Fired when this GameState becomes the visible GameState.
		/// Call this when there are no transitions.
		/// Will be called by the GameStateMachine automatically after a state transition.
		/// </summary>
		public void OnVisible()
		{
		}

		#endregion

		/// <summary>
		/// Removes the static event handlers and repeating invokes that Init and ActivateSaleButton
		/// added, so a disposed screen is no longer called back.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			PaymentsManager.PurchaseComplete -= OnPurchaseComplete;
			AlertCountManager.AlertChangedEvent -= UpdateAlerts;

			CancelInvoke("PlayStarterPackButtonWiggle");
			CancelInvoke("PlayGiftsButtonWiggle");

			starterPackButtonWiggleAnimator = null;
			giftsButtonWiggleAnimator = null;

			if (gachaBoxEventButton != null)
			{
				gachaBoxEventButton.Dispose();
				gachaBoxEventButton = null;
			}
		}

		/// <summary>
		/// If the tutorial event is still pending, hides the tip, marks it complete and re-enables
		/// the overlay before LandingState takes over.
		/// </summary>
		public void OnMissionsClicked()
		{
			if (FTUEManager.CheckEvent("FTUE_ENTER_MISSION_SELECT_FROM_MANAGE", false))
			{
				FTUETip.Hide();
				FTUEManager.MarkFTUEEventComplete("FTUE_ENTER_MISSION_SELECT_FROM_MANAGE");
				OverlayUI.Instance.EnableAllButtons(true);
			}

			State.OnMissionsClicked();
		}

		/// <summary>
		/// The fortress is fetched asynchronously. A valid fortress moves on to PvP. An invalid one
		/// picks its message by cost: for example, cost 120 against a limit of 100 gives the
		/// exceeded-cost text. Both invalid messages offer a route to fortress editing, and a
		/// failed fetch shows the connectivity popup.
		/// </summary>
		public void OnPvPClicked()
		{					
			if (!PlayerModel.Instance.IsPvPUnlocked)
			{
                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("unlocks_at_level", new StringList { PlayerRequirementManager.GetRequirementValue("pvp_requirement") }), Localization.Get("ok"), null);
            }
            else
            {
                PlayerModel.Instance.GetFortress(fortressVO =>
                {
                    if (fortressVO.FortressDef.IsValidFortress)
                    {
                        State.OnPvPClicked();
                    }
                    else
                    {
                        if (fortressVO.UserFortressStats.Cost > PlayerModel.Instance.DeckCostLimit)
                        {
                            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_exceeded_cost_limit"), Localization.Get("manage"), this.OnFortressInvalidBtnClick);
                        }
                        else
                        {
                            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("fortress_is_invalid"), Localization.Get("manage"), this.OnFortressInvalidBtnClick);
                        }
                    }
                }, response =>
                {
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("connectivity_issue"), Localization.Get("ok"));
                });
            }
		}

		/// <summary>
		/// Same checks as OnPvPClicked, but a valid fortress opens the leaderboard.
		/// </summary>
		public void OnLeaderboardClicked()
		{
			if (!PlayerModel.Instance.IsPvPUnlocked)
			{
                OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("unlocks_at_level", new StringList { PlayerRequirementManager.GetRequirementValue("pvp_requirement") }), Localization.Get("ok"), null);
            }
            else
            {
                PlayerModel.Instance.GetFortress(fortressVO =>
                {
                    if (fortressVO.FortressDef.IsValidFortress)
                    {
                        State.ShowLeaderboard();
                    }
                    else
                    {
                        if (fortressVO.UserFortressStats.Cost > PlayerModel.Instance.DeckCostLimit)
                        {
                            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("validate_fortress_exceeded_cost_limit"), Localization.Get("manage"), this.OnFortressInvalidBtnClick);
                        }
                        else
                        {
                            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("fortress_is_invalid"), Localization.Get("manage"), this.OnFortressInvalidBtnClick);
                        }
                    }
                }, response =>
                {
                    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("connectivity_issue"), Localization.Get("ok"));
                });
            }
		}

		public void EnableAllButtons(bool enabled)
		{
			// Passing true also includes buttons on inactive children.
			foreach (Button button in cachedTransform.GetComponentsInChildren<Button>(true))
			{
				button.interactable = enabled;
			}
		}

        /// <summary>
        /// Popup callback that opens unit management on the fortress-edit screen.
        /// </summary>
        public void OnFortressInvalidBtnClick(BasePopupState popupState)
        {
            GameStateController.Instance.ShowUnitManagement(UnitManagement.UnitManagementUI.States.EditFortress);
        }

		public void OnChatClicked()
		{
			State.OnChatClicked();
		}

		public void OnCheckInClicked()
		{
			State.ShowDailyRewardPopup();
		}

		public void OnNewsClicked()
		{
			State.ShowMOTDPopup(false, true);
		}

		public void OnMailClicked()
		{
			State.ShowInbox();
		}

		public void OnStarterPackClicked()
		{
			State.OnStarterPackClicked();
		}

		public void OnPlatformButtonClicked()
		{
			State.ShowPlatformPopup();
		}

		/// <summary>
		/// Handler for AlertChangedEvent. It refreshes every badge, whichever alert changed.
		/// </summary>
		public void UpdateAlerts()
		{
			foreach (AlertNotif button in buttonAlertNotifs)
			{
				button.UpdateView();
			}
		}

		public void OnClickIncentivizedInvites()
		{
			State.OnClickIncentivizedInvites();
		}
	}
}
