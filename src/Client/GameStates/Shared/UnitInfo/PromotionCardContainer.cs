/*
 * Drives one cell of the promotion grid. Initialize binds a unit, or null for an empty slot. On
 * first use it caches the child references. It then refreshes the card art, the row of tier stars
 * and the affinity glow shown when the unit is ready to promote. An empty slot hides its visuals
 * through EnableAll rather than being destroyed, so the cell can be reused for another unit.
 * Pressing and releasing toggles a highlight image, and a completed touch raises ClickedEvent with
 * this container so a row can forward it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.GameStates.Shared.UnitInfo
{
    public class PromotionCardContainer : DALVERONestedInputHandler
    {
        /// <summary>
        /// Number of star slots. CacheContent expects children Star1 to Star7 under StarsContainer,
        /// so stars beyond the seventh are never drawn, even when MaxTier is higher.
        /// </summary>
        const int NUM_STARS = 7;

        // Card visuals
        UICard card;
        RectTransform rectTransform;
        Animator cardAnimator;
        Image backing;
        Image highlightImage;
        Image inUseTabBackingImage;
        Image cardShadow;
        GameObject[] tierStars;
        GameObject tierStarsContainer;
        TMPro.TextMeshProUGUI inUseLabel;
        PromotionHighlightHandler highlightHandler;

        // Card container info state
        PlayerUnitVO playerUnitVO;
        /// <summary>
        /// Starts true, so the first EnableAll(true) does nothing and the first EnableAll(false)
        /// really hides the cell. EnableAll skips all work when the requested state already matches
        /// this flag.
        /// </summary>
        bool allEnabled = true;

        public delegate void ClickedDelegate(PromotionCardContainer cardContainer);
        public event ClickedDelegate ClickedEvent;

        public void Initialize(PlayerUnitVO playerUnitVO, bool reset)
        {
            // rectTransform doubles as the "already cached" flag, so the child lookups run only on
            // the first Initialize.
            if (rectTransform == null)
            {
                CacheContent();
            }

            // Restarts the idle animation on every call, including the early return below for a
            // unit that is already bound.
            cardAnimator.Play("IdleDefault", 0, 0.0f);

            // Clearing the field before EnableAll(false) matters: EnableAll re-initialises the
            // highlight handler with this field, and a null unit turns every affinity glow off.
            if (playerUnitVO == null)
            {
                this.playerUnitVO = null;
                EnableAll(false);
                return;
            }
            else if (!reset && ReferenceEquals(playerUnitVO, this.playerUnitVO))
            {
                // Same instance and no forced reset means nothing changed, so the refresh is
                // skipped. The check is by reference, so an equal but distinct object still gets a
                // full refresh.
                return;
            }

            // Assigned before EnableAll(true) so that the highlight handler Init inside EnableAll
            // sees the new unit rather than the previous one.
            this.playerUnitVO = playerUnitVO;
            EnableAll(true);

            // Card
            card.Init(playerUnitVO.PlayerUnitDef);

            // Tier stars
            UpdateTierStars();

            // Highlights
            UpdateHighlights();

            // Navigation
            UpdateNavigation();

            // The press highlight always starts off; only PointerDown turns it on.
            ShowHighlight(false);
        }

        /// <summary>
        /// Looks up children by fixed names in the cell's hierarchy. Later methods assume every one
        /// of these references was found.
        /// </summary>
        void CacheContent()
        {
            if (rectTransform != null)
            {
                return;
            }

            rectTransform = transform as RectTransform;
            Transform container = rectTransform.FindChild("Container");
            cardAnimator = GetComponent<Animator>();

            card = container.FindChildComponent<UICard>("UICard");
            backing = container.FindChildComponent<Image>("Backing");
            highlightImage = container.FindChildComponent<Image>("Highlight");
            inUseTabBackingImage = container.FindChildComponent<Image>("InUseTab");
            // The in-use tab is hidden here once, and nothing else in this class shows it.
            inUseTabBackingImage.gameObject.SetActive(false);
            cardShadow = container.FindChildComponent<Image>("CardShadow");
            tierStarsContainer = container.FindChild("StarsContainer").gameObject;

            tierStars = new GameObject[NUM_STARS];
            for (int i = 0; i < NUM_STARS; ++i)
            {
                int starNum = i + 1;
                // Stars are named from 1, so index 0 maps to Star1 and index 6 to Star7.
                tierStars[i] = container.FindChild("StarsContainer/Star" + starNum).gameObject;
            }

            highlightHandler = container.FindChildComponent<PromotionHighlightHandler>("PromotionHighlights");

            // dragEnabled is inherited from the base input handler; turning it off leaves this
            // cell with press and touch input only.
            dragEnabled = false;
        }

        void EnableAll(bool enabled)
        {
            if (allEnabled == enabled)
            {
                return;
            }

            allEnabled = enabled;

            // Backing
            EnableMonobehaviour(backing, enabled);

            // Highlight
            EnableMonobehaviour(highlightImage, enabled);

            // In Use Tab
            EnableMonobehaviour(inUseTabBackingImage, enabled);

            // Card Shadow
            EnableMonobehaviour(cardShadow, enabled);
            
            // Tier Stars
            if (tierStarsContainer != null)
            {
                tierStarsContainer.SetActive(enabled);
            }

            // Card highlights
            EnableMonobehaviour(highlightHandler, enabled);
            // Init runs again so the glow matches the current unit; for a null unit it hides every
            // glow.
            if (highlightHandler != null)
            {
                highlightHandler.Init(playerUnitVO);
            }

            // Card
            card.EnableAll(enabled);
        }

        /// <summary>
        /// For example, MaxTier 5 and Tier 3 show stars 1 to 5, activate the StarOn child of stars
        /// 1 to 3, and hide stars 6 and 7.
        /// </summary>
        void UpdateTierStars()
        {
            int maxTier = playerUnitVO.PlayerUnitDef.MaxTier;
            int tier = playerUnitVO.PlayerUnitDef.Tier;

            for (int i = 0; i < NUM_STARS; ++i)
            {
                int starNum = i + 1;
                bool show = (starNum <= maxTier);
                tierStars[i].SetActive(show);

                bool on = (starNum <= tier);
                tierStars[i].transform.FindChild("StarOn").gameObject.SetActive(on);
            }
        }

        /// <summary>
        /// EnableAll also runs the handler Init, but only when the enabled state flips. This call
        /// covers rebinding a different unit to a cell that is already enabled, where EnableAll
        /// returns early.
        /// </summary>
        void UpdateHighlights()
        {
            if (highlightHandler != null)
            {
                highlightHandler.Init(playerUnitVO);
            }
        }

        void UpdateNavigation()
        {
        }

        public void ShowHighlight(bool show)
        {
            EnableMonobehaviour(highlightImage, show);
        }

        /// <summary>
        /// Runs base handling first, then notifies listeners; PromotionCardRow subscribes here to
        /// forward the click.
        /// </summary>
        protected override void TouchOccured()
        {
            base.TouchOccured();

            if (ClickedEvent != null)
            {
                ClickedEvent(this);
            }
        }

        protected override void PointerDown(PointerEventData eventData)
        {
            base.PointerDown(eventData);
            // Shows the highlight while the finger is down; PointerUp hides it again.
            ShowHighlight(true);
        }

        protected override void PointerUp(PointerEventData eventData)
        {
            base.PointerUp(eventData);
            ShowHighlight(false);
        }

        /// <summary>
        /// Accepts null components and only writes enabled when it would change.
        /// </summary>
        void EnableMonobehaviour(MonoBehaviour monobehaviour, bool enabled)
        {
            if (monobehaviour != null && monobehaviour.enabled != enabled)
            {
                monobehaviour.enabled = enabled;
            }
        }

        /// <summary>
        /// Nulling card makes a second Dispose skip it. Clearing ClickedEvent drops every
        /// subscriber, the owning row included.
        /// </summary>
        public void Dispose()
        {
            if (card != null)
            {
                card.Dispose();
                card = null;
            }

            ClickedEvent = null;
        }

        public PlayerUnitVO PlayerUnitVO
        {
            get { return playerUnitVO; }
        }
    }
}
