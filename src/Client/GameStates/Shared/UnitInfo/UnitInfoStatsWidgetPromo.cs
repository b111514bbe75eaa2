/*
 * Drives the promotion section of the card panel. Init finds the tab bar, seven star slots and the
 * two tab views, then initializes each view. Show refreshes both views with the card, makes only
 * the active view visible, lights the stars and plays the enter animation. A tab click switches
 * which view is visible without reloading data. activeTab persists across Show calls, so reopening
 * the panel keeps the last chosen tab.
 */
namespace Poker.Client.GameStates.Shared.UnitInfo
{
    using Core;
    using Poker.Client.Audio;
    using Poker.Client.Managers;
    using Poker.Client.UI;
    using Poker.Shared.DataModel;
    using Poker.Shared.Managers;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class UnitInfoStatsWidgetPromo : MonoBehaviour
    {
        /// <summary>
        /// Keyed by tab so that ShowActiveStatView can show the view matching activeTab and hide
        /// every other one.
        /// </summary>
        private Dictionary<Tabs, BaseUnitInfoStatView> statViews = new Dictionary<Tabs, BaseUnitInfoStatView>();
        private Animator contentAnimator;
        private AnimatorEventDispatcher contentAnimatorEventDispatcher;

        private UITabViewWithIndicator tabView;
        /// <summary>
        /// Starts as Locations (0) until a tab is clicked.
        /// </summary>
        private UnitInfoStatsWidgetPromo.Tabs activeTab;

        private List<Image> starsOn = new List<Image>();
        private List<Image> starsOff = new List<Image>();

        public void Init()
        {
            this.tabView = GameObjectUtils.FindChildComponent<UITabViewWithIndicator>(this.transform, "Content/PromotionTabs");

            // Get the stars
            Transform starsContainer = this.transform.FindChild("Content/TopStatsContainer/StarsContainer");

            // Children are named Star1 to Star7, so list entries 0 to 6 map to Star1 to Star7.
            // Show reads both lists up to index 6.
            for (int i = 1; i <= 7; i++)
            {
                this.starsOn.Add(GameObjectUtils.FindChildComponent<Image>(starsContainer, "Star" + i + "/StarOn"));
                this.starsOff.Add(GameObjectUtils.FindChildComponent<Image>(starsContainer, "Star" + i + "/StarOff"));
            }

            this.statViews.Add(UnitInfoStatsWidgetPromo.Tabs.Locations, GameObjectUtils.FindChildComponent<UnitInfoPromoLocationStatView>(this.transform, "Content/FindMoreStats"));
            this.statViews.Add(UnitInfoStatsWidgetPromo.Tabs.Usage, GameObjectUtils.FindChildComponent<UnitInfoPromoUsageStatView>(this.transform, "Content/UsesStats"));

            foreach (BaseUnitInfoStatView view in this.statViews.Values)
            {
                view.Init();
            }

            this.contentAnimator = GameObjectUtils.FindChildComponent<Animator>(this.transform, "Content");

            this.contentAnimatorEventDispatcher = this.contentAnimator.gameObject.GetComponent<AnimatorEventDispatcher>();
            this.contentAnimatorEventDispatcher.AnimatorEvent += OnAnimationEvent;
        }

        public void Dispose()
        {
            this.contentAnimatorEventDispatcher.AnimatorEvent -= OnAnimationEvent;
        }

        public void Show(PlayerUnitVO playerUnitVO, Action<PlayerUnitVO> onNavToPromotionCallback)
        {
            // Sets the tab bar to the stored tab without a transition, so it matches the view
            // ShowActiveStatView makes visible.
            this.tabView.SetActiveTabImmediate((int)this.activeTab);

            ((this.statViews[UnitInfoStatsWidgetPromo.Tabs.Locations] as UnitInfoPromoLocationStatView)).UpdateView(playerUnitVO, null);
            (this.statViews[UnitInfoStatsWidgetPromo.Tabs.Usage] as UnitInfoPromoUsageStatView).UpdateView(playerUnitVO, null, onNavToPromotionCallback);

            this.ShowActiveStatView();

            // Set up the star ratings
            int tier = playerUnitVO.PlayerUnitDef.Tier;
            int maxTier = playerUnitVO.PlayerUnitDef.MaxTier;

            // Off stars mark the tiers the card can reach and on stars the tiers it has. With tier
            // 3 and max tier 5, slots 0 to 4 show off stars, slots 0 to 2 also show on stars, and
            // slots 5 and 6 show nothing. Tiers above 7 are not shown.
            for (int i = 0; i < 7; i++)
            {
                this.starsOff[i].enabled = i < maxTier;
                this.starsOn[i].enabled = i < tier;
            }

            // Restarts Enter from time 0 on layer 0, even if the animation is already playing.
            this.contentAnimator.Play("Enter", 0, 0f);
        }

        public void Hide()
        {
            this.contentAnimator.Play("Exit", 0, 0f);
        }

        private void OnAnimationEvent(string data)
        {
            switch (data)
            {
                case "entered":

                    break;
                case "exited":

                    break;
            }
        }

        public void OnClickTab(int index)
        {
            // Out-of-range indices snap to the nearest tab: 5 becomes Usage and -1 becomes
            // Locations.
            index = Mathf.Clamp(index, 0, 1);

            this.activeTab = (Tabs)index;

            this.ShowActiveStatView();
        }

        private void ShowActiveStatView()
        {
            foreach (Tabs tab in this.statViews.Keys)
            {
                this.statViews[tab].Show(tab == this.activeTab);
            }
        }

        public enum Tabs
        {
            Locations = 0,
            Usage = 1
        }
    }
}
