/*
 * Keeps a shared UnitSortData and a set of on-screen toggles in step. Initialize stores the data
 * and exit callback, then pushes the stored affinity, skill, sort-stat and direction choices into
 * the toggles through UpdateState, and sets the in-use, promotion-pip and stat-type tab controls
 * once. Each click handler plays a click sound and writes the new choice straight back into that
 * same data object. Switching between the Normal and PvP tabs re-runs UpdateState, because PvP
 * hides some options and keeps its own sort type. Closing runs the caller's exit callback once,
 * from either the Continue button or ESC.
 */
using UnityEngine;
using UnityEngine.UI;
using Poker.Client.UI;
using Poker.Client.Audio;
using Poker.Shared.DataModel;
using System;
using Poker.Shared.Managers;
using Core;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.UI {
	public class UnitSortSelectorPopup : Popup {
		public static readonly string UniqueID = "UI/Popup/SortingPopup/SortingPopup";
	
		/// <summary>
		/// Run at most once: OnClickContinue nulls this field before invoking it.
		/// </summary>
		Action onExitClick;
		Animator animator;
		/// <summary>
		/// Shared with the caller and edited in place, so every toggle click is visible to the
		/// caller through its own reference.
		/// </summary>
		UnitSortData sortData;
			
		public Popup Initialize(UnitSortData sortData, Action onExitClick) {
			base.Initialize();
			this.sortData = sortData;
			this.onExitClick = onExitClick;
			cachedTransform = transform;
            // Changed is set to false each time the popup opens.
            sortData.Changed = false;
			animator = GetComponent<Animator>();
			// UpdateState reads ActiveUnitStatType from the data, so the skill and stat toggles
			// match the stored Normal/PvP view before the tab indicator is set below.
			UpdateState();
			InitInUseToggle();
			InitSortType();
			InitPromotionPipToggle();

			// ESC takes the same path as the Continue button, and OnClickContinue removes this
			// listener again.
			ESCKeyHandler.AddListener(OnClickContinue);

			return base.Initialize();
		}

		void InitAffinities() {
			// Toggle colours map to groups as Red=Rock, Green=Scissors, Blue=Paper, Neutral=None;
			// the OnToggle...Affinity handlers use the same pairs.
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/Affinity/Red").isOn = sortData.ShouldShowAffinity(AffinityGroups.Rock);
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/Affinity/Green").isOn = sortData.ShouldShowAffinity(AffinityGroups.Scissors);
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/Affinity/Blue").isOn = sortData.ShouldShowAffinity(AffinityGroups.Paper);
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/Affinity/Neutral").isOn = sortData.ShouldShowAffinity(AffinityGroups.None);
		}

		void InitSkills() {
			// Exactly one skill toggle is switched on; a filter value not listed here leaves the
			// toggles as they are.
			switch(sortData.SkillFilter) {
				case UnitSortData.SkillFilters.All:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SkillToggles/All").isOn = true;
					break;
				case UnitSortData.SkillFilters.HasSkill:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SkillToggles/HasSkill").isOn = true;	
					break;
				case UnitSortData.SkillFilters.AceSkill:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SkillToggles/HasAceSkill").isOn = true;
					break;
				case UnitSortData.SkillFilters.NoSkill:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SkillToggles/NoSkills").isOn = true;					
					break;
			}

			//hide ace skills button on PvP
			var aceSkillButton = GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SkillToggles/HasAceSkill");
			// In PvP the ace-skill toggle is hidden, and if it was the selected one, All is
			// switched on so the visible selection is not a hidden button. Only the toggle is
			// changed here, not sortData.SkillFilter.
			if(sortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP) {
				if(aceSkillButton.isOn) {
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SkillToggles/All").isOn = true;
				}

				aceSkillButton.gameObject.SetActive(false);
			} else {
				aceSkillButton.gameObject.SetActive(true);
			}
		}

		void InitSort() {
			// Reads through ActiveSortType, so the toggle shown is the Normal or the PvP sort type
			// depending on the active view. Example: in PvP with PvPSortType Size, the Size toggle
			// is turned on.
			switch(sortData.ActiveSortType) {
				case UnitSortData.SortTypes.Attack:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/Atk").isOn = true;
					break;
				case UnitSortData.SortTypes.Defense:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/Def").isOn = true;
					break;
				case UnitSortData.SortTypes.HP:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/HP").isOn = true;
					break;
				case UnitSortData.SortTypes.Recovery:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/Heal").isOn = true;
					break;
				case UnitSortData.SortTypes.Level:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/Level").isOn = true;
					break;
				case UnitSortData.SortTypes.Cost:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/Cost").isOn = true;
					break;
				case UnitSortData.SortTypes.AttackCounter:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/Turns").isOn = true;
					break;
				case UnitSortData.SortTypes.UpgradeXP:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/XP").isOn = true;
					break;
				case UnitSortData.SortTypes.Size:
					GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/Size").isOn = true;
					break;
			}

			// XP is offered only in the Normal view, while Size and Turns are offered only in PvP.
			cachedTransform.FindChild("Content/StatToggles/XP").gameObject.SetActive(sortData.ActiveUnitStatType != UnitSortData.UnitStatTypes.PvP);
			cachedTransform.FindChild("Content/StatToggles/Size").gameObject.SetActive(sortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP);
			cachedTransform.FindChild("Content/StatToggles/Turns").gameObject.SetActive(sortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP);
		}

		void InitSortDirection() {
			if(sortData.SortOrder == UnitSortData.SortOrders.Descending) {
				GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SortDirection/Descending").isOn = true;
			} else {
				GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SortDirection/Ascending").isOn = true;
			}
		}

		/// <summary>
		/// The tab index is the integer value of UnitStatTypes; OnClickUnitStatType casts
		/// CurrentTabIndex back the same way.
		/// </summary>
		void InitSortType() {
			GameObjectUtils.FindChildComponent<UITabViewWithIndicator>(cachedTransform, "Content/Tabs/StatsTypeButtons")
				.SetActiveTabImmediate((int)sortData.ActiveUnitStatType);
		}

		void InitInUseToggle() {
			var inUseButton = GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/InUseToggles/InUseToggle");
			var notInUseButton = GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/InUseToggles/NotInUseToggle");

			// UsesInUseFlag controls both toggles together; when it is false they are hidden and
			// the stored show flags are not touched.
			if(sortData.UsesInUseFlag) {
				inUseButton.gameObject.SetActive(true);
				inUseButton.isOn = sortData.ShowInUseUnits;

				notInUseButton.gameObject.SetActive(true);
				notInUseButton.isOn = sortData.ShowNotInUseUnits;
			} else {
				inUseButton.gameObject.SetActive(false);
				notInUseButton.gameObject.SetActive(false);
			}
		}

		void InitPromotionPipToggle() {
			var pipToggle = GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/InUseToggles/PromotionPipsToggle");

			if(sortData.UsesShowPromotionPipsFlag) {

				pipToggle.gameObject.SetActive(true);
				pipToggle.isOn = sortData.ShowPromotionPips;

			} else {
				pipToggle.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Flips the stored value instead of reading the toggle. It stays in step with the toggle
		/// because InitInUseToggle set the toggle from the same value.
		/// </summary>
		public void OnToggleInUse() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.ShowInUseUnits = !sortData.ShowInUseUnits;
		}

		public void OnToggleNotInUse() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.ShowNotInUseUnits = !sortData.ShowNotInUseUnits;
		}

		public void OnTogglePromotionPips() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.ShowPromotionPips = !sortData.ShowPromotionPips;
		}

		public void OnToggleRockAffinity() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ToggleAffity(AffinityGroups.Rock, "Content/Affinity/Red");
		}

		public void OnTogglePaperAffinity() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ToggleAffity(AffinityGroups.Paper, "Content/Affinity/Blue");
		}

		public void OnToggleScissorsAffinity() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ToggleAffity(AffinityGroups.Scissors, "Content/Affinity/Green");
		}

		public void OnToggleNeutralAffinity() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ToggleAffity(AffinityGroups.None, "Content/Affinity/Neutral");
		}

		/// <summary>
		/// Unlike the in-use handlers, this reads the toggle's current isOn and passes it on, so
		/// the stored value always follows the toggle.
		/// </summary>
		void ToggleAffity(AffinityGroups group, string path) {
			sortData.ToggleAffinity(group, GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, path).isOn);
		}

		public void OnToggleAllCards() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.SkillFilter = UnitSortData.SkillFilters.All;
		}

		public void OnToggleCardSkills() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.SkillFilter = UnitSortData.SkillFilters.HasSkill;
		}

		public void OnToggleAceSkills() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.SkillFilter = UnitSortData.SkillFilters.AceSkill;
		}

		public void OnToggleNoSkills() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.SkillFilter = UnitSortData.SkillFilters.NoSkill;
		}

		/// <summary>
		/// Goes through ActiveSortType, so the stat buttons change SortType in the Normal view and
		/// PvPSortType in the PvP view.
		/// </summary>
		public void OnToggleAtk() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.Attack;
		}

		public void OnToggleDef() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.Defense;
		}

		public void OnToggleHP() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.HP;
		}

		public void OnToggleRcv() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.Recovery;
		}

		public void OnToggleLvl() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.Level;
		}

		public void OnToggleCost() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.Cost;
		}

		public void OnToggleXP() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.UpgradeXP;
		}

		public void OnToggleTurns() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.AttackCounter;
		}

		public void OnToggleSize() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			ActiveSortType = UnitSortData.SortTypes.Size;
		}

		public void OnToggleAscending() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.SortOrder = UnitSortData.SortOrders.Ascending;
		}

		public void OnToggleDescending() {
			AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);
			sortData.SortOrder = UnitSortData.SortOrders.Descending;
		}

		void UpdateState() {
			InitAffinities();
			InitSkills();
			InitSort();
			InitSortDirection();
		}

		/// <summary>
		/// Normal and PvP each keep their own sort type. Example: with ActiveUnitStatType PvP,
		/// setting Attack writes PvPSortType and leaves SortType unchanged.
		/// </summary>
		public UnitSortData.SortTypes ActiveSortType {
			get {
				if(sortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvE) {
					return sortData.SortType;
				} else {
					return sortData.PvPSortType;
				}
			} set {
				if(sortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvE) {
					sortData.SortType = value;
				} else {
					sortData.PvPSortType = value;
				}
			}
		}

		public void OnClickUnitStatType(GameObject button) {
			var viewGroup = GameObjectUtils.FindChildComponent<UITabViewWithIndicator>(cachedTransform, "Content/Tabs/StatsTypeButtons");
			// The target is the opposite of the tab now showing: PvP becomes Normal, and any other
			// index becomes PvP.
			var desiredUnitSatType = 
				((UnitSortData.UnitStatTypes)viewGroup.CurrentTabIndex == UnitSortData.UnitStatTypes.PvP)? 
					UnitSortData.UnitStatTypes.PvE : 
					UnitSortData.UnitStatTypes.PvP;

			// A locked PvP view shows the unlock level read from the "pvp_requirement" entry and
			// returns before anything in sortData changes.
			if(desiredUnitSatType == UnitSortData.UnitStatTypes.PvP && !PlayerModel.Instance.IsPvPUnlocked) {
				var requiredLevel = PlayerRequirementManager.GetRequirementValue("pvp_requirement");
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("unlocks_at_level", new StringList(){requiredLevel}), Localization.Get("ok"));
				return;
			}

			// A second gate: the data itself may refuse a view, and that case also returns with
			// sortData unchanged.
			if(!sortData.IsUnitSortTypeAvailable(desiredUnitSatType)) {
				OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("sort_unavailable"), Localization.Get("ok"));
				return;
			}
			
			// The data is updated first because UpdateState reads ActiveUnitStatType to decide
			// which toggles to show and which sort type to display.
			sortData.ActiveUnitStatType = desiredUnitSatType;

			UpdateState();
		}

		public override void Show() {
			base.Show();
			// Restarts the Enter state from normalized time 0 on layer 0.
			animator.Play(Animator.StringToHash("Enter"), 0, 0.0f);
		}

		public override void Hide(PopupHideCompleteDelegate onHideComplete) {
			base.Hide(onHideComplete);
			// The hide completes later, when OnExitComplete calls base.OnHideComplete after the
			// Exit state.
			animator.Play(Animator.StringToHash("Exit"), 0, 0.0f);
		}

		public void OnEnterComplete() {
			animator.Play(Animator.StringToHash("Idle"), 0, 0.0f);
		}

		public void OnExitComplete() {
			base.OnHideComplete();
		}

		/// <summary>
		/// Removes the ESC listener and copies the callback before clearing the field, so a repeat
		/// click or ESC press during or after the callback runs nothing.
		/// </summary>
		public void OnClickContinue() {
			ESCKeyHandler.RemoveListener(OnClickContinue);
			if(onExitClick != null) {
				Action lv_onExitClick = onExitClick;
				onExitClick = null;
				lv_onExitClick();
			}
		}

		/// <summary>
		/// Resets the data, then sets the default toggles: all affinities, in-use and not-in-use
		/// on, promotion pips off, skill All, stat Atk, Descending.
		/// </summary>
		public void OnClickReset() {
			sortData.Reset();

			Transform affinityTransform = cachedTransform.FindChild("Content/Affinity");
			// Every direct child of Content/Affinity is expected to carry a Toggle component.
			foreach(Transform affinity in affinityTransform) {
				affinity.GetComponent<Toggle>().isOn = true;
			}

			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/InUseToggles/InUseToggle").isOn = true;
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/InUseToggles/NotInUseToggle").isOn = true;
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/InUseToggles/PromotionPipsToggle").isOn = false;
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SkillToggles/All").isOn = true;
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/StatToggles/Atk").isOn = true;
			GameObjectUtils.FindChildComponent<Toggle>(cachedTransform, "Content/SortDirection/Descending").isOn = true;
		}
	}
}
