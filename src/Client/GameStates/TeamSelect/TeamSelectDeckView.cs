/*
 * One page of the deck scroller, showing a company through a stat panel, thirteen card slots keyed
 * by face value and a lock overlay. Awake finds the slots. Init binds the company and the click
 * callback, refreshes every slot and shows the unlock-level text when the company is still locked.
 * GetContainerForPlayerUnitVO lets the owner find the slot that holds a unit, for example to
 * highlight it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Poker.Client.GameStates.UnitManagement;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.TeamSelect
{
	public class TeamSelectDeckView : MonoBehaviour, IFRGOptimizedScrollRectItem
	{	
		private RectTransform rectTransform;
		/// <summary>
		/// Filled in Awake with Ace plus twelve more keys, each mapped to one slot.
		/// </summary>
		private Dictionary<FaceValues, TeamSelectDeckViewCardContainer> cardContainers = new Dictionary<FaceValues, TeamSelectDeckViewCardContainer>();
		private DeckStatView deckStatView;
		private PlayerCompanyVO playerCompanyVO;
		private GameObject deckLockedOverlay;
		private Action<PlayerUnitVO> unitClickedCallback;

		private void Awake()
		{
 			rectTransform = transform as RectTransform;
 			deckStatView = GameObjectUtils.FindChildComponent<DeckStatView>(rectTransform, "DeckInfo");
 			deckLockedOverlay = transform.FindChild("DeckLock").gameObject;
 			deckLockedOverlay.SetActive(false);

			cardContainers.Add(FaceValues.Ace, GameObjectUtils.FindChildComponent<TeamSelectDeckViewCardContainer>(rectTransform, "AceCardContainer"));
 			// Worked through: i=0 maps value 11 to top slot 0 and value 5 to bottom slot 0. i=5
 			// maps 6 to top slot 5 and 0 to bottom slot 5. So the top row holds 11 down to 6 and
 			// the bottom row 5 down to 0.
 			for(int i = 0; i < 6 ; i++)
			{
				cardContainers.Add((FaceValues)(11 - i), GameObjectUtils.FindChildComponent<TeamSelectDeckViewCardContainer>(rectTransform, "Cards/Top/DeckViewCardContainer" + i.ToString()));
				cardContainers.Add((FaceValues)(11 - (i + 6)), GameObjectUtils.FindChildComponent<TeamSelectDeckViewCardContainer>(rectTransform, "Cards/Bottom/DeckViewCardContainer" + i.ToString()));
			}
		}

		public void Init(PlayerCompanyVO playerCompanyVO, int companyIndex, Action<PlayerUnitVO> unitClickedCallback, AlliedCommander alliedCommander)
		{
			this.playerCompanyVO = playerCompanyVO;
			this.unitClickedCallback = unitClickedCallback;

			deckStatView.Init(this.playerCompanyVO, companyIndex, alliedCommander);
			UpdateView();

			// Both branches set the overlay, so a view initialized again for another company never
			// keeps the previous lock state.
			bool isLocked = !PlayerModel.Instance.IsCompanyUnlocked(companyIndex);
			if(isLocked)
			{
				int unlockLevel = PlayerModel.Instance.GetCompanyUnlockLevel(companyIndex);
				GameObjectUtils.FindChildComponent<TMPro.TextMeshProUGUI>(deckLockedOverlay.transform, "Text").text = Localization.Get("unlocks_at_level", new StringList(){ unlockLevel.ToString()});
				deckLockedOverlay.SetActive(true);
			}
			else
			{
				deckLockedOverlay.SetActive(false);
			}
		}

		public void Dispose()
		{
			foreach(TeamSelectDeckViewCardContainer cardContainer in cardContainers.Values)
			{
				cardContainer.Dispose();
			}

			// Cleared after disposal so later lookups find no slots.
			cardContainers.Clear();
		}

		///////////////////////////////
		/// PUBLIC FUNCTIONS
		///////////////////////////////
		public void UpdateView()
		{
			UpdateStats();

			foreach(FaceValues faceValue in cardContainers.Keys)
			{
				cardContainers[faceValue].Init(faceValue, playerCompanyVO, unitClickedCallback);
			}
		}

		public void UpdateStats()
		{
			deckStatView.UpdateView(0, 0, 0, 0);
		}

		public PlayerCompanyVO PlayerCompanyVO
		{
			get { return playerCompanyVO; }
		}

		/// <summary>
		/// Compares by reference against each slot's current unit. Null input or no match returns
		/// null.
		/// </summary>
		public TeamSelectDeckViewCardContainer GetContainerForPlayerUnitVO(PlayerUnitVO playerUnitVO)
		{
			if(playerUnitVO == null)
			{
				return null;
			}

			foreach(FaceValues faceValue in cardContainers.Keys)
			{
				// Skips a slot whose path wasn't found in Awake.
				if(cardContainers[faceValue] == null)
				{
					continue;
				}

				if(cardContainers[faceValue].PlayerUnitVO == playerUnitVO)
				{
					return cardContainers[faceValue];
				}
			}

			return null;
		}
	}
}
