/*
 * Friend invite screen UI. On init it shows either a first-time panel or an expanded rewards
 * panel, depending on whether the campaign has rewards waiting or any tier already completed. For
 * the expanded panel it clones a hidden template row once per reward tier and hands each clone to
 * RewardTierItem. The share buttons send the campaign's subject and message through the platform
 * plugins to SMS, email or the clipboard, logging a game event for each. The back-button switch
 * lets tier rows lock navigation during a claim.
 */
using Core;
using Poker.Client.Analytics;
using Poker.Client.Audio;
using Poker.Client.Campaigns;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    public class FriendInviteUI : BaseGameStateUI<FriendInviteState>
    {
        #region setup
        public FriendInviteUI()
        {

        }

        public void Awake()
		{
			InitCamera();
		}
        
        public void OnVisible()
        {
            
        }
		
        public override void Init()
		{
			base.Init();		
		}
        #endregion

        public void InitUI()
        {
            // With no campaign, neither panel is toggled and no enter event is recorded, so the
            // prefab stays as authored.
            if (Campaign.Instance == null)
            {
                return;
            }

            bool hasClaimedRewards = false;
            // Stops at the first tier with any completed use; a single completed tier is enough to
            // count as reward history.
            for (int i = 0; i < Campaign.Instance.RewardTiers.Count; ++i)
            {
                if (Campaign.Instance.RewardTiers[i].CompletedCount > 0)
                {
                    hasClaimedRewards = true;
                    break;
                }
            }

            // The expanded view appears when something can be claimed now or was earned before.
            // For example, TotalRewardsToClaim 0 with one tier at CompletedCount 2 still lists the
            // tiers.
            if (Campaign.Instance.TotalRewardsToClaim > 0 || hasClaimedRewards)
            {
                InitRewards();
            }
            else
            {
                transform.FindChild("Content/FirstTime").gameObject.SetActive(true);
                transform.FindChild("Content/Expanded").gameObject.SetActive(false);
            }
            GameEventTracker.RecordGameEventImmediate("gameplay.invite.enter");
        }

        private void InitRewards()
        {
            transform.FindChild("Content/FirstTime").gameObject.SetActive(false);
            transform.FindChild("Content/Expanded").gameObject.SetActive(true);

            Transform rewardsCreatorTransform = transform.FindChild("Content/Expanded/RewardTierItems/RewardTierItem");
            // The template row stays inactive and serves only as a clone source. Each clone is
            // activated and placed under the same parent.
            rewardsCreatorTransform.gameObject.SetActive(false);

            int rewardTierLevel = 0;
            foreach (RewardTier rewardTier in Campaign.Instance.RewardTiers)
            {
                GameObject rewardTierItem = GameObject.Instantiate(rewardsCreatorTransform.gameObject) as GameObject;

                // Passing false keeps the template's local position and scale, so the clone lays
                // out like the template inside the shared parent.
                rewardTierItem.transform.SetParent(rewardsCreatorTransform.parent, false);
                rewardTierItem.gameObject.SetActive(true);


                RewardTierItem rewardTierScript = rewardTierItem.GetComponent<RewardTierItem>();
                // rewardTierLevel is the zero-based position in RewardTiers order; the row
                // displays it plus one.
                rewardTierScript.Init(this, rewardTierLevel, rewardTier, Campaign.Instance);

                rewardTierLevel++;
            }
        }

        #region Button Callbacks
        public void OnClickBack()
        {
            state.OnClickBack();
        }

        public void OnClickShareToSMS()
        {
            string message = Campaign.Instance.GetMessageString();
            GameEventTracker.RecordGameEvent("gameplay.invite.text");

            Core.Plugins.Plugins.ShareToSMS(message);
        }

        public void OnClickShareToEmail()
        {
            string subject = Campaign.Instance.GetSubjectString();
            string body = Campaign.Instance.GetMessageString();
            GameEventTracker.RecordGameEvent("gameplay.invite.email");

            Core.Plugins.Plugins.ShareToEmail(subject, body);
        }

        public void OnClickCopyToClipboard()
        {
            string message = Campaign.Instance.GetMessageString();
            Core.Plugins.Plugins.CopyToClipboard(message);

            //Show message
            OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("copied_to_clipboard"), Localization.Get("ok"), (popupState) =>
                {
                    GameEventTracker.RecordGameEventImmediate("gameplay.invite.link");
                });
        }

        public void EnableBackButton(bool enable)
        {
            // RewardTierItem calls this to lock back while a claim request is pending and to
            // unlock it in the response.
            GameObjectUtils.FindChildComponent<Button>(transform, "Content/TitleBar/BackButton").interactable = enable;
        }
        #endregion
    }
}
