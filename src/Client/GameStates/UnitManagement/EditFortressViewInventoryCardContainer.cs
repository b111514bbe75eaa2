/*
 * Inventory card for the fortress editor: after the base setup it builds an enemy-unit view of the
 * card's PvP unit at the unit's level, which is used only to label the unit's size. It shows the
 * chosen sort value and the cost as two rich-text stats and lets the card be dragged. Dragging
 * hands the unit to the drag manager under a fixed source identifier, and the card stays hidden
 * until the manager reports it returned home.
 */
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine.EventSystems;
using TMPro;
using Poker.Client.UI;

namespace Poker.Client.GameStates.UnitManagement
{
	public class EditFortressViewInventoryCardContainer : BaseInventoryCardContainer
	{
		private TextMeshProUGUI sizeLabel;
		private EnemyUnitVO enemyUnitVO;

		public EditFortressViewInventoryCardContainer()
		{
		}

		public override void Initialize(PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO playerUnitVO, UICardDragManager dragManager, bool delayCardSpriteLoad)
		{
			base.Initialize(playerCompanyEditVO, playerUnitVO, dragManager, delayCardSpriteLoad);

			// SizeText handles a null result here by showing an empty size label.
			enemyUnitVO = UnitManager.TryCreateEnemyUnitVO(playerUnitVO.PlayerUnitDef.PvPUnitId, playerUnitVO.Level);

			// The label lookup is kept after the first call, so repeated Initialize calls skip the
			// child search.
			if(sizeLabel == null)
			{
				sizeLabel = transform.FindChild("Content/Size").GetComponent<TextMeshProUGUI>();
			}
			sizeLabel.text = SizeText;

			//allow this unit to be dragged
			dragEnabled = true;
		}

		public override void UpdateStats()
		{
			//sorted stat
			sortedStat.text = "<#a0edff>" + PlayerCompanyEditVO.GetSortTypePrefix(playerCompanyEditVO.SortData.PvPSortType) + "<#FFFFFF>" + PlayerCompanyEditVO.GetPvPUnitValueString(playerUnitVO, playerCompanyEditVO.SortData);

			pinnedStat.text = "<#ffee9b>" + PlayerCompanyEditVO.GetSortTypePrefix(UnitSortData.SortTypes.Cost) + "<#FFFFFF>" + playerUnitVO.CostString;
		}

		protected override void BeginDragIgnored(PointerEventData eventData)
		{
			base.BeginDragIgnored(eventData);
			ShowHighlight(false);
		}

		/// <summary>
		/// Without a drag manager the drag is ignored and the card stays visible and highlighted.
		/// </summary>
		protected override void BeginDrag(PointerEventData eventData)
		{
			//Do not continue if not valid
			if(dragManager == null)
			{
				return;
			}

			//Start drag
			dragManager.BeginDrag(eventData, new UICardDragManager.DragParameters(this, PlayerUnitVO, "SourceIdentifier_EditFortressInventoryView", OnCardReturnedHome, null));
			ShowHighlight(false);
			// OnCardReturnedHome shows the card again when the drag manager hands it back.
			ShowCard(false);
		}

		private void OnCardReturnedHome(UICardDragManager.DropParameters dropParameters)
		{
			ShowCard(true);
		}

		/// <summary>
		/// Maps the unit's width to a localized size word: 1 small, 2 medium, 3 large. Any other
		/// width, or no enemy unit, gives an empty string.
		/// </summary>
		private string SizeText
		{
			get
			{
				if(enemyUnitVO != null)
				{
					switch(enemyUnitVO.Width)
					{
					case 1:
						return Localization.Get("small");
					case 2:
						return Localization.Get("medium");
					case 3:
						return Localization.Get("large");
					}
				}

				return string.Empty;
			}
		}
	}
}
