/*
 * Shows one reward tier of the daily check-in popup: a header with the tier's check-in count, one
 * cloned item view per reward, and a claim and an inbox button. Init builds the view once.
 * UpdateRewards is then called with the latest DailyRewardsData and moves the tier between
 * counting, ready-to-claim, claimed-in-history and go-to-inbox. It changes animation, button
 * CanvasGroups and item states only when the state changes. A claim goes through the daily reward
 * API, and a successful claim's callback sets the local claimed flag and re-runs UpdateRewards so the tier shows
 * the inbox button.
 */
using Core;
using TMPro;
using UnityEngine;

namespace Poker.Client.GameStates
{
	public class RewardSetView : MonoBehaviour
	{
		public enum States
		{
			Counting,
			ReadyToClaim,
			GoToInbox,
			Claimed
		}

		private Poker.Client.DailyRewards.RewardSet rewardSet;
		private Poker.Client.GameStates.DailyRewardUI dailyRewardPopup;
		private Poker.Client.DailyRewards.DailyRewardsData dailyRewardsData;
		/// <summary>
		/// Set only by the claim callback; it makes the history and count branches fail so a
		/// just-claimed tier reaches the inbox branch.
		/// </summary>
		private bool claimed = false;
		/// <summary>
		/// Set by the first update of an unlocked tier and consumed by OnEnable.
		/// </summary>
		private bool showClaimButtonOnViewActivated = false;

		private Transform cachedTransform;
		/// <summary>
		/// Starts as Counting, the enum's first value, so a first update below the threshold
		/// changes nothing and the buttons keep the disabled setup from Init.
		/// </summary>
		private RewardSetView.States state;

		private Animator animator;
		private CanvasGroup claimButton;
		private CanvasGroup inboxButton;

		public void Init(Poker.Client.GameStates.DailyRewardUI dailyRewardPopup, Poker.Client.DailyRewards.RewardSet rewardSet)
		{
			this.rewardSet = rewardSet;
			this.dailyRewardPopup = dailyRewardPopup;

			cachedTransform = transform;
			animator = GetComponent<Animator>();

			// header
			TextMeshProUGUI checkInCountText = cachedTransform.FindChildComponent<TextMeshProUGUI>("TextContainer/Value");
			checkInCountText.text = Localization.Get("daily_reward_check_in_count", new StringList() { rewardSet.CheckInCount.ToString() });

			// rewards
			Transform itemPrefab = cachedTransform.FindChild("Rewards/RewardItem");
			// The template stays inactive and is only a clone source, so it does not show as a
			// reward itself.
			itemPrefab.gameObject.SetActive(false);

			foreach (Poker.Client.DailyRewards.RewardItem item in rewardSet.Items)
			{
				Transform itemTrans = GameObject.Instantiate(itemPrefab) as Transform;
				itemTrans.gameObject.SetActive(true);
				itemTrans.SetParent(itemPrefab.parent, false);

				RewardItemView itemView = itemTrans.GetComponent<RewardItemView>();
				itemView.Init(item);
				itemView.transform.gameObject.SetActive(true);
			}

			// buttons
			claimButton = cachedTransform.FindChildComponent<CanvasGroup>("ClaimButton");
			inboxButton = cachedTransform.FindChildComponent<CanvasGroup>("InboxButton");

			// default
			claimButton.interactable = false;
			claimButton.blocksRaycasts = false;

			inboxButton.interactable = false;
			inboxButton.blocksRaycasts = false;
		}

