/*
 * One card slot in a promote-list row. It shows a unit's card, its sorted stat, its tier and
 * whether it is in use, or blanks everything when no unit is given. Child references are cached
 * once on first Initialize. The slot subscribes to sort changes so the stat label follows the
 * active sort, and it plays Grow and Shrink animations whose completion arrives through animator
 * events. A touch raises ClickedEvent, which the owning row forwards.
 */
using System;
using Core;
using Poker.Client.GameStates.Shared.UnitInfo;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement
{
    public class PromoteAllViewCardContainer : DALVERONestedInputHandler
    {
        public delegate void ClickedDelegate(PromoteAllViewCardContainer cardContainer);
        public event ClickedDelegate ClickedEvent;

        private PlayerCompanyEditVO playerCompanyEditVO;

        private RectTransform rectTransform;

        private PlayerUnitVO playerUnitVO;
        private bool allEnabled = true;

        private UICard card;
        
        private Transform fortressIcon;
        private Transform statsGroup;

        private Image inUseImage;
        private TextMeshProUGUI tierLabel;
        private TextMeshProUGUI statLabel;
        private Animator highlights;
        private PromotionHighlightHandler highlightHandler;

        private Animator contentAnimator;

        /// <summary>
        /// These callbacks are stored until the matching animator event arrives; each one runs at
        /// most once.
        /// </summary>
        private Action growCompleteCallback;
        private Action shrinkCompleteCallback;

        public void Initialize(PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO playerUnitVO, bool isReadyToPromote, bool reset)
        {
            this.playerCompanyEditVO = playerCompanyEditVO;
            // The handler is removed first, so repeated Initialize calls on a recycled slot never
            // stack subscriptions.
            this.playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;

            if (rectTransform == null)
            {
                CacheContent();
            }
            
            // An empty slot clears its unit, blanks its visuals and returns before subscribing, so
            // it ignores sort changes.
            if(playerUnitVO == null)
            {
                this.playerUnitVO = null;
                EnableAll(false);
                return;
            }

            // The same unit without reset keeps its current visuals and skips card initialization;
            // reset forces a full refresh.
            if(!reset && playerUnitVO == this.playerUnitVO)
            {
                this.playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;
                return;
            }

            this.playerUnitVO = playerUnitVO;

            EnableAll(true);

            card.Init(playerUnitVO.PlayerUnitDef);

            UpdateStatLabel();
            UpdateTierLabel();
            UpdateNewUnitState();

            // A unit counts as in use if it is in any company deck or in the fortress.
            bool inUse = playerCompanyEditVO.IsInAnyCompanyDeck(playerUnitVO) || playerCompanyEditVO.IsUnitInFortress(playerUnitVO);
            EnableMonobehaviour(inUseImage, inUse);
            UpdatePromotableHighlights(isReadyToPromote);
            
            // The slot subscribes only once a unit is set; the subscription is removed at the
            // start of the next Initialize and in Dispose.
            this.playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;
        }

        private void OnAnimationEvent(string eventName)
        {
            switch (eventName)
            {
                case "grow_complete":
                    if (growCompleteCallback != null)
                    {
                        // The field is cleared before the callback runs, so a callback that starts
                        // a new grow can set its own callback without it being wiped.
                        Action saved = growCompleteCallback;
                        growCompleteCallback = null;
                        saved();
                    }
                    break;

                case "shrink_complete":
                    if (shrinkCompleteCallback != null)
                    {
                        Action saved = shrinkCompleteCallback;
                        shrinkCompleteCallback = null;
                        saved();
                    }
                    break;
            }
        }

        public void ShowIdle()
        {
            contentAnimator.Play("Idle", 0, 0f);
        }

        public void ShowGrow(Action onComplete, float delay = 0f)
        {
            growCompleteCallback = onComplete;

            // Any delay above float.Epsilon is scheduled; zero plays on this frame.
            if (delay > float.Epsilon)
            {
                DelayedCallController.DelayCall(delay, () => contentAnimator.Play("Grow", 0, 0f));
            }
            else
            {
                contentAnimator.Play("Grow", 0, 0f);
            }
            
        }

        public void ShowShrink(Action onComplete, float delay = 0f, bool delaySpriteLoad = false)
        {
            // The sprite-load flag is set on the card before the shrink begins.
            card.DelaySpriteLoad = delaySpriteLoad;
            shrinkCompleteCallback = onComplete;
            if (delay > float.Epsilon)
            {
                DelayedCallController.DelayCall(delay, () => contentAnimator.Play("Shrink", 0, 0f));
            }
            else
            {
                contentAnimator.Play("Shrink", 0, 0f);
            }
        }
        
        private void CacheContent()
        {
            if (rectTransform != null)
            {
                return;
            }
            
            rectTransform = transform as RectTransform;

            Transform container = rectTransform.FindChild("Container");

            card = GameObjectUtils.FindChildComponent<UICard>(container, "UICard");

            inUseImage = GameObjectUtils.FindChildComponent<Image>(container, "InUse");

            fortressIcon = container.FindChild("Stats/SortedStat/Icon");

            statsGroup = container.FindChild("Stats");

            tierLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(container, "Stats/PinnedStat/Value");
            statLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(container, "Stats/SortedStat/Value");

            highlightHandler = GameObjectUtils.FindChildComponent<PromotionHighlightHandler>(container, "PromotionHighlights");

            contentAnimator = GameObjectUtils.FindChildComponent<Animator>(transform, "Container");
            // Animation completion comes only through this dispatcher; Dispose looks it up again
            // to unsubscribe.
            GameObjectUtils.FindChildComponent<AnimatorEventDispatcher>(transform, "Container").AnimatorEvent += OnAnimationEvent;

            // Slots in the promote list never start drags; touches arrive through TouchOccured
            // instead.
            dragEnabled = false;
        }

        private void EnableAll(bool enabled)
        {
            // allEnabled starts true, so the first Initialize with a unit skips this body and the
            // labels are filled by the calls that follow it in Initialize.
            if(allEnabled == enabled)
            {
                return;
            }

            allEnabled = enabled;
            
            EnableMonobehaviour(inUseImage, enabled);
            UpdatePromotableHighlights(enabled);

            fortressIcon.gameObject.SetActive(enabled);
            statsGroup.gameObject.SetActive(enabled);
            
            if (enabled)
            {
                UpdateStatLabel();
                UpdateTierLabel();
            }
            else
            {
                // An empty slot clears both labels rather than keep the previous unit's text.
                statLabel.text = string.Empty;
                tierLabel.text = string.Empty;
            }

            card.EnableAll(enabled);
        }

        public void Dispose()
        {
            AnimatorEventDispatcher animatorDispatcher = GameObjectUtils.FindChildComponent<AnimatorEventDispatcher>(transform, "Container");
            if (animatorDispatcher != null)
            {
                animatorDispatcher.AnimatorEvent -= OnAnimationEvent;
            }
            if (card != null)
            {
                card.Dispose();
                card = null;
            }
            if(playerCompanyEditVO != null)
            {
                playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;
            }

            ClickedEvent = null;
        }

        private void OnSortChanged()
        {
            UpdateStatLabel();
        }

        private void UpdateStatLabel()
        {
            if (playerUnitVO == null || playerCompanyEditVO == null)
            {
                return;
            }

            statLabel.text = PlayerCompanyEditVO.GetPlayerUnitValueStringWithPrefix(playerUnitVO, playerCompanyEditVO.SortData);
            // The stat icon shows only while the active stat type is PvP.
            fortressIcon.gameObject.SetActive(playerCompanyEditVO.SortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP);

            // The value turns green only for a max-level unit while sorting by level; every other
            // case is white.
            if (playerUnitVO.IsMaxLevel && playerCompanyEditVO.SortData.ActiveSortType == UnitSortData.SortTypes.Level)
            {
                statLabel.color = Color.green;
            }
            else
            {
                statLabel.color = Color.white;
            }
        }

        private void UpdateTierLabel()
        {
            // The localized "percentage" text receives the unit's current tier and max tier as its
            // two arguments.
            tierLabel.text = Localization.Get("percentage", new StringList { playerUnitVO.PlayerUnitDef.Tier.ToString(), playerUnitVO.PlayerUnitDef.MaxTier.ToString() });
        }

        private void UpdatePromotableHighlights(bool enabled)
        {
            highlightHandler.gameObject.SetActive(enabled);
            if (!enabled)
            {
                return;
            }

            // Init runs only when the highlights are enabled, so an empty slot never passes a null
            // unit to it.
            highlightHandler.Init(playerUnitVO);
        }

        public void UpdateNewUnitState()
        {
        }

        protected override void TouchOccured()
        {
            base.TouchOccured();

            // Raised on every touch, including touches on an empty slot; the view's handler
            // ignores slots without a unit.
            if (ClickedEvent != null)
            {
                ClickedEvent(this);
            }
        }

        #region helper methods

        public PlayerUnitVO PlayerUnitVO
        {
            get { return playerUnitVO; }
        }

        private void ActivateGameObject(GameObject go, bool active)
        {
            if (go.activeSelf != active)
            {
                go.SetActive(active);
            }
        }

        private void EnableMonobehaviour(MonoBehaviour monobehaviour, bool enabled)
        {
            if(monobehaviour != null && monobehaviour.enabled != enabled)
            {
                monobehaviour.enabled = enabled;
            }
        }

        public UICard Card
        {
            get { return card; }
        }

        #endregion
    }
}
