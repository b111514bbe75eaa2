/*
 * Shows how this win changed the mission's autoplay success rate: the bar and the percentage move
 * from the previous rate to the new one over TweenTime seconds, then Complete is raised.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.PostGame
{
	public class AutoplaySuccessRateWidget : MonoBehaviour
	{
		public float TweenTime = 1.0f;

		public event Action Complete;

		/// <summary>
		/// The rate from before this battle; Init shows it at once, so the bar starts there before
		/// Animate runs.
		/// </summary>
		private int previousPercentage;
		private int newPercentage;
		private Slider slider;
		private TextMeshProUGUI percentageText;

		public void Init(BattleResultVO battleResultsVO)
		{
			previousPercentage = battleResultsVO.PreviousAutoplayWinPercentage;
			newPercentage = battleResultsVO.NewAutoplayWinPercentage;

			Transform cachedTransform = transform;
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Title").text = Localization.Get("autoplay_success_rate");
			slider = GameObjectUtils.FindChildComponent<Slider>(cachedTransform, "Bar");
			percentageText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Bar/Value");

			UpdateView(previousPercentage);
		}

		public void Animate()
		{
			gameObject.SetActive(true);
			StartCoroutine(TweenPercentage());
		}

		private IEnumerator TweenPercentage()
		{
			float elapsed = 0.0f;
			// With a TweenTime of zero or less the loop never runs and the view jumps straight to
			// the new rate.
			while (elapsed < TweenTime)
			{
				yield return null;
				elapsed += Time.deltaTime;
				// The frame is yielded before elapsed grows, and Clamp01 stops an overshooting
				// last frame from passing the new rate. Example: previous 40, new 55, TweenTime 1,
				// elapsed 0.4 gives Lerp 46.0, shown as 46%.
				UpdateView(Mathf.RoundToInt(Mathf.Lerp(previousPercentage, newPercentage, Mathf.Clamp01(elapsed / TweenTime))));
			}

			// Only this line shows the new rate when the loop is skipped.
			UpdateView(newPercentage);

			if (Complete != null)
			{
				Complete();
			}
		}

		private void UpdateView(int percentage)
		{
			// The bar takes the rate as a fraction, so 75 becomes 0.75.
			slider.value = percentage / 100.0f;
			percentageText.text = percentage.ToString() + "%";
		}

		public void Dispose()
		{
			// Stopping the tween keeps Complete from firing after disposal.
			StopAllCoroutines();
			Complete = null;
		}
	}
}
