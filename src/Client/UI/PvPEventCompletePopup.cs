/*
 * Results window for a finished competitive event. Initialize writes the given rank and score
 * strings into their labels and stores two callbacks, which the claim and close button handlers
 * invoke when set.
 */
using System;
using UnityEngine;

using Core;
using TMPro;

namespace Poker.Client.UI
{
	public class PvPEventCompletePopup : AnimatedPopup
	{
		public static readonly string UniqueID = "UI/Popup/PvPEventComplete/PvPEventCompletePopup";

		private Action onClaimRewardBtnClick = null;
		private Action onCloseBtnClick = null;

		/// <summary>
		/// Must be called before the buttons are used; until then both callbacks are null and
		/// presses do nothing.
		/// </summary>
		public PvPEventCompletePopup Initialize(string rankText, string scoreText, Action onClaimRewardBtnClick, Action onCloseBtnClick)
		{
			base.Initialize();

			gameObject.SetActive(true);

			cachedTransform.Find("Content/FinalRankText").GetComponent<TextMeshProUGUI>().text = rankText;
			cachedTransform.Find("Content/FinalScoreText").GetComponent<TextMeshProUGUI>().text = scoreText;

			this.onClaimRewardBtnClick = onClaimRewardBtnClick;
			this.onCloseBtnClick = onCloseBtnClick;

			return this;
		}

		public void OnClaimRewardButtonClicked()
		{
			if (onClaimRewardBtnClick != null)
			{
				onClaimRewardBtnClick();
			}
		}

		public void OnCloseButtonClicked()
		{
			if (onCloseBtnClick != null)
			{
				onCloseBtnClick();
			}
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}
	}
}
