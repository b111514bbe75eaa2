/*
 * Reward notice that shows a title, a body and an extra line, and makes visible only the
 * reward-type container that matches the given type. A tap-to-continue animation enters shortly
 * after the popup finishes tweening in and plays its exit when the popup hides. The exit click is
 * passed to the caller's callback.
 */
using UnityEngine;
using System;
using Core;
using TMPro;
using System.Collections.Generic;

using Poker.Shared.Managers;
using Poker.Shared.DataModel;
using Poker.Client.UI.FTUE;

namespace Poker.Client.UI
{
	public class RewardPopup : AnimatedPopup
	{
		#region Enums (public)
		[System.Serializable]
		public enum RewardTypes
		{
			SocialCurrency,
			SoftCurrency,
			PvPCurrency,
			Energy,
			PvPEnergy,
			PremiumCurrency,
			Units,
			ChipKing
		}
		#endregion
		
		#region Variables (private)
		private System.Action exitClickedCallback;
		private Animator tapToContinueAnimator;
		#endregion


		#region static stuff

		public static readonly string UniqueID = "UI/Popup/RewardPopup/RewardPopup";

		#endregion

		#region Methods (public)

		public RewardPopup Initialize(string title, string body, string extra, RewardTypes rewardType, Action exitClickedCallback)
		{
			Initialize();
			gameObject.SetActive(true);
	
			this.exitClickedCallback = exitClickedCallback;

			// Each enum name doubles as a child name under Content/RewardContainer. For Energy,
			// the Energy child is activated and every other child that exists is deactivated,
			// while names with no child are skipped.
			List<RewardTypes> rewardTypes = Core.EnumUtils.GetValues<RewardTypes>(null);
			for(int i = 0; i < rewardTypes.Count; i ++)
			{
				Transform rewardContainer = cachedTransform.FindChild("Content/RewardContainer/" + rewardTypes[i]);
				if(rewardContainer != null)
				{
					rewardContainer.gameObject.SetActive(rewardTypes[i] == rewardType);
				}
			}

			tapToContinueAnimator = Core.GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content/ContinueText/ContinueTextContent");

			//set the texts
			Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Backing/Title/TitleText").text = title;
			Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Text").text = body;
			Core.GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Text2").text = extra;

			// Returning the popup lets callers chain further setup.
			return this;
		}

		public override void Hide(Popup.PopupHideCompleteDelegate onHideComplete)
		{
			base.Hide(onHideComplete);
			
			if (tapToContinueAnimator != null)
			{
				// Restarts the Exit state from its first frame so it plays in full while the base
				// hide runs.
				tapToContinueAnimator.Play("Exit", 0, 0f);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			this.exitClickedCallback = null;
			// Clearing the animator makes any still-pending delayed Enter call do nothing, through
			// the null check in PlayTapToContinueEnter.
			this.tapToContinueAnimator = null;
		}

		public void OnExitClicked()
		{
			if (exitClickedCallback != null)
				exitClickedCallback.Invoke();
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}

		public override void OnTweenedIn()
		{
			base.OnTweenedIn();
			
			// Waits 0.1 seconds after the tween-in before starting the Enter animation.
			DelayedCallController.DelayCall(0.1f, PlayTapToContinueEnter);
		}

		private void PlayTapToContinueEnter()
		{
			if (tapToContinueAnimator != null)
			{
				tapToContinueAnimator.Play("Enter", 0, 0f);
			}
		}
		#endregion
	}
}
