/*
 * Builds the usage tab. From the player's inventory it keeps only the owned cards whose promotion
 * recipe lists the shown card as a material, puts ready-to-promote cards first, and feeds them to
 * a virtualized scroller four cards per row. The scroller calls InitializeCardRow for each row it
 * builds. A card click opens a quick-view popup over the same list, and the popup's callbacks
 * recenter the scroller and pulse the card the player closed on. UpdateView must run after Init,
 * and before the scroller asks for rows, because rows read currentUnits.
 */
namespace Poker.Client.GameStates.Shared.UnitInfo
{
	using Core;
	using Poker.Client.Audio;
	using Poker.Client.GameStates.Overlay;
	using Poker.Client.Managers;
	using Poker.Client.UI;
	using Poker.Shared.DataModel;
	using Poker.Shared.Managers;
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class UnitInfoPromoUsageStatView : BaseUnitInfoStatView
	{
		public const int CARDS_PER_ROW = 4;

		private Button missionsButton;
		private TextMeshProUGUI noCardsToPromoteTxtFld;
		private TextMeshProUGUI descriptionTxtFld;
		private DALVEROOptimizedScrollRect scrollRect;
		private Transform cachedTransform;
		private QuickViewCardHighlightEffect quickViewCardHighlightEffect;

		private PlayerUnitVO.List currentUnits;
		private Action<PlayerUnitVO> onNavToPromotionCallback;

		/// <summary>
		/// Rows needed, rounded up: 9 units give ceil(9 / 4) = 3 rows, the last holding one card,
		/// and no list gives 0 rows.
		/// </summary>
		private int ScrollerItemCount
		{
			get
			{
				if (this.currentUnits == null)
				{
					return 0;
				}

				return Mathf.CeilToInt((float)this.currentUnits.Count / CARDS_PER_ROW);
			}
		}

		public override void Init()
		{
			base.Init();

			this.cachedTransform = this.transform;

			this.scrollRect = GameObjectUtils.FindChildComponent<DALVEROOptimizedScrollRect>(this.cachedTransform, "Content/ScrollerContainer/Scroller");

			this.missionsButton = GameObjectUtils.FindChildComponent<Button>(this.cachedTransform, "Content/ScrollerContainer/Scroller/Content/MissionsButton");
			this.noCardsToPromoteTxtFld = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Content/ScrollerContainer/Scroller/Content/NoCardsToPromote");
			this.descriptionTxtFld = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.cachedTransform, "Content/ScrollerContainer/Scroller/Content/Description");

			this.quickViewCardHighlightEffect = this.cachedTransform.FindChild("Content").GetComponent<QuickViewCardHighlightEffect>();
		}

		public override void Dispose()
		{
			base.Dispose();

			if (this.currentUnits != null)
			{
				this.currentUnits.Clear();
				this.currentUnits = null;
			}

			if (this.scrollRect != null)
			{
				this.scrollRect.Dispose();
				this.scrollRect = null;
			}

			this.quickViewCardHighlightEffect.StopPulseEffect();
		}

		public void UpdateView(PlayerUnitVO playerUnitVO, EnemyUnitVO pvpUnitVO, Action<PlayerUnitVO> onNavToPromotionCallback)
		{
			base.UpdateView(playerUnitVO, pvpUnitVO);

			this.playerUnitVO = playerUnitVO;
			this.onNavToPromotionCallback = onNavToPromotionCallback;

			PlayerUnitVO.List allUnits = PlayerModel.Instance.Inventory.GetAllUnits();

			// ShouldRemoveUnit reads this.playerUnitVO, so that field has to be assigned above
			// before this filter runs.
			allUnits.RemoveAll(ShouldRemoveUnit);

			if (this.currentUnits != null)
			{
				this.currentUnits.Clear();
			}

			this.currentUnits = new PlayerUnitVO.List();

			if (allUnits.Count > 0)
			{
				for (int i = 0; i < allUnits.Count; i++)
				{
					// Sort the cards so that cards that are ready to promote will show up first
					if (allUnits[i].IsReadyToPromote)
					{
						// Inserting at index 0 puts ready cards ahead of the rest but reverses
						// their order among themselves: ready A then B in the inventory end up as
						// B, A. Cards that are not ready keep inventory order.
						this.currentUnits.Insert(0, allUnits[i]);
					}
					else
					{
						this.currentUnits.Add(allUnits[i]);
					}
				}

				this.missionsButton.gameObject.SetActive(false);
				this.noCardsToPromoteTxtFld.gameObject.SetActive(false);
				this.descriptionTxtFld.gameObject.SetActive(true);
			}
			else
			{
				// Only show the missions button if they can see the promo view. If they don't have any units, 
				// the missions button in the description will go to the promo view and it will look weird 
				// if we show the "missions" button that to them that goes to the promo view.
				if (this.missionsButton != null && GameStateController.Instance.UnitInfo != null)
				{
					this.missionsButton.gameObject.SetActive(GameStateController.Instance.UnitInfo.AllowPromoViewNav);
				}
				this.noCardsToPromoteTxtFld.gameObject.SetActive(true);
				this.descriptionTxtFld.gameObject.SetActive(false);
			}

			// The scroller is resized to the row count of the list just built, so it runs whether
			// or not any cards matched.
			this.scrollRect.UpdateWindow(this.ScrollerItemCount, true);
			this.scrollRect.Align(DALVEROScrollRectNew.Alignment.Bottom);

			allUnits.Clear();
			allUnits = null;
		}


