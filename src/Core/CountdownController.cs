/*
 * Runs countdowns to a moment, each under a key its owner later uses to destroy it. The time left
 * is taken when the countdown is made and then counted down on the frame clock. The update
 * callback gets the time left at once and again each time a whole second passes; the complete
 * callback runs once when the time is up, and the countdown is then dropped. Making a countdown
 * under a key that has one replaces it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	public class CountdownController : MonoBehaviour
	{
		public delegate void UpdateTimeDelegate(object key, TimeSpan timeRemaining);
		public delegate void CompleteDelegate(object key);

		private class Countdown
		{
			public object Key;
			public float EndTime;
			public int LastWholeSeconds;
			public UpdateTimeDelegate UpdateCallback;
			public CompleteDelegate CompleteCallback;
		}

		private static CountdownController instance;
		private static List<Countdown> countdowns = new List<Countdown>();

		public static void CreateCountdown(object key, DateTime endTime, UpdateTimeDelegate countdownText, CompleteDelegate onCompleteCallback = null)
		{
			DestroyCountdown(key);

			if (instance == null)
			{
				GameObject go = new GameObject("CountdownController");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<CountdownController>();
			}

			DateTime now = endTime.Kind == DateTimeKind.Local ? DateTime.Now : DateTime.UtcNow;
			double secondsLeft = Math.Max(0, (endTime - now).TotalSeconds);

			Countdown countdown = new Countdown()
			{
				Key = key,
				EndTime = Time.time + (float)secondsLeft,
				LastWholeSeconds = (int)Math.Ceiling(secondsLeft),
				UpdateCallback = countdownText,
				CompleteCallback = onCompleteCallback
			};

			countdowns.Add(countdown);

			if (countdownText != null)
			{
				countdownText(key, TimeSpan.FromSeconds(countdown.LastWholeSeconds));
			}
		}

		public static void DestroyCountdown(object key)
		{
			countdowns.RemoveAll(countdown => countdown.Key == key);
		}

		void Update()
		{
			float now = Time.time;

			foreach (Countdown countdown in countdowns.ToArray())
			{
				// A countdown destroyed by an earlier callback in this frame is skipped.
				if (!countdowns.Contains(countdown))
				{
					continue;
				}

				int wholeSeconds = Mathf.Max(0, Mathf.CeilToInt(countdown.EndTime - now));

				if (wholeSeconds != countdown.LastWholeSeconds)
				{
					countdown.LastWholeSeconds = wholeSeconds;

					if (countdown.UpdateCallback != null)
					{
						countdown.UpdateCallback(countdown.Key, TimeSpan.FromSeconds(wholeSeconds));
					}
				}

				if (now >= countdown.EndTime && countdowns.Remove(countdown) && countdown.CompleteCallback != null)
				{
					countdown.CompleteCallback(countdown.Key);
				}
			}
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}
