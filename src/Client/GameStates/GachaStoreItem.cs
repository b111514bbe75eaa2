/*
 * One store entry for a single draw definition. Init starts its artwork loads, sets up an optional
 * event countdown, and shows a badge counting the draws the player can afford now. It keeps that
 * badge current by listening to the player's balance in the draw's currency. Clicks and the end of
 * the countdown are passed to the owning list through the Click and EventFinished events. Init
 * must run before any other method, since they all read gachaDef and the child objects it finds.
 * Dispose must run before the entry is destroyed, to drop its subscriptions on the shared player
 * model and the image loaders.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Core;
using Poker.Client.Analytics;
using Poker.Client.FTUE;
using Poker.Client.GameStates;
using Poker.Client.UI;
using Poker.Client.UI.FTUE;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;

namespace Poker.Client.GameStates
{
	public class GachaStoreItem : MonoBehaviour
	{
		/// <summary>
		/// Raised with this entry when it is tapped; the owner reads the entry's GachaDef to decide
		/// what to open.
		/// </summary>
		public delegate void ClickHandler(GachaStoreItem item);

		/// <summary>
		/// Raised when the entry's time-limited event countdown reaches its end, so the owner can
		/// take the entry out of the list.
		/// </summary>
		public delegate void EventFinishedHandler(GachaStoreItem item);

		public event GachaStoreItem.ClickHandler Click;

		public event GachaStoreItem.EventFinishedHandler EventFinished;

		public GachaDef GachaDef
		{
			get
			{
				return this.gachaDef;
			}
		}

		public virtual void Init(GachaDef gachaDef)
		{
			this.gachaDef = gachaDef;
			this.cachedTransform = base.transform;
			this.canvasGroup = this.cachedTransform.GetComponent<CanvasGroup>();
			this.dropshipIconBundledImage = GameObjectUtils.FindChildComponent<BundledImage>(base.transform, "DropshipIcon");
			backgroundBundledImage = GameObjectUtils.FindChildComponent<BundledImage>(transform,"ImageMask/Image");
			// Each image that starts loading raises numBundledImagesToLoad, so
			// OnBundledImageLoaded knows how many completions to wait for. An entry with both keys
			// set waits for two.
			if (!string.IsNullOrEmpty(gachaDef.StoreDropshipIconAssetKey) && this.dropshipIconBundledImage != null)
			{
				this.numBundledImagesToLoad++;
				this.dropshipIconBundledImage.ImageLoadedCallback += new System.Action(this.OnBundledImageLoaded);
				this.dropshipIconBundledImage.LoadImage(gachaDef.StoreDropshipIconAssetKey, true);
			}
			else if (this.dropshipIconBundledImage != null)
			{
				this.dropshipIconBundledImage.gameObject.SetActive(false);
			}
			// The background is used without a null check, so every store prefab needs a
			// BundledImage child at ImageMask/Image.
			if (!string.IsNullOrEmpty(gachaDef.StoreBackgroundAssetKey))
			{
				this.numBundledImagesToLoad++;
				backgroundBundledImage.ImageLoadedCallback += new System.Action(this.OnBundledImageLoaded);
				backgroundBundledImage.LoadImage(gachaDef.StoreBackgroundAssetKey, false);
				
			} else {
				backgroundBundledImage.gameObject.SetActive(false);
			}
			this.timer = this.cachedTransform.FindChild("Timer");
			Gacha_CalendarEventEffect gachaEvent = CalendarEventManager.GetGachaEvent(gachaDef.Id);
			// A countdown is only set up for draws that require an event and have a calendar
			// event; all other entries hide the timer.
			if (gachaDef.RequiresEvent && gachaEvent != null)
			{
				DateTime endTime = System.DateTime.Now;
				CalendarEventDef eventDef = CalendarEventManager.GetEventDef(gachaEvent.EventId);
				if (eventDef != null)
				{
					if (CalendarEntryManager.TryGetEndDateTime(eventDef.CalendarEntryId, out endTime))
					{
						// The entry itself is the countdown key. Ticks go to OnUpdateTimeLeft and
						// the end goes to OnOutOfTimeForActive.
						CountdownController.CreateCountdown(this, endTime, delegate(object key, TimeSpan timeRemaining)
						{
							this.OnUpdateTimeLeft(key, timeRemaining);
						}, delegate(object key)
						{
							this.OnOutOfTimeForActive(key);
						});
					}
					// The timer is shown once the event definition is found, whether or not an end
					// time was found.
					this.timer.gameObject.SetActive(true);
				}
			}
			else
			{
				this.timer.gameObject.SetActive(false);
			}
			// The badge key comes from the draw id: an Id of "Premium_01" gives
			// "gacha_store_item_premium_01". Entries with the same id therefore share one alert
			// count.
			this.alertNotifId = this.getAlertNotifKey();
			this.alertNotif = GameObjectUtils.FindChildComponent<AlertNotif>(this.cachedTransform, "Alert");
			// The badge is switched on here, but UpdateAlert may hide it again at once when the
			// currency is PvP and PvP is still locked.
			this.alertNotif.gameObject.SetActive(true);
			this.alertNotif.Init(this.alertNotifId);
			// Fills the badge from the current balance; later changes arrive through the listener
			// registered on the next line.
			this.UpdateAlert(PlayerModel.Instance.GetCurrencyAmtByType(gachaDef.CurrencyType));
			this.SetCurrencyUpdateListener();
		}

		/// <summary>
		/// Removing with a new delegate instance works because delegates compare equal by target
		/// and method. gachaDef must not have changed since Init, because it decides which currency
		/// listener is removed.
		/// </summary>
		public void Dispose()
		{
			if (this.dropshipIconBundledImage != null)
			{
				this.dropshipIconBundledImage.ImageLoadedCallback -= new System.Action(this.OnBundledImageLoaded);
			}
			if (this.backgroundBundledImage != null)
			{
				this.backgroundBundledImage.ImageLoadedCallback -= new System.Action(this.OnBundledImageLoaded);
			}
			this.UnSetCurrencyUpdateListener();
		}

		private void OnBundledImageLoaded()
		{
			// Both spinners are hidden together, only after the last expected load reports in.
			// With both keys set, the first callback makes the count 1 of 2 and does nothing; the
			// second makes it 2 of 2.
			if (++this.numBundledImagesLoaded >= this.numBundledImagesToLoad)
			{
				if (this.dropshipIconBundledImage != null)
				{
					this.dropshipIconBundledImage.HideLoadingSpinner();
				}
				this.backgroundBundledImage.HideLoadingSpinner();
			}
		}

		/// <summary>
		/// Returns true only for the premium entry while the premium-entry tutorial step is
		/// pending, after showing a tip at this entry. While that step is pending, every other
		/// entry is dimmed to alpha 0.15 and made non-interactable.
		/// </summary>
		public bool TryShowFTUE()
		{
			float d = 0.15f;
			bool flag = FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT_STORE_ENTRY", false);
			if (flag)
			{
				if (this.gachaDef.GachaType == GachaDef.GachaTypes.Premium)
				{
					// Forces a layout pass so cachedTransform.position is the laid-out spot where
					// the tip is placed.
					Canvas.ForceUpdateCanvases();
					FTUEEvent fTUEEvent = FTUEManager.FindEvent("FTUE_SELECT_PREMIUM_RECRUIT_STORE_ENTRY");
					// Tip size, side and hand-tap flag come from the tutorial event's action data,
					// falling back to 250, Bottom and false.
					float num = (float)fTUEEvent.GetActionDataInt("tip_size", 250);
					FTUETip.Sides sides = EnumUtils.StringToEnum<FTUETip.Sides>(fTUEEvent.GetActionDataString("tip_side", string.Empty), FTUETip.Sides.Bottom);
					bool actionDataBool = fTUEEvent.GetActionDataBool("show_hand_tap", false);
					FTUETip.Show(this.cachedTransform.position, (int)num, sides, fTUEEvent.BodyStringId, actionDataBool);
					return true;
				}
				if (this.canvasGroup != null)
				{
					this.canvasGroup.alpha = d;
					this.canvasGroup.interactable = false;
				}
			}
			return false;
		}

		public void OnClick()
		{
			// Tapping the entry while the step is pending marks the step complete and hides the
			// tip before the click is raised.
			if (FTUEManager.CheckEvent("FTUE_SELECT_PREMIUM_RECRUIT_STORE_ENTRY", false))
			{
				FTUEManager.MarkFTUEEventComplete("FTUE_SELECT_PREMIUM_RECRUIT_STORE_ENTRY");
				FTUETip.Hide();
			}
			if (this.Click != null)
			{
				this.Click(this);
			}
		}

		/// <summary>
		/// timer is null when the prefab has no Timer child; the guard skips the text update in
		/// that case. The localized string is formatted with the remaining TimeSpan.
		/// </summary>
		private void OnUpdateTimeLeft(object key, TimeSpan timeRemaining)
		{
			if (this.timer == null)
			{
				return;
			}
			this.timer.GetComponent<TextMeshProUGUI>().text = Localization.Get("ends_in_countdown_timer_days", null, new object[]
			{
				timeRemaining
			});
		}

		private void OnOutOfTimeForActive(object key)
		{
			if (this.EventFinished != null)
			{
				this.EventFinished(this);
			}
		}

		/// <summary>
		/// Subscribes UpdateAlert to the balance event for the draw's currency; currency types with
		/// no case get no live updates. It must match UnSetCurrencyUpdateListener case for case, or
		/// Dispose would leave a subscription on the player model.
		/// </summary>
		private void SetCurrencyUpdateListener()
		{
			switch (this.gachaDef.CurrencyType)
			{
			case PlayerModel.CurrencyTypes.Social:
				PlayerModel.Instance.SocialCurrencyChangedEvent += new PlayerModel.ValueChangedDelegate(this.UpdateAlert);
				break;
			case PlayerModel.CurrencyTypes.Premium:
				PlayerModel.Instance.HardCurrencyChangedEvent += new PlayerModel.ValueChangedDelegate(this.UpdateAlert);
				break;
			case PlayerModel.CurrencyTypes.PvP:
				PlayerModel.Instance.PvPCurrencyChangedEvent += new PlayerModel.ValueChangedDelegate(this.UpdateAlert);
				break;
			case PlayerModel.CurrencyTypes.Soft:
				PlayerModel.Instance.SoftCurrencyChangedEvent += new PlayerModel.ValueChangedDelegate(this.UpdateAlert);
				break;
			}
		}

		private void UnSetCurrencyUpdateListener()
		{
			switch (this.gachaDef.CurrencyType)
			{
			case PlayerModel.CurrencyTypes.Social:
				PlayerModel.Instance.SocialCurrencyChangedEvent -= new PlayerModel.ValueChangedDelegate(this.UpdateAlert);
				break;
			case PlayerModel.CurrencyTypes.Premium:
				PlayerModel.Instance.HardCurrencyChangedEvent -= new PlayerModel.ValueChangedDelegate(this.UpdateAlert);
				break;
			case PlayerModel.CurrencyTypes.PvP:
				PlayerModel.Instance.PvPCurrencyChangedEvent -= new PlayerModel.ValueChangedDelegate(this.UpdateAlert);
				break;
			case PlayerModel.CurrencyTypes.Soft:
				PlayerModel.Instance.SoftCurrencyChangedEvent -= new PlayerModel.ValueChangedDelegate(this.UpdateAlert);
				break;
			}
		}

		/// <summary>
		/// Hides the badge when there is no definition, or when the draw costs PvP currency that is
		/// still locked. Otherwise it stores, under this entry's key, the number of draws that
		/// currencyAmount can buy, and redraws the badge from that count.
		/// </summary>
		public virtual void UpdateAlert(int currencyAmount)
		{
			if (this.gachaDef == null || (this.gachaDef.CurrencyType == PlayerModel.CurrencyTypes.PvP && !PlayerModel.Instance.IsPvPUnlocked))
			{
				this.alertNotif.gameObject.SetActive(false);
				return;
			}
			int availableGachaCountById = GachaDefinitionManager.GetAvailableGachaCountById(this.gachaDef.Id, currencyAmount);
			AlertCountManager.SetAlertCount(this.alertNotifId, availableGachaCountById);
			this.alertNotif.UpdateView();
		}

		private string getAlertNotifKey()
		{
			return "gacha_store_item_" + this.gachaDef.Id.ToLower();
		}

		protected GachaDef gachaDef;

		protected Transform cachedTransform;

		protected Transform timer;

		protected AlertNotif alertNotif;

		protected string alertNotifId;

		protected CanvasGroup canvasGroup;

		protected BundledImage dropshipIconBundledImage;

		protected BundledImage backgroundBundledImage;

		protected int numBundledImagesToLoad;

		protected int numBundledImagesLoaded;
	}
}