		public void UpdateRewards(Poker.Client.DailyRewards.DailyRewardsData dailyRewardsData, bool firstUpdate)
		{
			this.dailyRewardsData = dailyRewardsData;

			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			// Checked first, so a tier found in the reward history shows as claimed even when the
			// check-in count would also unlock it; this branch sets no state and plays no
			// animation.
			if (dailyRewardsData.RewardHistory.RewardIds.Contains(rewardSet.Id) && !claimed)
			{
				// already clamed this reward

				TextMeshProUGUI header = cachedTransform.FindChildComponent<TextMeshProUGUI>("TextContainer/Label");
				header.text = Localization.Get("daily_reward_claimed");

				cachedTransform.FindChild("TextContainer/Value").gameObject.SetActive(false);
				SetRewardItemStates(RewardItemView.States.Claimed);
			}
			else if (dailyRewardsData.CheckIns.Count >= rewardSet.CheckInCount && !claimed)
			{
				// pass the threshold, show claim button
				if (state != States.ReadyToClaim)
				{
					if (!firstUpdate)
					{
						PlayAnimation("ReadyToClaim");
					}
					else
					{
						// animation will be played when the view is activated, since we update this right after instantiate (which will leave the screen blank)
						showClaimButtonOnViewActivated = true;
					}

					// With this state stored, the guard above stops repeated updates, such as the
					// one UpdateCheckIns sends right after Popuplate, from replaying the unlock
					// animation.
					state = States.ReadyToClaim;

					claimButton.interactable = true;
					claimButton.blocksRaycasts = true;

					inboxButton.interactable = false;
					inboxButton.blocksRaycasts = false;
					SetRewardItemStates(RewardItemView.States.Active);  // reward just unlocked
				}
			}
			else if (dailyRewardsData.CheckIns.Count < rewardSet.CheckInCount)
			{
				// counting
				if (state != States.Counting)
				{
					PlayAnimation("Idle");
					state = States.Counting;

					claimButton.interactable = false;
					claimButton.blocksRaycasts = false;

					inboxButton.interactable = false;
					inboxButton.blocksRaycasts = false;
					SetRewardItemStates(RewardItemView.States.Idle);
				}
			}
			else if (claimed)
			{
				// claimed
				if (state != States.GoToInbox)
				{
					PlayAnimation("ShowInboxButton");

					state = States.GoToInbox;

					claimButton.interactable = false;
					claimButton.blocksRaycasts = false;

					inboxButton.interactable = true;
					inboxButton.blocksRaycasts = true;
					SetRewardItemStates(RewardItemView.States.Collect);
				}
			}
		}

		public void OnEnable()
		{
			// Tiers made by Popuplate are activated while Content/Rewards is still hidden, so
			// their OnEnable runs when Popuplate shows Content/Rewards, after this flag was set.
			if (showClaimButtonOnViewActivated)
			{
				PlayAnimation("ReadyToClaim", 0, 1);    // play animation in forward direction but start at the end of animation to skip first couple of frames
				showClaimButtonOnViewActivated = false;
			}
		}

		void PlayAnimation(string animationName, int layer = 0, float noarmalizedTime = 0)
		{
			int stateNameHash = Animator.StringToHash(animationName);

			animator.Play(stateNameHash, layer, noarmalizedTime);
		}

		public void SetRewardItemStates(RewardItemView.States state)
		{
			// GetComponentsInChildren skips inactive objects here, so the hidden item template is
			// left unchanged.
			RewardItemView[] views = GetComponentsInChildren<RewardItemView>();

			for (int i = 0; i < views.Length; ++i)
			{
				views[i].State = state;
			}
		}

		public void EnableClaimButton(bool enable)
		{
			// Toggles the inner Button rather than the CanvasGroup, so the claim cannot be pressed
			// again while the request is pending.
			cachedTransform.FindChildComponent<UnityEngine.UI.Button>("ClaimButton/GreenButton").interactable = enable;
		}

		public void ShowInboxButton(bool show)
		{
			if (show)
			{
				PlayAnimation("ShowInboxButton");
			}
		}

		public void OnClickInbox()
		{
			// Closes the popup first, then opens the inbox with its default filter.
			dailyRewardPopup.OnClickClose();
			GameStateController.Instance.ShowInbox(Social.InboxUI.Filters.Default, false);
		}

		public void OnClickClaim()
		{
			EnableClaimButton(false);

			// On success the callback sets claimed and re-runs UpdateRewards with the stored data and
			// firstUpdate false, which enters the claimed branch, plays ShowInboxButton and sets
			// the reward items to Collect.
			API.DailyRewardAPI.Instance.Claim(rewardSet.Id,
				(bool response) =>
				{
					if (!response)
					{
						EnableClaimButton(true);
						return;
					}
					this.claimed = true;
					UpdateRewards(dailyRewardsData, false);
				});
		}
	}
}
