/*
 * Shows the upgradeable units of the player's company as scrolling rows of CARDS_PER_ROW card
 * containers, and raises UpgradeEvent with the unit whose card is tapped. UpdateView fetches the
 * unit list, refreshes the sort, title and capacity labels, then resizes the scroller.
 * InitializeCardRow maps each row index to a five-unit slice of that list. Show subscribes to sort
 * changes and Hide unsubscribes. A sort change runs a shrink, refresh and grow sequence while all
 * raycasters are off. Init must run first, since it finds the child components the other methods
 * use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using Poker.Client.Audio;
using TMPro;
using Poker.Client.FTUE;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.GameStates.UnitManagement
{
	public class UpgradeAllUnitsView : BaseUnitManagementView
	{
		public event System.Action<PlayerUnitVO> UpgradeEvent;

		/// <summary>
		/// Row width used for slicing units into rows and for the scroller's row count; each card
		/// row also builds exactly this many containers.
		/// </summary>
		public const int CARDS_PER_ROW = 5;

		private enum States
		{
			Off,
			View
		}

		private enum Animations
		{
			IdleOff,
			IdleDefault,
		}

		private States currentState = States.Off;
		private Animations currentAnimation = Animations.IdleOff;

		private DALVEROOptimizedScrollRect scroller;
		private PlayerUnitVO.List currentUnits;

		private TextMeshProUGUI sortBtnLabel;

		protected GameObject sortFilterGO;

		private TextMeshProUGUI titleLabel;
		private TextMeshProUGUI capacityLabel;
		/// <summary>
		/// Last inventory limit written to the label, which FixedUpdate compares against; it starts
		/// at 0, so any nonzero limit causes a refresh on the first FixedUpdate.
		/// </summary>
		private int previousCapacityValue;

		public void Init(PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager cardDragManager)
		{
			base.Init(playerCompanyEditVO);

			sortBtnLabel = content.FindChildComponent<TextMeshProUGUI>("TopBar/SortButton/SortLabels/Value");

			sortFilterGO = content.Find("TopBar/SortButton/FilterIcon").gameObject;

			titleLabel = content.FindChildComponent<TextMeshProUGUI>("TopBar/UpgradeText");
			capacityLabel = content.FindChildComponent<TextMeshProUGUI>("Capacity/Value");
			helpButtonAnimator = content.FindChildComponent<Animator>("Navigation/HelpButton");

			this.scroller = content.FindChildComponent<DALVEROOptimizedScrollRect>("ScrollerContainer/Scroller");
			this.scroller.Initialize(0);
			this.scroller.UpdateVelocity = true;

			if(FTUEManager.CheckEvent("FTUE_FIRST_VISIT_UPGRADE"))
			{
				BeginUpgradeFTUE();
			}

			PlayAnimation(Animations.IdleDefault);
		}

		private void BeginUpgradeFTUE()
		{
			// Input is blocked while the tutorial popup is pending; every popup callback turns
			// raycasters back on.
			OverlayUI.EnableGraphicRaycasters(false);

			// The popup opens after 0.25 seconds; its first and third callbacks end with the
			// help-button attention animation, while the second opens the help menu instead.
			DelayedCallController.DelayCall(0.25f, ()=>OverlayUI.Instance.ShowFTUEPopup(FTUEManager.FindEvent("FTUE_FIRST_VISIT_UPGRADE"), OnFTUEComplete, OnFTUECompleteShowHelp, OnFTUEComplete));

			// Marked complete as soon as the popup is scheduled, before any popup callback has
			// run.
			FTUEManager.MarkFTUEEventComplete("FTUE_FIRST_VISIT_UPGRADE");
		}

		private void OnFTUEComplete(BasePopupState popupState)
		{
			OverlayUI.EnableGraphicRaycasters(true);
			PlayHelpAttentionAnimation();
		}

		private void OnFTUECompleteShowHelp(BasePopupState popupState)
		{
			ShowHelpMenu();
			OverlayUI.EnableGraphicRaycasters(true);
		}

		public void FixedUpdate()
		{
			// Polls every physics step; only a change in the inventory limit triggers a refresh
			// here, while unit-count changes reach the label through UpdateView.
			if(previousCapacityValue != PlayerModel.Instance.InventoryLimit) UpdateCapacityValue();
		}

		public void UpdateView(bool reset)
		{
			base.UpdateView();

			this.currentUnits = playerCompanyEditVO.GetUpgradeableUnits();

			UpdateSortLabel();
			UpdateTitleLabel();
			UpdateCapacityValue();

			// Row count is ceil(units / 5): 12 units give 3 rows, the last with 2 cards and 3
			// empty containers.
			scroller.UpdateWindow(ScrollerItemCount, reset);

			if(reset) scroller.Align(DALVEROScrollRectNew.Alignment.Bottom);
		}

		public override void Dispose()
		{
			base.Dispose();

			playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;

			if(scroller != null)
			{
				scroller.Dispose();
				scroller = null;
			}
		}

		public void InitializeCardRow(IFRGOptimizedScrollRectItem cardRowItem, int index, bool reset)
		{
			UpgradeAllViewCardRow cardRow = cardRowItem as UpgradeAllViewCardRow;

			if(cardRow == null) return;
			
			// Row 2 covers units 10 to 14; slots past the end of the list get no unit.
			int startIndex = index * CARDS_PER_ROW;
			int endIndex = startIndex + CARDS_PER_ROW - 1;
			cardRow.Initialize(playerCompanyEditVO, currentUnits, startIndex, endIndex, reset);

			// Removing before adding keeps a single subscription when the same row object is
			// initialized again for another index.
			cardRow.CardClickedEvent -= OnCardClicked;
			cardRow.CardClickedEvent += OnCardClicked;
		}

		private void OnCardClicked(UpgradeAllViewCardContainer cardContainer)
		{
			// Empty containers in a partial last row still report taps; they carry no unit and are
			// ignored here.
			if(cardContainer.PlayerUnitVO == null) return;

			UpdateNewUnitState();

			if(UpgradeEvent != null)
			{
				AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK");
				UpgradeEvent(cardContainer.PlayerUnitVO);
			}
		}

		private void UpdateNewUnitState()
		{
			foreach(IFRGOptimizedScrollRectItem scrollRectItem in scroller.CachedItems)
			{
				UpgradeAllViewCardRow cardRow = scrollRectItem as UpgradeAllViewCardRow;
				if(cardRow == null) continue;
				cardRow.UpdateNewUnitState();
			}
		}

		public override void Show()
		{
			// Show only runs from Off, so repeated calls cannot stack sort subscriptions.
			if(currentState != States.Off) return;

			base.Show();
			
			playerCompanyEditVO.SortData.SortChangedEvent += OnSortChanged;

			ChangeState(States.View);
		}

		public override void Hide()
		{
			if(currentState == States.Off) return;

			playerCompanyEditVO.SortData.SortChangedEvent -= OnSortChanged;

			ChangeState(States.Off);
		}

		public void OnClickedSort()
		{
			PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
			OverlayUI overlayUI = OverlayUI.Instance;
			Hashtable data = new Hashtable();
			data.Add("unitSortData", playerCompanyEditVO.SortData);
			// The popup receives the shared sort data and calls OnSortClosed when it closes.
			data.Add("closedCallback", new System.Action(OnSortClosed));
			popupStateMachine.PushState(new UnitSortSelectorPopupState(overlayUI, data));
		}

		private void OnSortClosed()
		{
			// The changed event reaches OnSortChanged only while the view is shown and subscribed.
			playerCompanyEditVO.SortData.DispatchChangedEvent();
		}

		private void OnSortChanged()
		{
			// All raycasters stay off through shrink, data refresh and grow; only the final grow
			// callback turns them back on.
			OverlayUI.EnableAllGraphicRaycasters(false);
			AnimateShrinkingContainers(()=>
				{
					UpdateView(true);
					AnimateGrowingContainers(()=>
						{
							for(int i = 0; i < scroller.CachedItems.Count; i++)
							{
								UpgradeAllViewCardRow cardRow = scroller.CachedItems[i] as UpgradeAllViewCardRow;
								if(cardRow == null) continue;
								for(int j = 0; j < cardRow.CardContainers.Count; j++)
								{
									UpgradeAllViewCardContainer cardContainer = cardRow.CardContainers[j];
									if(cardContainer != null)
									{
										// Shrinking set each card to delay its sprite load, so
										// sprites are initialized here once the new cards have
										// grown.
										cardContainer.Card.InitUnitSprite(false);
									}
								}
							}

							OverlayUI.EnableAllGraphicRaycasters(true);
						});
				});
		}

		private void AnimateShrinkingContainers(System.Action complete)
		{
			// With no cached rows no container would report completion, so the callback is called
			// directly.
			if(scroller.CachedItems.Count == 0)
			{
				if(complete != null) complete();
				return;
			}

			// Per-row stagger: row i starts after i times 0.01 seconds, so row 3 waits 0.03
			// seconds and the last row starts last.
			float totalDelay = 0.01f;

			for(int i = 0; i < scroller.CachedItems.Count; i++)
			{
				UpgradeAllViewCardRow cardRow = scroller.CachedItems[i] as UpgradeAllViewCardRow;
				if(cardRow == null) continue;
				for(int j = 0; j < cardRow.CardContainers.Count; j++)
				{
					UpgradeAllViewCardContainer cardContainer = cardRow.CardContainers[j];
					// Only the last filled container in the last cached row carries the callback:
					// the fifth slot, or the slot whose right neighbour has no unit. With 2 units
					// in that row, slot 1 gets it because slot 2 is empty.
					bool isLast = (i == scroller.CachedItems.Count - 1 && (cardContainer.PlayerUnitVO != null || j == 0) && (j == cardRow.CardContainers.Count - 1 || cardRow.CardContainers[j+1].PlayerUnitVO == null)) ? true : false;
					System.Action cb = (isLast) ? complete : null;
					cardContainer.ShowShrink(cb, i * totalDelay, true);
				}
			}
		}

		/// <summary>
		/// Mirrors AnimateShrinkingContainers with the Grow animation, the same per-row stagger and
		/// the same rule for which container gets the callback.
		/// </summary>
		private void AnimateGrowingContainers(System.Action complete)
		{
			if(scroller.CachedItems.Count == 0)
			{
				if(complete != null) complete();
				return;
			}

			float totalDelay = 0.01f;

			for(int i = 0; i < scroller.CachedItems.Count; i++)
			{
				UpgradeAllViewCardRow cardRow = scroller.CachedItems[i] as UpgradeAllViewCardRow;
				if(cardRow == null) continue;
				for(int j = 0; j < cardRow.CardContainers.Count; j++)
				{
					UpgradeAllViewCardContainer cardContainer = cardRow.CardContainers[j];
					bool isLast = (i == scroller.CachedItems.Count - 1 && (cardContainer.PlayerUnitVO != null || j == 0) && (j == cardRow.CardContainers.Count - 1 || cardRow.CardContainers[j+1].PlayerUnitVO == null)) ? true : false;
					System.Action cb = (isLast) ? complete : null;
					cardContainer.ShowGrow(cb, i * totalDelay);
				}
			}
		}

		private void ChangeState(States newState)
		{
			if(newState == currentState) return;

			// Scroller velocity is off during a transition and restored only when entering View,
			// so it stays off after Hide.
			scroller.UpdateVelocity = false;

			switch(newState)
			{
				case States.View:
				{
					switch(currentState)
					{
						case States.Off:
						{
							PlayAnimation(Animations.IdleDefault);
						}
						break;
					}

					scroller.UpdateVelocity = true;
				}
				break;
			}

			currentState = newState;
		}

		private void UpdateCapacityValue()
		{
			this.previousCapacityValue = PlayerModel.Instance.InventoryLimit;

			if(capacityLabel != null && playerCompanyEditVO != null)
			{
				int count = this.playerCompanyEditVO.UnitCount;
				int inventoryLimit = PlayerModel.Instance.InventoryLimit;
				// Red when the company holds more units than the limit, for example 52 of 50; a
				// count equal to the limit stays white.
				capacityLabel.color = (count > inventoryLimit) ? Color.red : Color.white;
				capacityLabel.text = Localization.Get("percentage", new StringList() { count.ToString(), inventoryLimit.ToString() });
			}
		}

		private void UpdateSortLabel()
		{
			if(sortBtnLabel != null)
			{
				sortBtnLabel.text = PlayerCompanyEditVO.GetSortTypeString(playerCompanyEditVO.SortData.ActiveSortType);
			}

			if(sortFilterGO != null && sortFilterGO.activeSelf != playerCompanyEditVO.SortData.IsFiltering)
			{
				sortFilterGO.SetActive(playerCompanyEditVO.SortData.IsFiltering);
			}
		}

		private void UpdateTitleLabel()
		{
			if(titleLabel != null)
			{
				// Needs currentUnits to be set, which UpdateView does before calling this.
				titleLabel.text = (currentUnits.Count == 0) ? Localization.Get("no_upgradeable_units") : Localization.Get("select_a_card");
			}
		}

		public void OnClickAddMoreCapacity()
		{
			OverlayUI.Instance.PopupStateMachine.PushState(new ExpandArsenalPopupState(OverlayUI.Instance, null));
		}

		protected override void ExitComplete()
		{
			base.ExitComplete();

			// Resetting to IdleOff lets the next PlayAnimation(IdleDefault) play instead of being
			// skipped as unchanged.
			PlayAnimation(Animations.IdleOff);
		}

		private void PlayAnimation(Animations newAnimation)
		{
			if(newAnimation == currentAnimation) return;
			viewAnimator.Play(newAnimation.ToString(), 0, 0.0f);
			currentAnimation = newAnimation;
		}

		private int ScrollerItemCount
		{
			get
			{
				if(currentUnits == null) return 0;
				return Mathf.CeilToInt(currentUnits.Count / (float)CARDS_PER_ROW);
			}
		}

		public override FTUEHelpMenuDef.Locations HelpMenuLocation						{ get { return FTUEHelpMenuDef.Locations.Upgrade; } }
	}
}