		public override void Show(bool show)
		{
			base.Show(show);

			if (!show)
			{
				return;
			}

			// Realigns each time the tab becomes visible; hiding leaves the scroller as it is.
			this.scrollRect.Align(DALVEROScrollRectNew.Alignment.Bottom);
		}

		public void InitializeCardRow(IFRGOptimizedScrollRectItem cardRowItem, int index, bool reset)
		{
			PromotionCardRow row = cardRowItem as PromotionCardRow;

			if (row == null)
			{
				return;
			}

			// A row index maps to an inclusive range of cards: row 2 covers units 8 to 11. On the
			// last row, endIndex can run past the end of the list.
			int startIndex = index * CARDS_PER_ROW;
			int endIndex = startIndex + CARDS_PER_ROW - 1;

			row.Initialize(this.currentUnits, startIndex, endIndex, reset);

			// Removing before adding means a recycled row that is initialized again keeps a single
			// handler, so one click opens one popup.
			row.CardClickedEvent -= OnCardClicked;
			row.CardClickedEvent += OnCardClicked;
		}

		public void OnCardClicked(PromotionCardContainer cardContainer)
		{
			if (cardContainer.PlayerUnitVO != null)
			{
				AudioManager.PlayAudio("ID_BUTTON_GENERIC_CLICK", 0f);

				ShowQuickViewPopup(cardContainer.PlayerUnitVO);
			}
		}

		public void OnMissionsButtonClicked()
		{
			DeepLinkManager.FollowLink(DeepLinkManager.Categories.MissionSelect, null);
		}

		/// <summary>
		/// A unit is kept only if it can be promoted, its promotion target has a field promotion
		/// def, and that def's material list contains the id of the card being shown. Failing any
		/// of these removes it.
		/// </summary>
		public bool ShouldRemoveUnit(PlayerUnitVO playerUnitVO)
		{
			if (!playerUnitVO.PlayerUnitDef.CanBePromoted)
			{
				return true;
			}

			FieldPromotionDef fieldPromotionDef = FieldPromotionManager.GetFieldPromotionDef(playerUnitVO.PlayerUnitDef.PromotionTargetUnitID);

			if (fieldPromotionDef == null)
			{
				return true;
			}

			return !fieldPromotionDef.MaterialList.Exists(x => x == this.playerUnitVO.PlayerUnitDef.Id);
		}

		private void ShowQuickViewPopup(PlayerUnitVO playerUnitVO)
		{
			if (playerUnitVO == null
				|| this.currentUnits == null
				|| this.currentUnits.Count == 0)
			{
				return;
			}

			// Returns -1 when the clicked unit is no longer in currentUnits, and then no popup
			// opens.
			int index = this.currentUnits.IndexOf(playerUnitVO);

			if (index == -1)
			{
				return;
			}

			PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
			OverlayUI overlayUI = OverlayUI.Instance;
			// The popup gets the whole list and a start index, so it pages through cards in the
			// same order the scroller shows them.
			Hashtable popupData = new Hashtable();
			popupData.Add("playerUnitVOs", this.currentUnits);
			popupData.Add("initialUnitVOIndex", index);
			popupData.Add("hideCTAButtons", true);
			popupData.Add("popupClosedCallback", (Action<PlayerUnitVO>)OnQuickViewPopupClosed);
			popupData.Add("unitChangedCallback", (Action<PlayerUnitVO, int>)OnQuickViewUnitChanged);
			popupStateMachine.PushState(new QuickViewPopupState(overlayUI, popupData));

			// Scrolls the row that holds the clicked card into the centre, using the four-per-row
			// layout to find that row.
			this.scrollRect.CenterScrollerItem(index, CARDS_PER_ROW, 1);
		}

		private void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
		{
			GameObject playerUnitContainer = GetContainerGameObjectFromPlayerUnitVO(playerUnitVO);

			if (playerUnitContainer != null)
			{
				this.quickViewCardHighlightEffect.PlayPulseEffect(playerUnitContainer);
			}
		}

		private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
		{
			// Recenters on the unit the popup has paged to, looking up its position in
			// currentUnits.
			int index = this.currentUnits.IndexOf(playerUnitVO);
			this.scrollRect.CenterScrollerItem(index, CARDS_PER_ROW, 1);
		}

		/// <summary>
		/// Searches only the rows the scroller currently holds in CachedItems and compares units by
		/// reference. A card whose row is not built returns null, so no pulse plays for it.
		/// </summary>
		private GameObject GetContainerGameObjectFromPlayerUnitVO(PlayerUnitVO playerUnitVO)
		{
			if (playerUnitVO == null)
			{
				return null;
			}

			foreach (IFRGOptimizedScrollRectItem item in this.scrollRect.CachedItems)
			{
				PromotionCardRow cardRow = item as PromotionCardRow;

				if (cardRow == null)
				{
					continue;
				}

				foreach (PromotionCardContainer cardContainer in cardRow.CardContainers)
				{
					if (cardContainer == null)
					{
						continue;
					}

					if (cardContainer.PlayerUnitVO == playerUnitVO)
					{
						return cardContainer.gameObject;
					}
				}
			}

			return null;
		}
	}
}
