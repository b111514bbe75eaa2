/*
 * Inventory slot for the upgrade screen. It shows the fortress icon only while the active stat
 * type is PvP, marks units already placed in a company or fortress, and fills the sort and XP
 * labels. Dragging follows the static UpgradeView.UpgradeCardDraggingEnabled flag. A started drag
 * hides the card until the drag manager reports that it has returned home.
 */
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Poker.Client.GameStates.UnitManagement
{
	public class UpgradeInventoryCardContainer : BaseInventoryCardContainer
	{


		private GameObject fortressIcon;
		private GameObject inUseGO;

		public override void Initialize( PlayerCompanyEditVO playerCompanyEditVO, PlayerUnitVO playerUnitVO, Poker.Client.UI.UICardDragManager dragManager, bool delayCardSpriteLoad )
		{
			base.Initialize( playerCompanyEditVO, playerUnitVO, dragManager, delayCardSpriteLoad );

			// These lookups run after the base Initialize and only while the fields are still
			// null, so a reused slot looks them up once.
			if ( fortressIcon == null )
			{
				fortressIcon = transform.FindChild( "Content/Stats/SortedStat/Icon" ).gameObject;
			}
			if ( inUseGO == null )
			{
				inUseGO = transform.FindChild( "Content/InUse" ).gameObject;
			}

			fortressIcon.gameObject.SetActive( playerCompanyEditVO.SortData.ActiveUnitStatType == UnitSortData.UnitStatTypes.PvP );

			bool inUse = playerCompanyEditVO.IsInAnyCompanyOrFortress( playerUnitVO );
			if ( inUseGO.activeSelf != inUse )
			{
				inUseGO.SetActive( inUse );
			}

			UpdateEditingState();
		}

		public override void UpdateStats()
		{
			// The sort prefix is shown in light blue and the value in white. The pinned label
			// shows the XP that UnitManager generates for this unit's salvage curve, level and
			// tier.
			sortedStat.text = "<#a0edff>" + PlayerCompanyEditVO.GetSortTypePrefix( playerCompanyEditVO.SortData.ActiveSortType ) + "<#FFFFFF>" + PlayerCompanyEditVO.GetUnitValueString( playerUnitVO, playerCompanyEditVO.SortData );
			int generatedXP = UnitManager.GetGeneratedXP( playerUnitVO.PlayerUnitDef.SalvageCurveId, playerUnitVO.Level, playerUnitVO.PlayerUnitDef.Tier );
			pinnedStat.text = "<#ffee9b>" + Localization.Get( "xp_label" ) + "<#FFFFFF>" + generatedXP;
		}

		/// <summary>
		/// Reads a static flag, so each slot must be refreshed whenever the flag changes.
		/// UpgradeInventoryView.UpdateEditingState does this for the visible slots.
		/// </summary>
		public void UpdateEditingState()
		{
			dragEnabled = UpgradeView.UpgradeCardDraggingEnabled;
		}

		protected override void BeginDragIgnored( PointerEventData eventData )
		{
			base.BeginDragIgnored( eventData );

			ShowHighlight( false );
		}

		/// <summary>
		/// Without a drag manager the drag is dropped and the card stays visible. Otherwise the
		/// drag carries this view's source identifier and OnCardReturnedHome, which shows the card
		/// again when it comes back.
		/// </summary>
		protected override void BeginDrag( PointerEventData eventData )
		{
			if ( dragManager == null )
			{
				return;
			}

			dragManager.BeginDrag( eventData, new UICardDragManager.DragParameters( this, PlayerUnitVO, UpgradeInventoryView.DRAG_SOURCE_IDENTIFIER, OnCardReturnedHome, null ) );

			ShowHighlight( false );
			ShowCard( false );
		}

		private void OnCardReturnedHome( UICardDragManager.DropParameters dropParameters )
		{
			ShowCard( true );
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
