/*
 * Drives one recruitment card. Init caches child widgets by fixed paths under Content and sets up
 * the alert. UpdateView then reads the active definition for the card's type and fills the name,
 * costs, currency balance, countdown, background and alert count, or hides the card. Taps reach
 * OnSelectSingle and OnSelectTen, which raise SelectedGachaEvent with 1 or 10, and the end of the
 * countdown raises GachaEventEnded. Init must run before UpdateView or TryShowFTUE, since both use
 * the cached transform and widgets. Dispose removes the countdown keyed on this instance and
 * disposes the teaser.
 */
using UnityEngine;
using UnityEngine.UI;


using TMPro;

using System;

using Core;

using Poker.Client.UI;

using Poker.Shared.DataModel;
using Poker.Shared.Managers;

using Poker.Client.FTUE;
using Poker.Client.UI.FTUE;

namespace Poker.Client.GameStates.Gacha {
	using Shared = Poker.Shared;
	public class GachaSelectorItem : MonoBehaviour {
		/// <summary>
		/// Listeners receive the card's type and the number of pulls, 1 or 10.
		/// </summary>
		public delegate void SelectedDelegate(GachaDef.GachaTypes gachaType, int count);
		public event SelectedDelegate SelectedGachaEvent;
		/// <summary>
		/// Raised when the countdown created in TryInitTimer reaches its end; it carries no data.
		/// </summary>
		public event Action GachaEventEnded;


		/// <summary>
		/// Stays Invalid until Init assigns it.
		/// </summary>
		private GachaDef.GachaTypes gachaType = GachaDef.GachaTypes.Invalid;

		private TextMeshProUGUI nameLabel = null;
		private TextMeshProUGUI timerLabel = null;
		private TextMeshProUGUI buySingleCostLabel = null;
		private TextMeshProUGUI buyTenCostLabel = null;
		private TextMeshProUGUI currencyCountLabel = null;

		private BundledImage backgroundImage = null;

		private GameObject timerContainer = null;

		private AlertNotif alertNotif = null;

		private GachaSelectorItemUnitTeaser unitTeaser = null;

		private Transform myTransform;

		public GachaDef.GachaTypes GachaType {
			get { return gachaType; }
		}

		public void Init(GachaDef.GachaTypes gachaType) {
			this.gachaType = gachaType;
			myTransform = transform;

			// The Special label may be absent from the hierarchy, so it is filled only when found;
			// the button labels below are looked up without a check and must exist.
			TextMeshProUGUI specialLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Content/Special");
			if (specialLabel != null) {
				specialLabel.text = Localization.Get("special_event");
			}

			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Content/Button1/Text").text = Localization.Get("recruit_label_1");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Content/Button2/Text").text = Localization.Get("recruit_label_10");

			nameLabel = Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Content/Label");

			timerContainer = myTransform.FindChild("Content/Timer").gameObject;
			timerLabel = Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Content/Timer/Text");
			
			buySingleCostLabel = Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Content/Button1/Layout/Cost");
			buyTenCostLabel = Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Content/Button2/Layout/Cost");
			currencyCountLabel = Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(myTransform, "Content/CurrencyContainer/Value");

			backgroundImage = Core.GameObjectUtils.FindChildComponent<BundledImage>(myTransform, "Content/ImageBacking/ImageMask/Image");

			alertNotif = Core.GameObjectUtils.FindChildComponent<AlertNotif>(myTransform, "Content/Alert");
			// The alert is activated and given the key from GetAlertNotifKey, the same key
			// UpdateAlerts later writes counts under.
			alertNotif.gameObject.SetActive(true);
			alertNotif.Init(GetAlertNotifKey(gachaType));

			unitTeaser = Core.GameObjectUtils.FindChildComponent<GachaSelectorItemUnitTeaser>(myTransform, "Content/ImageBacking/ImageMask");
		}

		public void Dispose() {
			// Countdowns are keyed on this instance, matching the key passed in TryInitTimer.
			CountdownController.DestroyCountdown(this);

			if (unitTeaser != null) {
				unitTeaser.Dispose();
			}
			unitTeaser = null;
		}

		/// <summary>
		/// Returns whether the premium-recruit tutorial step is pending. While it is, the premium
		/// card points a tip at Button1 and disables Button2, and any other card disables both
		/// buttons; CanShowItem also hides non-premium cards during that step.
		/// </summary>
		public bool TryShowFTUE() {
			bool retVal = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT", false);
			if (retVal) {
				if (gachaType == GachaDef.GachaTypes.Premium) {
					// Layout is forced first so that Button1's world position is current before it
					// is turned into a screen point.
					Canvas.ForceUpdateCanvases();

					FTUEEvent evt = FTUEManager.FindEvent("FTUE_SELECT_PREMIUM_RECRUIT");
					RectTransform nonCostButtonRT = GameObjectUtils.FindChildComponent<RectTransform>(myTransform, "Content/Button1");
					int tipSize = evt.GetActionDataInt("tip_size", 250);
					// When the event data has no tip_side the tip goes on Top; tip_size defaults
					// to 250.
					FTUETip.Sides tipSide = EnumUtils.StringToEnum<FTUETip.Sides>(evt.GetActionDataString("tip_side", string.Empty), FTUETip.Sides.Top);
					FTUETip.Show(
						UIContainer.Instance.UICamera.WorldToScreenPoint(nonCostButtonRT.position), 
						tipSize,
						tipSide,
						evt.BodyStringId,
						evt.GetActionDataBool("show_hand_tap", false)
					);

					Button selectPremiumButton = GameObjectUtils.FindChildComponent<Button>(myTransform, "Content/Button2");
					selectPremiumButton.interactable = false;

				} else {
					Button selectStandardButton = GameObjectUtils.FindChildComponent<Button>(myTransform, "Content/Button1");
					selectStandardButton.interactable = false;

					Button selectPremiumButton = GameObjectUtils.FindChildComponent<Button>(myTransform, "Content/Button2");
					selectPremiumButton.interactable = false;
				}
			}

			return retVal;
		}

