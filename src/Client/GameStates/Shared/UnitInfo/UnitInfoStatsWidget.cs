/*
 * Drives the whole unit info panel. Init finds the class label, the seven star pairs, the tab bar
 * and the three tab views keyed by Tabs, and subscribes to the content animator's events. Show
 * builds the enemy unit for the player unit once and passes both to every tab view, so all tabs
 * hold current data. It then makes only the active tab visible, sets the stars and plays Enter.
 * Tab clicks only switch visibility and reuse the data from the last Show. Init must run once
 * before Show, and Dispose removes the event handler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.UI;
using TMPro;

using Core;

using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates.Shared.UnitInfo

{
	public class UnitInfoStatsWidget : MonoBehaviour
	{
		#region View Properties

		TextMeshProUGUI classLabel;

		List<Image> starsOn = new List<Image>();
		List<Image> starsOff = new List<Image>();


		Animator contentAnimator;
		AnimatorEventDispatcher contentAnimatorEventDispatcher;


		/// <summary>
		/// The values 0, 1 and 2 match the tab indices used by tabView and OnClickTab.
		/// </summary>
		public enum Tabs
		{
			Battle,
			Skills,
			Fortress
		}
		Tabs activeTab;

		UITabViewWithIndicator tabView;
		Dictionary<Tabs, BaseUnitInfoStatView> statViews = new Dictionary <Tabs, BaseUnitInfoStatView>(); 

		#endregion

		Transform cachedTransform;

		#region Core

		public void Init()
		{
			this.cachedTransform = this.transform;

			this.classLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Content/TopStatsContainer/Class");

			Transform starsContainer = this.cachedTransform.FindChild("Content/TopStatsContainer/StarsContainer");

			// Children are named Star1 to Star7, so list index 0 holds Star1.
			for (int i = 1; i <= 7; i++)
			{
				starsOn.Add(GameObjectUtils.FindChildComponent<Image>(starsContainer, "Star" + i + "/StarOn"));
				starsOff.Add(GameObjectUtils.FindChildComponent<Image>(starsContainer, "Star" + i + "/StarOff"));
			}

			this.tabView = GameObjectUtils.FindChildComponent<UITabViewWithIndicator>(this.cachedTransform, "Content/Tabs");
			this.statViews.Add(Tabs.Battle, GameObjectUtils.FindChildComponent<UnitInfoBattleStatView>(this.cachedTransform, "Content/BattleStats"));
			this.statViews.Add(Tabs.Skills, GameObjectUtils.FindChildComponent<UnitInfoSkillStatView>(this.cachedTransform, "Content/SkillsScrollView"));
			this.statViews.Add(Tabs.Fortress, GameObjectUtils.FindChildComponent<UnitInfoFortressStatView>(this.cachedTransform, "Content/FortressStats"));

			foreach(BaseUnitInfoStatView statView in this.statViews.Values)
			{
				statView.Init();
			}

			this.contentAnimator = GameObjectUtils.FindChildComponent<Animator>(this.cachedTransform, "Content");

			this.contentAnimatorEventDispatcher = this.contentAnimator.gameObject.GetComponent<AnimatorEventDispatcher>();
			this.contentAnimatorEventDispatcher.AnimatorEvent += OnAnimationEvent;
		}

		public void Show(PlayerUnitVO playerUnitVO, Tabs activeTab)
		{
			this.activeTab = activeTab;
			this.tabView.SetActiveTabImmediate((int)activeTab);

			// Built once per Show and shared by all three tab views, each of which handles a null
			// result itself.
			EnemyUnitVO pvpUnitVO = UnitManager.TryCreateEnemyUnitVO(playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level);

			// For example, a UnitClass of "Warrior" gives the key "unit_class_warrior".
			string classString = "unit_class_"+playerUnitVO.PlayerUnitDef.UnitClass.ToLower();
			
			this.classLabel.text = Localization.Get(classString);

			foreach (BaseUnitInfoStatView statView in this.statViews.Values)
			{
				statView.UpdateView(playerUnitVO, pvpUnitVO);
			}

			ShowActiveStatView();

			int tier = playerUnitVO.PlayerUnitDef.Tier;
			int maxTier = playerUnitVO.PlayerUnitDef.MaxTier;

			// Outlines mark the maximum tier and filled stars mark the current tier. With tier 3
			// and maxTier 5, stars 1 to 5 show outlines, stars 1 to 3 are filled, and stars 6 and
			// 7 show neither.
			for (int i = 0; i < 7; i++)
			{
				this.starsOff[i].enabled = (i < maxTier);
				this.starsOn[i].enabled = (i < tier);
			}

			// Playing on layer 0 at normalized time 0 restarts Enter even if it is already
			// playing.
			this.contentAnimator.Play(Animator.StringToHash("Enter"), 0, 0);
		}

		public void Dispose()
		{
			this.contentAnimatorEventDispatcher.AnimatorEvent -= OnAnimationEvent;
		}

		void ShowActiveStatView()
		{
			// Every view gets Show, with true only for the active tab, so switching tabs also
			// hides the previous one.
			foreach (Tabs item in this.statViews.Keys)
			{
				this.statViews[item].Show(item == this.activeTab);
			}
		}

		public void OnClickTab(int index)
		{
			// Clamped to 0..2 so any index maps to a defined Tabs value.
			index = Mathf.Clamp(index, 0, 2);

			this.activeTab = (Tabs)index;
			ShowActiveStatView();
		}

		public void Hide()
		{
			this.contentAnimator.Play(Animator.StringToHash("Exit"), 0, 0);
		}

		void OnAnimationEvent(string data)
		{
			switch(data)
			{
				case "entered":
					break;
					
				case "exited":
					break;
			}
		}
		#endregion

		#region Get/Set
	
		public Tabs ActiveTab
		{
			get { return this.activeTab; }
		}

		#endregion
	}
}
