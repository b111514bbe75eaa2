/*
 * One day cell in the daily reward calendar. Init stores the date and the owning UI, shows the day
 * number and picks an animator state. The state is Disabled for days outside the shown month,
 * Active for the given today, and Idle otherwise. MarkCheckIn switches the cell to a checked
 * state, and the cell's animation calls back into DailyRewardUI when it finishes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    public class CalendarDateItem : MonoBehaviour
    {
        DateTime dateTime;

        DailyRewardUI dailyRewardUI;

        /// <summary>
        /// Gets the CalendarDateItem's DateTime instance
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                return dateTime;
            }
        }

        public bool IsToday
        {
            get
            {
                // Only year, month and day are compared, so any time on the same local day counts.
                // The device clock is read on every access, unlike Init, which uses the today
                // passed in.
                DateTime today = DateTime.Now;

                bool isToday = (today.Year == dateTime.Year &&
                                today.Month == dateTime.Month &&
                                today.Day == dateTime.Day);

                return isToday;
            }
        }

        public void Init(DailyRewardUI dailyRewardUI, DateTime dateTime, int activeMonth, DateTime today)
        {
            this.dailyRewardUI = dailyRewardUI;
            this.dateTime = dateTime;

            gameObject.SetActive(true);

            Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Date").text = dateTime.Day.ToString();

            // check for current month
            if (activeMonth != this.dateTime.Month)
            {
                // The month check runs first, so a day from a neighbouring month is Disabled even
                // when it is today.
                GetComponent<Animator>().Play(Animator.StringToHash("Disabled"), 0);
            }
            else if (dateTime.Year == today.Year && dateTime.Month == today.Month && dateTime.Day == today.Day)
            {
                GetComponent<Animator>().Play(Animator.StringToHash("Active"), 0);
            }
            else
            {
                GetComponent<Animator>().Play(Animator.StringToHash("Idle"), 0);
            }
        }

        public void MarkCheckIn(bool playFx)
        {
            // check for today
            if (dateTime.Year == DateTime.Now.Year &&
                dateTime.Month == DateTime.Now.Month &&
                dateTime.Day == DateTime.Now.Day)
            {
                // For today's cell, true plays CheckIn and false plays CheckedActive; every other
                // day plays Checked.
                GetComponent<Animator>().Play(Animator.StringToHash(playFx ? "CheckIn" : "CheckedActive"), 0);
            }
            else
            {
                GetComponent<Animator>().Play(Animator.StringToHash("Checked"), 0);
            }
        }

        /// <summary>
        /// Called AFTER play complete animation (within animation state timeline)
        /// </summary>
        public void OnCheckedActiveComplete()
        {
            // Needs Init to have stored dailyRewardUI first.
            dailyRewardUI.OnCheckedActiveComplete();
        }
    }
}
