/*
 * Drives a popup that previews one unit at a time from a list supplied by the caller, filling a
 * card, class text, a skill list and call-to-action buttons for the unit at the current index.
 * Initialize reads every setting and callback from a hashtable and caches child widgets, and it
 * must run before Show, which rebuilds the view and registers the Escape handler. Tab clicks,
 * swipes and returns from the full unit view change the index or stat type and then call
 * UpdateView again, which redraws everything and marks the unit as viewed. The popup never closes
 * itself: exit and call-to-action paths pass the current unit to the exit callback, with a flag
 * saying which path was taken.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

using Log = Core.Logger;
using Core;
using Poker.Shared.DataModel;
using TMPro;
using Poker.Shared.Managers;
using Poker.Client.GameStates.Overlay;
using Poker.Shared;

namespace Poker.Client.UI
{
	public class QuickViewPopup : AnimatedPopup 
	{
		/// <summary>
		/// Static, so every instance of the popup shares this one stack of RestoreState entries.
		/// </summary>
		public static System.Collections.Generic.Stack<RestoreState> RestoreStates = new System.Collections.Generic.Stack<RestoreState>();

		public static readonly string UniqueID = "UI/Popup/QuickViewPopup/QuickViewPopup";

		public enum UnitLocations
		{
			ACTIVE_DECK,
			ACTIVE_FORTRESS,
			UPGRADE_RETIRE_LIST,
			INVENTORY,
			INVALID,
		}

		/// <summary>
		/// Pairs a unit with where it was found and its index in that list; both default to INVALID
		/// and -1 when not given.
		/// </summary>
		public class RestoreState 
		{		
			public PlayerUnitVO playerUnitVO;
			public UnitLocations whereFound;
			public int listIndex;

			public RestoreState(PlayerUnitVO playerUnitVO, UnitLocations whereFound = UnitLocations.INVALID, int listIndex = -1)
			{
				this.playerUnitVO =  playerUnitVO;
				this.whereFound =  whereFound;
				this.listIndex =  listIndex;
			}				
		}

		int currentUnitVOIndex;
		PlayerUnitVO currentUnitVO;
		List<PlayerUnitVO> playerUnitVOs = new List<PlayerUnitVO>();
		PlayerCompanyEditVO playerCompanyEditVO;

		Button battleTabButton;
		Button fortressTabButton;
		TextMeshProUGUI promoMaterialLabel;

		QuickViewCardInfo cardInfo;

		TextMeshProUGUI className;
		TextMeshProUGUI classDescription;

		QuickViewSkillView skillView;

		GameObject buttonGroup;
		Button upgradeButton;
		GameObject upgradeMax;
		Button viewButton;
		GameObject promoteMax;
		Button promoteButton;
		Button promoteButtonReadyToPromote;

		GameObject swipeArrows;

		bool hideBattleTab;
		bool hideFortressTab;
		bool hideCTAButtons;
		bool hideUpgradeButton;
		bool hideViewButton;
		bool hidePromoteButton;
		bool canShowDeckValue;
		PlayerCompanyVO deckValueCompanyVO;

		/// <summary>
		/// Set by UpdateView from CanShowUnitInfo; UpdateClass and UpdateSkills read it, so
		/// UpdateView must set it before calling them.
		/// </summary>
		bool isCurrentUnitValid;
		/// <summary>
		/// True while the popup is hidden for the full unit view, so OnTweenedOut shrinks it
		/// instead of tearing it down.
		/// </summary>
		bool hiddenForUnitInfo;
		bool isAllyUnitList;
		bool wasCreatedInUnitManagement;

		QuickViewPopupSwipeHandler swipeHandler;
		QuickViewCardInfo.StatTypes currentStatType;
		/// <summary>
		/// The tab the player last chose; UpdateView falls back to it whenever the current unit is
		/// not a promotion material.
		/// </summary>
		QuickViewCardInfo.StatTypes lastValidStateType;

		System.Action<PlayerUnitVO, bool> exitClickedCallback;
		System.Action<PlayerUnitVO> upgradeClickedCallback;
		System.Action<PlayerUnitVO> promoteClickedCallback;
		System.Action<PlayerUnitVO, bool> viewClickedCallback;
		System.Action<PlayerUnitVO, int> unitChangedCallback;

		List<PlayerUnitVO> markAsAllyList;
		bool suspendOnShowUnitInfo;

		/// <summary>
		/// The popup state that was current during Initialize; OnViewClicked suspends it when
		/// suspendOnShowUnitInfo is set.
		/// </summary>
		Core.State<OverlayUI> state;

		/// <summary>
		/// Every index and boolean key must be in the hashtable, because unboxing a missing entry
		/// throws; keys read with "as" just become null if missing or of the wrong type.
		/// </summary>
		public QuickViewPopup Initialize(System.Collections.Hashtable popupData)
		{
			base.Initialize();

			state = OverlayUI.Instance.PopupStateMachine.CurrentState;
			gameObject.SetActive(true);

			exitClickedCallback = popupData["exitClickedCallback"] as System.Action<PlayerUnitVO, bool>;
			upgradeClickedCallback = popupData["upgradeClickedCallback"] as System.Action<PlayerUnitVO>;
			promoteClickedCallback = popupData["promoteClickedCallback"] as System.Action<PlayerUnitVO>;
			viewClickedCallback = popupData["viewClickedCallback"] as System.Action<PlayerUnitVO,bool>;
			unitChangedCallback = popupData["unitChangedCallback"] as System.Action<PlayerUnitVO, int>;
			playerUnitVOs = popupData["playerUnitVOs"] as List<PlayerUnitVO>;
			playerCompanyEditVO = popupData["playerCompanyEditVO"] as PlayerCompanyEditVO;
			markAsAllyList = popupData["markAsAllyList"] as List<PlayerUnitVO>;
			currentUnitVOIndex = (int)popupData["initialUnitVOIndex"];
			isAllyUnitList = (bool)popupData["isAllyUnitList"];
			wasCreatedInUnitManagement = (bool)popupData["wasCreatedInUnitManagement"];
			canShowDeckValue = (bool)popupData["canShowDeckValue"];
			deckValueCompanyVO = popupData["deckValueCompanyVO"] as PlayerCompanyVO;

			battleTabButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/TabsGroup/BattleTab");
			fortressTabButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/TabsGroup/FortressTab");
			promoMaterialLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/TabsGroup/PromoMaterialLabel");

			cardInfo = GameObjectUtils.FindChildComponent<QuickViewCardInfo>(cachedTransform, "Content/CardGroup");
			cardInfo.Init(canShowDeckValue, deckValueCompanyVO);

			className = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ClassGroup/ClassName");
			classDescription = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/ClassGroup/ClassDescription");

			skillView = GameObjectUtils.FindChildComponent<QuickViewSkillView>(cachedTransform, "Content/SkillsGroup");
			skillView.Init();

			buttonGroup = cachedTransform.FindChild("Content/ButtonGroup").gameObject;
			upgradeButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonGroup/UpgradeButton");
			upgradeMax = cachedTransform.FindChild("Content/ButtonGroup/UpgradeMax").gameObject;
			viewButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonGroup/ViewButton");
			promoteButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonGroup/PromoteButton");
			promoteMax = cachedTransform.FindChild("Content/ButtonGroup/PromoteMax").gameObject;
			promoteButtonReadyToPromote = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/ButtonGroup/PromoteButtonGreen");

			swipeArrows = cachedTransform.FindChild("Content/CardGroup/SwipeArrows").gameObject;

			hideBattleTab = (bool)popupData["hideBattleTab"];
			// The fortress tab is hidden whenever PvP is still locked, whatever the caller asked
			// for.
			hideFortressTab = (bool)popupData["hideFortressTab"] || PlayerModel.Instance.IsPvPUnlocked == false;
			hideCTAButtons = (bool)popupData["hideCTAButtons"];
			hideUpgradeButton = (bool)popupData["hideUpgradeButton"];
			hideViewButton = (bool)popupData["hideViewButton"];
			hidePromoteButton = (bool)popupData["hidePromoteButton"];
			suspendOnShowUnitInfo = (bool)popupData["suspendOnShowUnitInfo"];

			swipeHandler = GetComponent<QuickViewPopupSwipeHandler>();
			swipeHandler.enabled = true;
			swipeHandler.Init(OnSwipedOffscreen);

			// A one-unit list gets no arrows and no swiping, since swiping would only wrap back to
			// the same unit.
			if (playerUnitVOs.Count == 1)
			{
				swipeArrows.SetActive(false);
				swipeHandler.CanSwipe = false;
			}

			// determine which tab is active and should be shown
			if(hideBattleTab == false)
			{
				// Battle is preferred over fortress, and the chosen tab's button is made
				// non-interactable to show it is selected; if both tabs are hidden, both stat type
				// fields keep their default values.
				currentStatType = lastValidStateType = QuickViewCardInfo.StatTypes.BATTLE;
				battleTabButton.interactable = false;
			}
			else if(hideFortressTab == false)
			{
				currentStatType = lastValidStateType = QuickViewCardInfo.StatTypes.FORTRESS;
				fortressTabButton.interactable = false;
			}

			return this;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public override void Show ()
		{
			base.Show();

			UpdateView();
			ESCKeyHandler.AddListener(OnExitClicked);
		}

		/// <summary>
		/// While hidden for the unit info view the popup is only scaled to zero, which keeps it
		/// alive so OnUnitInfoHidden can restore it.
		/// </summary>
		public override void OnTweenedOut ()
		{
			if(hiddenForUnitInfo)
			{
				cachedTransform.localScale = Vector3.zero;
			}
			else
			{
				base.OnTweenedOut();
			}

		}

		/// <summary>
		/// Removes the Escape listener first so Escape cannot reach this popup while it is hidden.
		/// </summary>
		public void HideForUnitInfo()
		{
			ESCKeyHandler.RemoveListener(OnExitClicked);
			hiddenForUnitInfo = true;
			Hide(null);
		}


		/// <summary>
		/// An out-of-range index or missing unit definition gives an empty card with stat type
		/// UNKNOWN, no tabs, no buttons and a null current unit; the stat, skill and class updates
		/// still run and draw their empty states.
		/// </summary>
		void UpdateView()
		{
			isCurrentUnitValid = CanShowUnitInfo();

			if(isCurrentUnitValid == false)
			{
				currentStatType = QuickViewCardInfo.StatTypes.UNKNOWN;
			}

			if(isCurrentUnitValid == false)
			{
				ShowTabs(false);
				ShowCTAButtons(false);
				currentUnitVO = null;
			}
			else
			{
				currentUnitVO = playerUnitVOs[currentUnitVOIndex];

				// Promotion materials always show the PROMOTION stats; other units show the tab
				// the player last chose.
				if(IsCurrentUnitPromoMaterial())
				{
					currentStatType = QuickViewCardInfo.StatTypes.PROMOTION;
				}
				else
				{
					currentStatType = lastValidStateType;
				}

				// A promotion material gets a label instead of tabs and keeps only the view
				// button.
				if(IsCurrentUnitPromoMaterial())
				{
					//show the label
					ShowTabs(false);
					promoMaterialLabel.gameObject.SetActive(true);
					upgradeButton.gameObject.SetActive(false);
					promoteButton.gameObject.SetActive(false);
					viewButton.gameObject.SetActive(true);
				}
				else
				{
					ShowCTAButtons(hideCTAButtons == false);
                    // Runs after ShowCTAButtons so the max-level and max-promotion markers can
                    // replace the buttons it just turned on.
                    UpdateUpgradePromoteButtons();
					battleTabButton.gameObject.SetActive(!hideBattleTab);
					fortressTabButton.gameObject.SetActive(!hideFortressTab);
					promoMaterialLabel.gameObject.SetActive(false);
				}
			}

			UpdateStats();
			UpdateSkills();
			UpdateClass();
			// Runs last, after the view reflects the unit now being shown.
			MarkUnitAsRead();
		}

	    void UpdateStats()
	    {
	        // The ally flag is chosen per unit when a mark-as-ally list is given and the list is
	        // not already all allies; otherwise the list-wide flag applies to every unit.
	        if (!this.isAllyUnitList && this.markAsAllyList != null)
	        {
	            this.cardInfo.UpdateView(this.currentUnitVO, this.currentStatType, this.markAsAllyList.Contains(this.currentUnitVO));
	        }
	        else
	        {
	            this.cardInfo.UpdateView(this.currentUnitVO, this.currentStatType, this.isAllyUnitList);
	        }
	    }

	    void UpdateClass()
		{
			if(isCurrentUnitValid == false)
			{
				className.text = Localization.Get("class_label", new StringList() { Localization.Get("non_applicable_abbrev") });
				classDescription.text = string.Empty;
				return;
			}

			// The lowercased class builds both localization keys; for example, class "Archer"
			// gives "unit_class_archer" and "unit_class_description_archer".
			string unitClass = currentUnitVO.PlayerUnitDef.UnitClass.ToLower();
			string unitClassText = Localization.Get("unit_class_" + unitClass);

			className.text = Localization.Get("class_label", new StringList() { unitClassText });
			classDescription.text = Localization.Get("unit_class_description_" + unitClass);
		}

		void UpdateSkills()
		{
			// Skills are hidden for invalid units and for promotion materials.
			if(isCurrentUnitValid == false
				|| currentStatType == QuickViewCardInfo.StatTypes.PROMOTION)
			{
				skillView.gameObject.SetActive(false);
				return;
			}

			skillView.gameObject.SetActive(true);
			skillView.UpdateView(currentUnitVO, currentStatType);
		}

		void UpdateUpgradePromoteButtons()
		{
            // Each marker appears only where its button would be allowed: upgradeMax for a unit at
            // max level, promoteMax for a unit that cannot be promoted.
            upgradeMax.SetActive(currentUnitVO.IsMaxLevel && CanShowUpgradeButton());
            promoteMax.SetActive(!currentUnitVO.PlayerUnitDef.CanBePromoted && CanShowPromoteButton());
            
            //Showing instead of the buttons	
            if(upgradeMax.activeInHierarchy)
			{
				upgradeButton.gameObject.SetActive(false);
			}

			if(promoteMax.activeInHierarchy)
			{
				promoteButton.gameObject.SetActive (false);
			}
		}
		
		private void ShowTabs(bool show)
		{
			battleTabButton.gameObject.SetActive(show);
			fortressTabButton.gameObject.SetActive(show);
		}

		/// <summary>
		/// Each button needs both its own rule and the show flag, and the green ready-to-promote
		/// button also needs a unit that is ready to promote and a popup opened from unit
		/// management.
		/// </summary>
		private void ShowCTAButtons(bool show)
		{
			upgradeButton.gameObject.SetActive(CanShowUpgradeButton() && show);
			viewButton.gameObject.SetActive(!hideViewButton && show);
			promoteButton.gameObject.SetActive(CanShowPromoteButton() && show);

			promoteButtonReadyToPromote.gameObject.SetActive(wasCreatedInUnitManagement && currentUnitVO != null && currentUnitVO.IsReadyToPromote && show);

			// The whole button group is hidden when none of the four buttons ended up active.
			if(upgradeButton.gameObject.activeInHierarchy == false && 
				viewButton.gameObject.activeInHierarchy == false && 
				promoteButton.gameObject.activeInHierarchy == false &&
				promoteButtonReadyToPromote.gameObject.activeInHierarchy == false)
			{
				buttonGroup.SetActive(false);
			}
			else
			{
				buttonGroup.SetActive(true);
			}
		}

		/// <summary>
		/// Upgrade and promote buttons are only offered when the popup was opened from unit
		/// management and no hide flag applies.
		/// </summary>
		bool CanShowUpgradeButton()
		{
			return (wasCreatedInUnitManagement && hideUpgradeButton == false && hideCTAButtons == false);
		}

		bool CanShowPromoteButton()
		{
			return (wasCreatedInUnitManagement && hidePromoteButton == false && hideCTAButtons == false);
		}

		/// <summary>
		/// Valid only when the list exists, the index is in range, the entry is not null and
		/// UnitManager knows its unit id; for example, index 3 in a three-unit list is invalid.
		/// </summary>
		bool CanShowUnitInfo()
		{
			return playerUnitVOs != null
				&& currentUnitVOIndex >= 0 && currentUnitVOIndex < playerUnitVOs.Count
				&& playerUnitVOs[currentUnitVOIndex] != null
				&& UnitManager.GetPlayerUnitDef(playerUnitVOs[currentUnitVOIndex].UnitId) != null;
		}

		/// <summary>
		/// Only lastValidStateType changes here; UpdateView then turns it into the current stat
		/// type unless the unit is a promotion material.
		/// </summary>
		public void OnBattleTabClicked()
		{
			battleTabButton.interactable = false;
			fortressTabButton.interactable = true;

			lastValidStateType = QuickViewCardInfo.StatTypes.BATTLE;
			UpdateView();
		}

		public void OnFortressTabClicked()
		{
			fortressTabButton.interactable = false;
			battleTabButton.interactable = true;

			lastValidStateType = QuickViewCardInfo.StatTypes.FORTRESS;
			UpdateView();
		}

		/// <summary>
		/// The callback gets the unit at the index, and the exit callback is then called with true
		/// to close the popup.
		/// </summary>
		public void OnUpgradeClicked()
		{
			if(upgradeClickedCallback != null)
			{
				upgradeClickedCallback( playerUnitVOs[currentUnitVOIndex] );
			}

			CloseForCTA();
		}

		public void OnPromoteClicked()
		{
			if(promoteClickedCallback != null)
			{
				promoteClickedCallback( playerUnitVOs[currentUnitVOIndex] );
			}

			CloseForCTA();
		}

		public void OnViewClicked()
		{
			if(viewClickedCallback != null)
			{
				// The second argument tells the full view whether the battle tab is in use here.
				viewClickedCallback( playerUnitVOs[currentUnitVOIndex], hideBattleTab == false);
			
				// When suspending, the popup is only deactivated and its state suspended, and it
				// waits for Resume; otherwise it closes like the other buttons.
				if(suspendOnShowUnitInfo)
				{
					ESCKeyHandler.RemoveListener(OnExitClicked);			
					state.Suspend();
					this.gameObject.SetActive(false);
				}
				else
				{
					CloseForCTA();
				}

			}
		}

		/// <summary>
		/// A card tap does what the view button does, but only while that button is both active and
		/// interactable.
		/// </summary>
		public void OnCardClicked()
		{
			// click the view button if it is enabled and active
			if(viewButton.gameObject.activeInHierarchy == false || viewButton.interactable == false)
			{
				return;
			}

			OnViewClicked();
		}

		/// <summary>
		/// Does nothing unless the popup was suspended by OnViewClicked; Show then redraws the
		/// current unit.
		/// </summary>
		public void Resume()
		{
			if(suspendOnShowUnitInfo)
			{
				ESCKeyHandler.AddListener(OnExitClicked);
				this.gameObject.SetActive(true);
				this.Show();
			}
		}

		/// <summary>
		/// Passes false to tell the caller the popup closed without a call to action.
		/// </summary>
		public void OnExitClicked()
		{
			ESCKeyHandler.RemoveListener(OnExitClicked);

			if(exitClickedCallback != null)
			{
				exitClickedCallback( playerUnitVOs[currentUnitVOIndex], false );
			}
		}

		private void CloseForCTA()
		{
			ESCKeyHandler.RemoveListener(OnExitClicked);

			if(exitClickedCallback != null)
			{
				exitClickedCallback( playerUnitVOs[currentUnitVOIndex], true );
			}
		}

		/// <summary>
		/// The check uses UnitDef, not PlayerUnitDef, and compares its class name lowercased with
		/// "promotion".
		/// </summary>
		bool IsCurrentUnitPromoMaterial()
		{
			return (currentUnitVO != null && currentUnitVO.UnitDef.UnitClass.ToLower() == "promotion");
		}

		/// <summary>
		/// Undoes the zero scale from OnTweenedOut before Show registers Escape again and redraws.
		/// </summary>
		public void OnUnitInfoHidden()
		{
			cachedTransform.localScale = new Vector3(1, 1, 1);
			hiddenForUnitInfo = false;

			Show();
		}

		/// <summary>
		/// Both directions wrap: in a four-unit list, index 3 goes to 0 on LEFT, and
		/// index 0 goes to 3 the other way.
		/// </summary>
		void OnSwipedOffscreen(QuickViewPopupSwipeHandler.SWIPE_DIRECTION swipeDirection)
		{
			if(swipeDirection == QuickViewPopupSwipeHandler.SWIPE_DIRECTION.LEFT)
			{
				// increment
				currentUnitVOIndex = (currentUnitVOIndex + 1) % playerUnitVOs.Count;
			}
			else
			{
				currentUnitVOIndex = --currentUnitVOIndex;

				if(currentUnitVOIndex < 0)
				{
					currentUnitVOIndex = playerUnitVOs.Count - 1;
				}
			}

			// The caller is told about the new unit only after the view shows it.
			UpdateView();

			if(unitChangedCallback != null)
			{
				unitChangedCallback(playerUnitVOs[currentUnitVOIndex], currentUnitVOIndex);
			}
		}

		/// <summary>
		/// Steps back one unit, wrapping from index 0 to the last index, the same as a non-left
		/// offscreen swipe.
		/// </summary>
		public void OnSwipeLeft()
		{
			currentUnitVOIndex = --currentUnitVOIndex;

			if(currentUnitVOIndex < 0)
			{
				currentUnitVOIndex = playerUnitVOs.Count - 1;
			}

			UpdateView();

			if(unitChangedCallback != null)
			{
				unitChangedCallback(playerUnitVOs[currentUnitVOIndex], currentUnitVOIndex);
			}
		}

		/// <summary>
		/// Steps forward one unit, wrapping from the last index to 0, the same as OFFSCREEN_LEFT.
		/// </summary>
		public void OnSwipeRight()
		{
			// increment
			currentUnitVOIndex = (currentUnitVOIndex + 1) % playerUnitVOs.Count;

			UpdateView();

			if(unitChangedCallback != null)
			{
				unitChangedCallback(playerUnitVOs[currentUnitVOIndex], currentUnitVOIndex);
			}
		}

		void OnTouchedClose(TouchTracker touchTracker, Vector2 screenTouchPosition)
		{
			OnExitClicked();
		}

		public override string GetUniqueID()
		{
			return UniqueID;
		}

		/// <summary>
		/// Does nothing without an edit VO or a valid unit, so invalid cards are never marked as
		/// viewed.
		/// </summary>
		void MarkUnitAsRead()
		{
			if(playerCompanyEditVO == null || CanShowUnitInfo() == false)
			{
				return;
			}

			playerCompanyEditVO.MarkUnitAsViewed(playerUnitVOs[currentUnitVOIndex]);
		}
	}
}
