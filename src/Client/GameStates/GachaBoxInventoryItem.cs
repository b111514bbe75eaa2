/*
 * Shows one prize-box reward: a card for the unit, its level range, a claimed/total count with a
 * checkmark, and animations. Init must run first, because it finds the child views and subscribes
 * to the Animator's events. UpdateCount refreshes the count. ShrinkForReset and GrowFromReset play
 * clips whose "shrunken" and "grown" events come back through OnAnimationComplete to the owner's
 * callbacks, and Dispose removes the subscription.
 */
using System;
using Core;
using Poker.Client.API;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;

namespace Poker.Client.GameStates {
    public class GachaBoxInventoryItem : MonoBehaviour {

        public const string LOG_CATEGORY = "GachaBoxInventoryItem";

        private Transform cachedTransform;
        private GachaBoxItem gachaBoxItem;
        private PlayerUnitVO playerUnitVO;
        private PlayerUnitDef playerUnitDef;
        private Transform checkMark;
        private Animator contentAnimator;
        private AnimatorEventDispatcher animatorEventDispatcher;
        public Action OnCardShrunkenForReset;
        public Action OnCardGrownFromReset;
        public Action<PlayerUnitVO> OnShowQuickView;

        public Animator ContentAnimator {
            get { return contentAnimator; }
        }
        public GachaBoxItem GachaBoxItem {
            get { return gachaBoxItem; }
        }
        public PlayerUnitVO PlayerUnitVO {
            get { return playerUnitVO; }
        }

        public void Init(GachaBoxItem item) {
            this.gachaBoxItem = item;
            cachedTransform = transform;
            playerUnitDef = UnitManager.GetPlayerUnitDef(item.ItemId);
            // With no unit definition for the item id, Init stops here and sets up none of the
            // view.
            if (playerUnitDef == null) { return; }
            playerUnitVO = new PlayerUnitVO("u0", playerUnitDef.Id);
            // The quick-view unit is built at the item's MaxLevel, and clicking the card passes it
            // to OnShowQuickView.
            playerUnitVO.SetLevel(gachaBoxItem.MaxLevel);

            UICard card = GameObjectUtils.FindChildComponent<UICard>(cachedTransform, "Content/UICard");
            card.Init(playerUnitDef);

            int maxLevelAllowed = item.MaxLevel;
            // The upper bound is clamped to the unit's own max. MinLevel 3, MaxLevel 10 and a unit
            // max of 8 read "3-8"; MinLevel 8 with the same values reads as a single level, 8.
            if (playerUnitDef.MaxLevel < maxLevelAllowed) { maxLevelAllowed = playerUnitDef.MaxLevel; }
            if (item.MinLevel == maxLevelAllowed)
            {
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/LevelRange").text = Localization.Get("lvl") + " " + maxLevelAllowed.ToString();
            }
            else
            {
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/LevelRange").text = Localization.Get("lvl") + " " + item.MinLevel.ToString() + "-" + maxLevelAllowed.ToString();
            }

            contentAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Content");
            animatorEventDispatcher = GameObjectUtils.FindChildComponent<AnimatorEventDispatcher>(cachedTransform, "Content");
            animatorEventDispatcher.AnimatorEvent += OnAnimationComplete;

            checkMark = cachedTransform.FindChild("Content/Checkmark");
            // Layer 0 at normalized time 0 restarts Idle from its first frame.
            contentAnimator.Play(Animator.StringToHash("Idle"), 0, 0f);

            UpdateCount();
        }

        public void Dispose()
        {
            if (animatorEventDispatcher != null) { animatorEventDispatcher.AnimatorEvent -= OnAnimationComplete; }
        }
        
        public void UpdateCount()
        {
            TextMeshProUGUI countLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.transform, "Content/Value");
            // Shows claimed over total, e.g. 2/5. The checkmark and the Completed clip only appear
            // once AllItemsClaimed is true.
            countLabel.text = gachaBoxItem.ClaimedCount.ToString() + "/" + gachaBoxItem.Quantity.ToString();
            checkMark.gameObject.SetActive(gachaBoxItem.AllItemsClaimed);
            if (gachaBoxItem.AllItemsClaimed) {
                contentAnimator.Play(Animator.StringToHash("Completed"), 0, 0f);
            }
        }

        public void OnClickCard() {
            if (OnShowQuickView != null)
            {
                OnShowQuickView(playerUnitVO);
            }
        }

        public void ShrinkForReset()
        {
            contentAnimator.Play(Animator.StringToHash("Shrink"));
        }

        public void GrowFromReset()
        {
            contentAnimator.Play(Animator.StringToHash("Grow"));
        }

        public void Collect()
        {
            contentAnimator.Play(Animator.StringToHash("Collect"));
        }

        private void OnAnimationComplete(string animationCompleteId)
        {
            // The strings come from animation events on the clips. Only "shrunken" and "grown" are
            // forwarded; "collected" and "completed" are accepted with no action.
            switch (animationCompleteId)
            {
                case "shrunken":
                    if (OnCardShrunkenForReset != null)
                    {
                        OnCardShrunkenForReset();
                    }
                    break;
                case "grown":
                    if (OnCardGrownFromReset != null)
                    {
                        OnCardGrownFromReset();
                    }
                    break;
                case "collected":
                    break;
                case "completed":
                    break;
            }
        }
    }
}
