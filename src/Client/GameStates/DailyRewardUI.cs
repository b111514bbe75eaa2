/*
 * Popup view for daily check-ins. Awake shows a spinner, and Init builds a six-week calendar grid
 * around the offset date. Popuplate runs once data arrives: it creates a RewardSetView for each
 * reachable tier, sets the button label and shows the content. UpdateCheckIns marks check-in dates
 * on the calendar and refreshes every tier. A new check-in goes through RegisterCheckIn, which
 * marks today's cell and updates the data, and then OnCheckedActiveComplete, which refreshes
 * counts and tiers with effects. The check-in button stays disabled until data arrives and while a
 * check-in is pending.
 */
using TMPro;
using System;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Poker.Client.DailyRewards;

namespace Poker.Client.GameStates
{
	public class DailyRewardUI : BaseGameStateUI<DailyRewardState>
	{
		public static readonly string UniqueID = "UI/Popup/DailyRewardPopup/DailyRewardPopup";

		private DailyRewardsData dailyRewardsData;

		public Action OnClickCloseCallback = null;
		public Action OnClickCheckInCallback = null;

		private TextMeshProUGUI checkInCountText;
		/// <summary>
		/// Localization keys indexed by month number minus one.
		/// </summary>
		private static string[] monthMap = new string[]
		{
			"month_january", "month_februrary", "month_march", "month_april", 
			"month_may",	 "month_june",		"month_july",	"month_august", 
			"month_september","month_october",	"month_november","month_december"
		};

		private Transform cachedTransform;
		private DateTime anchorTime;

		public void Awake()
		{
			InitCamera();

			cachedTransform = transform;

			// show loader until the content is populated
			cachedTransform.FindChild("Content/Spinner").gameObject.SetActive(true);
			cachedTransform.FindChild("Content/Rewards").gameObject.SetActive(false);

			// The button starts labelled close; Popuplate relabels it once it knows whether today
			// is checked in.
			Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/CheckInButton/Text").text = Localization.Get("close");
		}

		public override void Init()
		{
			base.Init();

			// check in
			checkInCountText = Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/CheckIn/Value");
			checkInCountText.gameObject.SetActive(false);

			// calendar
			int month = DateTime.Now.Month - 1;

			// DateTime.Month runs 1 to 12, so the index is 0 to 11 and this fallback to the first
			// entry is a guard only.
			if(month < 0 || month >= monthMap.Length)
			{
				month = 0;
			}

			Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Calendar/Month").text = Localization.Get(monthMap[month]);

			Transform monthPrefab = cachedTransform.FindChild("Content/Calendar/CalendarRow");
			Transform itemPrefab = monthPrefab.FindChild("CalendarDateItem");
			monthPrefab.gameObject.SetActive(false);
			itemPrefab.gameObject.SetActive(false);

			// The grid is built around the offset date, so a nonzero daysOffset can show a
			// different month.
			DateTime referenceTime = DateTime.Now.AddDays(DailyRewardState.daysOffset);

			DateTime firstDayOfMonth = new DateTime(referenceTime.Year, referenceTime.Month, 1);
			DateTime date = firstDayOfMonth;
			
			// cal start back until sunday
			if (date.DayOfWeek != DayOfWeek.Sunday)
			{
				// DayOfWeek counts Sunday as 0, so its value is the number of days to step back; a
				// month starting on Wednesday (3) begins the grid three days earlier.
				int offset = (int)date.DayOfWeek;
				date = date.AddDays(-offset);
			}

			const int MAX_WEEKS = 6; // this gaurantees the current month will show

			// Six rows give 42 cells: a 31-day month starting on Saturday needs 6 + 31 = 37 cells,
			// more than five rows hold.
			for (int week = 0; week < MAX_WEEKS; week++)
			{
				Transform weekObject = GameObject.Instantiate(monthPrefab) as Transform;
				weekObject.SetParent(monthPrefab.parent, false);
				weekObject.gameObject.SetActive(true);

				for (int day = 0; day < 7; day++)
				{
					Transform dateTrans = GameObject.Instantiate(itemPrefab) as Transform;
					dateTrans.SetParent(weekObject, false);
					dateTrans.gameObject.SetActive(true);

					CalendarDateItem dateItem = dateTrans.GetComponent<CalendarDateItem>();
					dateItem.Init(this, date, firstDayOfMonth.Month, DateTime.Now.AddDays(DailyRewardState.daysOffset));

					date = date.AddDays(1.0);
				}
			}

			EnableCheckInButton(false);   // make sure the user cannot submit until we know if the user has already checked in
		}

