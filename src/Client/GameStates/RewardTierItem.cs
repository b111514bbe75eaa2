/*
 * One row of the friend-invite reward list. Init fills the title, requirement text, ready and
 * completed counts and gem total from a RewardTier, and sets the gem animation and button
 * visibility from the pending count. Claiming disables the claim and screen back buttons and calls
 * CampaignAPI. The response then re-enables back, switches the buttons to the inbox view and plays
 * the claimed animation. It also sends one GameAnalytics design event per claimed completion and
 * zeroes the pending count.
 */
using Core;
using Poker.Client.Analytics;
using Poker.Client.API;
using Poker.Client.Campaigns;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.Social;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    public class RewardTierItem : MonoBehaviour
    {
        private FriendInviteUI friendInviteUI;
        private Campaign campaign;
        private RewardTier rewardTier;
        private Button claimRewardButton;

        public void Init(FriendInviteUI friendInviteUI, int rewardTierLevel, RewardTier rewardTier, Campaign campaign)
        {
            this.friendInviteUI = friendInviteUI;
            this.campaign = campaign;
            this.rewardTier = rewardTier;

            // The tier title shows the one-based level, so the first tier reads as 1.
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "ItemDescription/RewardText").text = Localization.Get("friend_invite_reward_tier", new StringList { (rewardTierLevel + 1).ToString() });
            // The tier's text template gets two values: the requirement value and the reward
            // quantity for a single use.
            string descriptionText = Localization.Get(rewardTier.TargetStringId, new StringList { rewardTier.Requirement.Value.ToString(), rewardTier.PrimaryReward.ItemQuantity.ToString() });
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "ItemDescription/DescriptionText").text = descriptionText; 

            // Update completed count text
            TextMeshProUGUI completedCountText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "ItemContainer/RewardContainer/TextContainer/CompletedText");
            completedCountText.text = Localization.Get("friend_invite_reward_tier_readytoclaim", new StringList { rewardTier.RewardsToClaim.ToString() });

            TextMeshProUGUI totalCountText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "ItemContainer/RewardContainer/TextContainer/TotalText");
            totalCountText.text = Localization.Get("friend_invite_reward_tier_completed", new StringList { rewardTier.CompletedCount.ToString(), rewardTier.MaxUses.ToString() });


            claimRewardButton = GameObjectUtils.FindChildComponent<Button>(transform, "ItemContainer/Buttons/ClaimButton/GreenButton");

            Animator gemsContainerAnimator = GameObjectUtils.FindChildComponent<Animator>(transform, "ItemContainer/RewardContainer/GemContainer");
            // With nothing to claim, the whole button group is hidden and the gems show Inactive;
            // otherwise they show ReadyToClaim. Playing at normalized time 0 restarts the state
            // from its start.
            if (rewardTier.RewardsToClaim == 0)
            {
                GameObjectUtils.FindChildComponent<Transform>(transform, "ItemContainer/Buttons").gameObject.SetActive(false);

                gemsContainerAnimator.Play(Animator.StringToHash("Inactive"), 0, 0f);
            }
            else
            {
                gemsContainerAnimator.Play(Animator.StringToHash("ReadyToClaim"), 0, 0f);
            }

            
            // The displayed total is the per-claim quantity times the pending count. For example,
            // 50 gems with 3 pending shows 150, and 0 pending shows 0.
            int totalGemsToClaim = rewardTier.PrimaryReward.ItemQuantity;
            totalGemsToClaim *= rewardTier.RewardsToClaim;
            GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "ItemContainer/RewardContainer/GemContainer/Value").text = totalGemsToClaim.ToString();            
        }

        //Button Callbacks
        public void OnClickClaimRewards()
        {
            // Disabled at once, so repeated taps cannot send a second claim. It is not re-enabled
            // here; the response switches the button group to the inbox view instead.
            claimRewardButton.interactable = false;
            // Back stays locked until the response arrives and is re-enabled first thing in the
            // callback.
            friendInviteUI.EnableBackButton(false);

            
            CampaignAPI.Instance.ClaimRewards(campaign.Id, rewardTier.Id,
                (success) =>
                {
                    friendInviteUI.EnableBackButton(true);

                    Animator buttonsAnimator = GameObjectUtils.FindChildComponent<Animator>(transform, "ItemContainer/Buttons");
                    buttonsAnimator.Play(Animator.StringToHash("ShowInboxButton"), 0, 0f);

                    Animator gemsContainerAnimator = GameObjectUtils.FindChildComponent<Animator>(transform, "ItemContainer/RewardContainer/GemContainer");
                    gemsContainerAnimator.Play(Animator.StringToHash("Claimed"), 0, 0f);

                    // Sends one event per completion being claimed, numbered after those already
                    // completed. For example, CompletedCount 2 with RewardsToClaim 3 sends events
                    // ending in :3, :4 and :5. CompletedCount itself is not changed here.
                    for (int i = rewardTier.CompletedCount; i < rewardTier.CompletedCount + rewardTier.RewardsToClaim; ++i)
                    {
                        string designEventName = "Campaign:" + campaign.Id + ":" + rewardTier.Id + ":" + (i + 1);
                        GA.API.Design.NewEvent(designEventName);
                    }
                    // Zeroed only after the loop, because the loop bound reads RewardsToClaim.
                    rewardTier.RewardsToClaim = 0;
                });
        }

        public void OnClickGotoInbox()
        {
            GameStateController.Instance.ShowInbox(InboxUI.Filters.Default, false);
        }
    }
}