		public void UpdateView(int index) {
			GachaDef gachaDef = Shared.Managers.GachaDefinitionManager.GetActiveGachaDefByType(gachaType);
			// A rejected definition hides the card and nothing else is refreshed; otherwise the
			// card is placed by SortOrder among its siblings and every shown value is rewritten.
			if (!CanShowItem(gachaDef)) {
				gameObject.SetActive(false);
				return;
			}

			myTransform.SetSiblingIndex(gachaDef.SortOrder);

			nameLabel.text = Localization.Get(gachaDef.DisplayNameId);

			buySingleCostLabel.text = gachaDef.CostForOne.ToString();
			buyTenCostLabel.text = gachaDef.CostForTen.ToString();

			UpdateCurrencyCountLabels(gachaDef);

			TryInitTimer(gachaDef);

			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
			}

			// An empty background key falls back to the premium selector image.
			string assetKey = string.IsNullOrEmpty(gachaDef.StandardGachaBackgroundAssetKey) ? "img_gacha_selector_premium" : gachaDef.StandardGachaBackgroundAssetKey;
			backgroundImage.LoadImage(assetKey, true);

			UpdateAlerts();
		}

		/// <summary>
		/// Rejects three cases: no active definition, a PvP-currency definition while PvP is
		/// locked, or the premium tutorial step pending on a non-premium type.
		/// </summary>
		private bool CanShowItem(GachaDef gachaDef) {
			if (gachaDef == null) { return false; }
			if (gachaDef.CurrencyType == PlayerModel.CurrencyTypes.PvP &&
				PlayerModel.Instance.IsPvPUnlocked == false) {
				return false;
			}
			if (FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT", false) &&
				gachaDef.GachaType != GachaDef.GachaTypes.Premium) {
				return false;
			}
			
			return true;
		}

		private void UpdateCurrencyCountLabels(GachaDef gachaDef) {
			// Currency types other than these three leave the label's previous text unchanged.
			switch (gachaDef.CurrencyType) {
				case PlayerModel.CurrencyTypes.Premium:
					currencyCountLabel.text = PlayerModel.Instance.HardCurrency.ToString();
					break;
				case PlayerModel.CurrencyTypes.Social:
					currencyCountLabel.text = PlayerModel.Instance.SocialCurrency.ToString();
					break;
				case PlayerModel.CurrencyTypes.PvP:
					currencyCountLabel.text = PlayerModel.Instance.PvPCurrency.ToString();
					break;
			}
		}

		/// <summary>
		/// No active calendar event hides the timer. If the event has an end time, the timer is
		/// shown, cleared and given a countdown that updates the label each tick and calls
		/// OnEventEnded at the end. If no end time is found, the container keeps its previous
		/// state.
		/// </summary>
		private void TryInitTimer(GachaDef gachaDef) {
			CalendarEventDef calendarEventDef = CalendarEventManager.GetActiveGachaEvent(gachaDef.Id);
			if (calendarEventDef == null) {
				if (timerContainer.activeSelf) {
					timerContainer.SetActive(false);
				}
				return;
			}

			DateTime endDateTime;
			if (CalendarEntryManager.TryGetEndDateTime(calendarEventDef.CalendarEntryId, out endDateTime)) {
				if (!timerContainer.activeSelf) {
					timerContainer.SetActive(true);
				}

				timerLabel.text = string.Empty;
				CountdownController.CreateCountdown(this, endDateTime, OnUpdateTextWithCountdown, OnEventEnded);
			}
		}

		private void OnUpdateTextWithCountdown(object key, TimeSpan timeRemaining) {
			// The remaining TimeSpan is passed to the localized format as its argument.
			timerLabel.text = Localization.Get("ends_in_countdown_timer", null, timeRemaining);
		}

		private void OnEventEnded(object key) {
			if (GachaEventEnded != null) {
				GachaEventEnded.Invoke();
			}
		}

		public void OnSelectSingle() {
			if (SelectedGachaEvent != null) {
				SelectedGachaEvent.Invoke(gachaType, 1);
			}
		}

		public void OnSelectTen() {
			if (SelectedGachaEvent != null) {
				SelectedGachaEvent.Invoke(gachaType, 10);
			}
		}

		/// <summary>
		/// Counts are refreshed only for a definition the card can show; the count comes from the
		/// currency type and the player's balance of that currency.
		/// </summary>
		private void UpdateAlerts() {
			GachaDef gachaDef = Shared.Managers.GachaDefinitionManager.GetActiveGachaDefByType(gachaType);
			if (gachaDef != null &&
				(gachaDef.CurrencyType != PlayerModel.CurrencyTypes.PvP ||
				 PlayerModel.Instance.IsPvPUnlocked)) {
				int availableGachaCount = GachaDefinitionManager.GetAvailableGachaCount(
					gachaDef.CurrencyType,
					PlayerModel.Instance.GetCurrencyAmtByType(gachaDef.CurrencyType)
				);
				AlertCountManager.SetAlertCount(GetAlertNotifKey(gachaType), availableGachaCount);
				alertNotif.UpdateView();
			}
		}

		public static string GetAlertNotifKey(GachaDef.GachaTypes gachaType) {
			// For example, Premium gives "gacha_selector_premium".
			return "gacha_selector_" + gachaType.ToString().ToLower();
		}
	}
}