		void UpdateCheckIns(bool playCheckInFx)
		{
			// With no check-ins the counter stays hidden and no dates are marked, but the tiers
			// below are still refreshed.
			if (dailyRewardsData.CheckIns.Count == 0)
			{
				checkInCountText.gameObject.SetActive(false);
			}
			else
			{
				checkInCountText.gameObject.SetActive(true);
				checkInCountText.text = dailyRewardsData.CheckIns.Count.ToString();

				if (playCheckInFx)
				{
					Core.GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/CheckIn").Play(Animator.StringToHash("Checked"), 0, 0);
				}

				if (dailyRewardsData.AllRewardsClaimed)
				{
					// show close
					Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/CheckInButton/Text").text = Localization.Get("close");

					Core.ESCKeyHandler.AddListener(OnClickClose);
				}

				CalendarDateItem[] dates = transform.GetComponentsInChildren<CalendarDateItem>();

				// Every check-in is compared with every cell, including days from adjacent months
				// shown in the grid; playCheckInFx is passed on to each match.
				foreach (Poker.Client.DailyRewards.CheckIn checkIn in dailyRewardsData.CheckIns)
				{
					foreach (CalendarDateItem date in dates)
					{
						if (checkIn.Match(date.DateTime))
						{
							date.MarkCheckIn(playCheckInFx);
						}
					}
				}
			}

			RewardSetView[] rewardSets = transform.GetComponentsInChildren<RewardSetView>();

			foreach (RewardSetView rewardSet in rewardSets)
			{
				// firstUpdate is false here, so a tier that newly crosses its threshold plays its
				// ReadyToClaim animation at once.
				rewardSet.UpdateRewards(dailyRewardsData, false);
			}
		}

		public void OnClickClose()
		{
			Core.ESCKeyHandler.RemoveListener(OnClickClose);
			
			if(OnClickCloseCallback != null)
			{
				OnClickCloseCallback();
			}
		}

		public void OnClickCheckIn()
		{
			if (dailyRewardsData.HasCheckedIn(DateTime.Now) || dailyRewardsData.AllRewardsClaimed)
			{
				// already checked in, just exit
				OnClickClose();
			}
			else
			{
				// Disabled before the callback so repeated taps send a single check-in;
				// OnCheckedActiveComplete enables it again.
				EnableCheckInButton(false);

				if (OnClickCheckInCallback != null)
				{
					OnClickCheckInCallback();
				}
			}
		}

		public void EnableCheckInButton(bool enable)
		{
			cachedTransform.FindChildComponent<UnityEngine.UI.Button>("Content/CheckInButton").interactable = enable;
		}

		public void Popuplate(DailyRewardsData dailyRewardsData)
		{
			this.dailyRewardsData = dailyRewardsData;

			// rewards
			Transform rewardTierPrefab = transform.FindChild("Content/Rewards/RewardTier");
			rewardTierPrefab.gameObject.SetActive(false);

			DateTime referenceTime = DateTime.Now.AddDays(DailyRewardState.daysOffset);
			int numDaysInMonth = DateTime.DaysInMonth(referenceTime.Year, referenceTime.Month);
			// Example: with 5 check-ins on day 10 of a 30-day month, 5 + (30 - 10 + 1) - 1 = 25,
			// so tiers needing more than 25 check-ins are not created.
			int totalNumberOfCheckIns = dailyRewardsData.CheckIns.Count + (numDaysInMonth - referenceTime.Day + 1) - 1;   // number of days left in this month + number of claimed checkins

			foreach (Poker.Client.DailyRewards.RewardSet set in dailyRewardsData.RewardSets)
			{
				// The loop stops instead of skipping, so every set after the first out-of-reach
				// one is dropped; sets must come in ascending CheckInCount order for all reachable
				// tiers to show.
				if (set.CheckInCount > totalNumberOfCheckIns)
				{
					// stop creating rewards as we have already reached the max number of checkins we could ever have
					break;
				}

				Transform rewardTrans = GameObject.Instantiate(rewardTierPrefab) as Transform;
				RewardSetView rewardView = rewardTrans.GetComponent<RewardSetView>();
				// Init runs before the clone is parented and activated, so its child lookups and
				// default button states are ready before UpdateRewards.
				rewardView.Init(this, set);

				rewardTrans.SetParent(rewardTierPrefab.parent, false);
				rewardTrans.gameObject.SetActive(true);

				rewardView.UpdateRewards(dailyRewardsData, true);
			}

			bool hasChecked = dailyRewardsData.HasCheckedIn(DateTime.Now);   // need to know if this was an existing record
			Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Content/CheckInButton/Text").text = Localization.Get(hasChecked ? "close" : "daily_reward_check_in");

			if (hasChecked)
			{
				Core.ESCKeyHandler.AddListener(OnClickClose);
			}

			// need to show content instead of loader
			cachedTransform.FindChild("Content/Spinner").gameObject.SetActive(false);
			cachedTransform.FindChild("Content/Rewards").gameObject.SetActive(true);

			EnableCheckInButton(true);   // safe to submit now

			// This runs UpdateRewards a second time on each new tier; their state guard stops the
			// unlock animation from replaying.
			UpdateCheckIns(false);
		}

		public void RegisterCheckIn()
		{
			// find which date item this check in belongs to and mark as checked in
			CalendarDateItem[] dates = GetComponentsInChildren<CalendarDateItem>();

			foreach (CalendarDateItem date in dates)
			{
				// Only the first cell flagged IsToday is marked.
				if (date.IsToday)
				{
					date.MarkCheckIn(true);
					break;
				}
			}

			// The check-in is added to the local data so later HasCheckedIn and count checks
			// include it without a new fetch.
			dailyRewardsData.AddCheckIn(DateTime.Now.AddDays(DailyRewardState.daysOffset));

			Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/CheckInButton/Text").text = Localization.Get("close");

			Core.ESCKeyHandler.AddListener(OnClickClose);
		}

		public void OnCheckedActiveComplete()
		{
			// Refreshes counts, dates and tiers with effects; the button label was already set to
			// close by RegisterCheckIn.
			UpdateCheckIns(true);
			EnableCheckInButton(true);  // show close button
		}
	}
}
