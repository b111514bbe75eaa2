/*
 * Icon tile for one daily reward. Init hides all five icon children, turns on the one that matches
 * the reward's type, and shows the Value text with the reward amount for currency types; for units
 * the text is hidden. The State property plays the animator state of the same name whenever its
 * value changes.
 */
using Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Poker.Shared.Managers;
using Poker.Client.DailyRewards;

namespace Poker.Client.GameStates
{
    public class RewardItemView : MonoBehaviour
    {
        Transform cachedTransform;

        /// <summary>
        /// Member names are also animator state names, used through State.ToString().
        /// </summary>
        public enum States
        {
            Active,
            Collect,
            Claimed,
            Idle,
        }

        /// <summary>
        /// Starts as Active, the enum's first value, so setting State to Active first plays
        /// nothing.
        /// </summary>
        States state;

        public void Init(RewardItem rewardItem)
        {
            string iconPath = string.Empty;
            bool showText = false;

            cachedTransform = this.transform;

            // disable icons
            cachedTransform.FindChild("Icons/PremiumCurrencyIcon").gameObject.SetActive(false);
            cachedTransform.FindChild("Icons/SoftCurrencyIcon").gameObject.SetActive(false);
            cachedTransform.FindChild("Icons/PvPCurrencyIcon").gameObject.SetActive(false);
            cachedTransform.FindChild("Icons/SocialCurrencyIcon").gameObject.SetActive(false);
            cachedTransform.FindChild("Icons/PremiumUnit").gameObject.SetActive(false);

            // set icons based on type
            switch (rewardItem.ItemType)
            {
                case RewardItem.Types.Premium:
                    iconPath = "Icons/PremiumCurrencyIcon";
                    showText = true;
                    break;

                case RewardItem.Types.Soft:
                    iconPath = "Icons/SoftCurrencyIcon";
                    showText = true;
                    break;

                case RewardItem.Types.PvP:
                    iconPath = "Icons/PvPCurrencyIcon";
                    showText = true;
                    break;

                case RewardItem.Types.Social:
                    iconPath = "Icons/SocialCurrencyIcon";
                    showText = true;
                    break;

                case RewardItem.Types.Unit:
                    iconPath = "Icons/PremiumUnit";
                    // Unit rewards hide the star and value children inside the unit icon and leave
                    // showText false, so the shared Value label is hidden too.
                    cachedTransform.FindChild("Icons/PremiumUnit/Star").gameObject.SetActive(false);
                    cachedTransform.FindChild("Icons/PremiumUnit/Value").gameObject.SetActive(false);
                    break;
            }

            // This local name hides the component's own transform property inside this method.
            Transform transform = cachedTransform.FindChild(iconPath);

            if (transform == null)
            {
                Debug.LogError("unable to locate icon for type " + rewardItem.ItemType);
            }

            transform.gameObject.SetActive(true);

            if (showText)
            {
                cachedTransform.FindChild("Value").gameObject.SetActive(true);

                // The reward's Value string is shown exactly as given.
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Value").text = rewardItem.Value;
            }
            else
            {
                cachedTransform.FindChild("Value").gameObject.SetActive(false);
            }
        }

        public States State
        {
            get
            {
                return state;
            }
            set
            {
                // Setting the current state again is ignored, so its animation is not restarted.
                if (value == state)
                {
                    return;
                }

                state = value;

                Animator animator = GetComponent<Animator>();
                // Plays the named state from its start on layer 0.
                animator.Play(Animator.StringToHash(State.ToString()), 0, 0);
            }
        }

        /// <summary>
        /// First frame
        /// </summary>
        public void Start()
        {
        }
    }
}
