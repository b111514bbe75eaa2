/*
 * News card that shows a daily schedule. Init turns the prefab's first "CalendarItem" into a
 * hidden template, clears both lists, wires the mission label and timer, and calls RefreshView.
 * RefreshView reads the active calendar entries for this card. From them it builds today's rows
 * and a limited set of upcoming-day rows in local time. It also picks the running mission with the
 * earliest end time, loads its image and counts down to its end. When that countdown completes,
 * RefreshView runs again, so the lists and the current mission move on by themselves. Dispose
 * stops the countdown and frees the loaded sprite.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Core;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.MOTD
{
	public class MOTDScrollItem_DailyCalendar : MOTDScrollItem_Common
	{
		#region Variables

		/// <summary>
		/// Hidden template row that each calendar line is cloned from.
		/// </summary>
		private GameObject entryPrefab;
		private Transform todaysContainer;
		private Transform upcomingContainer;
		private GameObject loadSpinner;

		private SpriteManager.SpriteProxy spriteProxy;
		private Image marketingImage;
		private GameObject imageMask;
		private TextMeshProUGUI currentMissionSetLabel;

		private MOTDCalendarEntryDef currentEntryDef;
		#endregion

		#region Init  

		public override bool Init(MOTDEntryDef motdEntryDef, CTAClickedDelegate onCTAClicked)
		{
			base.Init(motdEntryDef, onCTAClicked);

			entryPrefab = cachedTransform.FindChild("TodaysCalendar/CalendarItem").gameObject;
			if (entryPrefab == null)
			{
				Logger.LogError("Missing transform for CalendarItem");
				return false;
			}
			// The template is moved out of TodaysCalendar before DestroyEntries runs, because
			// DestroyEntries removes every child named "CalendarItem". Reversing the order would
			// destroy the template.
			entryPrefab.gameObject.SetActive(false);
			entryPrefab.transform.SetParent(cachedTransform);

			todaysContainer = cachedTransform.FindChild("TodaysCalendar");
			if (todaysContainer == null)
			{
				Logger.LogError("Missing transform for TodaysCalendar");
				return false;
			}
			DestroyEntries(todaysContainer);
			
			upcomingContainer = cachedTransform.FindChild("UpcomingCalendar");
			if (upcomingContainer == null)
			{
				Logger.LogError("Missing transform for UpcomingCalendar");
				return false;
			}
			DestroyEntries(upcomingContainer);

			loadSpinner = cachedTransform.FindChild("TodaysMission/ImageContainer/Spinner").gameObject;
			// Replaces the timer found by base.Init with the one under TodaysMission, which the
			// current-mission countdown uses.
			txtFldTimer = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "TodaysMission/Timer");
			currentMissionSetLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "TodaysMission/MissionName");
			TextMeshProUGUI btnLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "TodaysMission/Button/Text");
			if (btnLabel != null)
			{
				btnLabel.text = Localization.Get(motdEntryDef.MOTDData["ctastringid"].str);
			}

			RefreshView();
			
			return true;
		}

		public override void Dispose()
		{
			base.Dispose();

			if (txtFldTimer != null)
			{
				CountdownController.DestroyCountdown(txtFldTimer);
				txtFldTimer = null;
			}

			if (marketingImage != null)
			{
				marketingImage.sprite = null;
				marketingImage = null;
			}

			if (spriteProxy != null)
			{
				SpriteManager.FreeSprite(spriteProxy);
				spriteProxy = null;
			}
		}

		#endregion

		#region Private
		/// <summary>
		/// Walks backwards because detaching a child shifts the indices of those after it. Each row
		/// is detached before Destroy, which only takes effect later in the frame, so the row stops
		/// counting in the container's layout at once.
		/// </summary>
		private void DestroyEntries(Transform container)
		{
			for (int i = container.childCount - 1; i >= 0; i--)
			{
				Transform child = container.GetChild(i);
				if (child.name == "CalendarItem")
				{
					child.SetParent(null);
					UnityEngine.Object.Destroy(child.gameObject);
				}
			}
		}

		private void RefreshView()
		{
			List<MOTDCalendarEntryDef> entryDefs = MOTDManager.GetActiveCalendarEntries(motdEntryDef.ID);
			InitEntries(entryDefs);
			InitCurrentMission(entryDefs);
		}

		/// <summary>
		/// The mask is revealed and the spinner hidden only when a sprite actually arrived.
		/// </summary>
		private void OnSpriteLoaded(SpriteManager.SpriteProxy sp)
		{
			if (sp.Sprite != null)
			{
				marketingImage.sprite = sp.Sprite;
				imageMask.SetActive(true);
				if (loadSpinner != null)
				{
					loadSpinner.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Day boundaries and displayed times use local time, taken from server time. A row goes to
		/// the today list if it starts before tomorrow's midnight, and entries that ended before
		/// today's midnight are skipped.
		/// </summary>
		private void InitEntries(List<MOTDCalendarEntryDef> entryDefs)
		{
			DestroyEntries(todaysContainer);
			DestroyEntries(upcomingContainer);

			DateTime utcNow = ServerTimestampManager.Now;
			DateTime now = utcNow.ToLocalTime();
			DateTime today = now.Date;
			DateTime tomorrow = today.AddDays(1);

			int upcomingDayCount = 0;
			int upcomingDayCurrent = -1;
			
			int countTodayAtom = 0;
			int countUpcomeningAtom = 0;
			
			for (int i = 0; i < entryDefs.Count; i++)
			{
				MOTDCalendarEntryDef entryDef = entryDefs[i];
				DateTime startTime = entryDef.Start.ToLocalTime();
				DateTime endTime = entryDef.End.ToLocalTime();
				// Subtracting one second makes an entry ending on the hour display one minute
				// earlier: 10:00 to 12:00 shows as "10:00-11:59". An entry ending exactly at
				// today's midnight then falls before today and is treated as past.
				DateTime clippedEndTime = endTime.AddSeconds(-1);

				string itemText = string.Empty;
				if (clippedEndTime < today)
				{
					// past entry, skip it
					continue;
				}

				bool isEven = true;
				Transform container;
				if (startTime < tomorrow)
				{
					container = todaysContainer;
					// This tag colours the row of the entry that is running now.
					if (startTime <= now && clippedEndTime > now)
					{
						itemText += "<#ffee9b>";
					}
					itemText += startTime.ToString("HH:mm") + "-" + clippedEndTime.ToString("HH:mm") + ": " + Localization.Get(entryDef.TextId);
					// The Backing image is enabled on every other row, counted separately in each
					// list, so the first row of each list has it.
					isEven = (countTodayAtom++)%2 == 0;
				}
				else if (entryDef.ShowInUpcoming == false)
				{
					// None today, also not an upcoming entry, skip it
					continue;
				}
				else if (upcomingDayCount >= motdEntryDef.CalendarMOTDMaxUpcomingDays && upcomingDayCurrent != entryDef.Start.Day)
				{
					// Too many upcoming days, skip it
					continue;
				}
				else
				{
					if (upcomingDayCurrent != entryDef.Start.Day)
					{
						upcomingDayCount++;
						upcomingDayCurrent = entryDef.Start.Day;
					}

					container = upcomingContainer;
					// The weekday name is lower-cased and used as a localization ID.
					itemText = Localization.Get(startTime.DayOfWeek.ToString().ToLower()) + ": " + Localization.Get(entryDef.TextId);
					isEven = (countUpcomeningAtom++)%2 == 0;
				}

				GameObject go = ObjectManager.Instantiate(entryPrefab);
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(go.transform, "Text").text = itemText;
				GameObjectUtils.FindChildComponent<Image>(go.transform, "Backing").enabled = isEven;
				// Passing false keeps the clone's local layout values instead of its world
				// position.
				go.transform.SetParent(container, false);
				go.SetActive(true);
			}

			// Note: Dynamically created Entry objects will not create properly until next gameframe, 
			// so these element widths will be incorrect if called immediately after instantiate
		}

		/// <summary>
		/// Compares in server time. Among entries that started before now and end after now, it
		/// keeps the one that ends first. With no such entry, the mission label, image and timer
		/// stay as they were.
		/// </summary>
		private void InitCurrentMission(List<MOTDCalendarEntryDef> entryDefs)
		{
			if (entryDefs.Count == 0)
			{
				return;
			}

			DateTime now = ServerTimestampManager.Now;

			currentEntryDef = null;
			for (int i = 0; i < entryDefs.Count; i++)
			{
				MOTDCalendarEntryDef entryDef = entryDefs[i];
                if (entryDef.Start < now && entryDef.End > now)
                {
                    if (currentEntryDef == null || entryDef.End < currentEntryDef.End)
                    {
                        currentEntryDef = entryDef;
                    }
                }
			}

			if (currentEntryDef == null)
			{
				return;
			}

			InitImage(currentEntryDef);

			currentMissionSetLabel.text = Localization.Get(currentEntryDef.TextId);

			if (txtFldTimer != null)
			{
				txtFldTimer.text = string.Empty;
				// The old countdown on this label is removed first, so a refresh never leaves two
				// countdowns on the same key.
				CountdownController.DestroyCountdown(txtFldTimer);
				CountdownController.CreateCountdown(txtFldTimer, currentEntryDef.End, OnUpdateCurrentCountdown, OnCurrentCountdownComplete);
			}
		}

		/// <summary>
		/// The mask and image are looked up once and then cached. Each call clears the shown sprite
		/// and frees the previous proxy before requesting a new one. The spinner shows only while
		/// an image is loading, and an entry with no ImageAssetId shows no image.
		/// </summary>
		private void InitImage(MOTDCalendarEntryDef entryDef)
		{
			if (loadSpinner != null)
			{
				loadSpinner.SetActive(false);
			}

			if (imageMask == null)
			{
				imageMask = cachedTransform.FindChild("TodaysMission/ImageContainer/ImageMask").gameObject;
			}
			
			if (imageMask == null)
			{
				return;
			}

			if (marketingImage == null)
			{
				marketingImage = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "TodaysMission/ImageContainer/ImageMask/Image");
			}

			if (marketingImage == null)
			{
				return;
			}

			marketingImage.sprite = null;
			imageMask.SetActive(false);

			if (spriteProxy != null)
			{
				SpriteManager.FreeSprite(spriteProxy);
				spriteProxy = null;
			}

			if (string.IsNullOrEmpty(entryDef.ImageAssetId))
			{
				return;
			}

			if (loadSpinner != null)
			{
				loadSpinner.SetActive(true);
			}

			spriteProxy = SpriteManager.GetSprite(entryDef.ImageAssetId, OnSpriteLoaded);
		}
		private void OnUpdateCurrentCountdown(object key, TimeSpan timeRemaining)
		{
			txtFldTimer.text = Localization.Get(motdEntryDef.MOTDData["textstringid3"].str, null, timeRemaining);
		}

		/// <summary>
		/// Rebuilds everything when the current mission ends, which also selects the next running
		/// mission and starts its countdown.
		/// </summary>
		private void OnCurrentCountdownComplete(object key)
		{
			RefreshView();
		}
        #endregion

    }
}
