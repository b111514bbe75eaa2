/*
 * Deck-choice screen. Init reads the player's companies and active index, starts a scroller of
 * TeamSelectDeckView pages that InitializeDeckView binds one by one, and fills in or hides the
 * ally panel. When the centering helper reports a new centred page, the active index, page dots,
 * confirm button and quick-view list are all updated. Tapping a unit opens a quick-view popup over
 * that list. The popup callbacks keep the restore stack in QuickViewPopup in step, so the popup
 * can reopen after a unit info view closes, and they pulse the card that was last viewed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.TeamSelect
{
	public class TeamSelectUI : BaseGameStateUI<TeamSelectState>
	{
		private const string LOG_CATEGORY = "Team Select UI";
		
		private List<PlayerCompanyVO> companies;
		/// <summary>
		/// Changed by CenterItemChanged; TeamSelectState reads it when Play is pressed.
		/// </summary>
		private int activeCompanyIndex;
		private DALVEROOptimizedScrollRect deckScroller;
		private DALVEROCenterOnChild deckScrollCenterer;
		private RectTransform content;
		private UICard allyCard;
		private List<GameObject> activeDots = new List<GameObject>();
		private Button confirmButton;
		private AlliedCommander alliedCommander;

		// Quick View State Members
		private List<PlayerUnitVO> quickViewUnitList;
		private PlayerUnitVO curQuickViewUnit;
		private QuickViewCardHighlightEffect quickViewCardHighlightEffect;
		
		//////////////////////////////
		/// UNITY
		//////////////////////////////	

		private void Awake()
		{
			InitCamera();
		}

		public void Init(AlliedCommander alliedCommander)
		{
			this.alliedCommander = alliedCommander;

			companies = PlayerModel.Instance.Companies;
			activeCompanyIndex = PlayerModel.Instance.ActiveCompanyIndex;
			content = GameObjectUtils.FindChildComponent<RectTransform>(transform, "Content");

			// cache active dots
			for(int i = 1; i <= 5; i++)
			{
				activeDots.Add(content.FindChild("PageDotsContainer/PageDot" + i.ToString() + "/Active").gameObject);
			}

			// initialize the deck scroller
			deckScroller = GameObjectUtils.FindChildComponent<DALVEROOptimizedScrollRect>(content, "DeckWidgetContainer/Scroller");
			
			// start the scroller at the companyIndex based on the current deck
			int startingIndex = GetStartingIndex(activeCompanyIndex);
			deckScroller.Initialize(companies.Count, startingIndex);
			UpdatePageDots();

			// ally
			if(alliedCommander == null)
			{
				GameObjectUtils.FindChildComponent<RectTransform>(content, "Ally").gameObject.SetActive(false);
			}
			else
			{
				allyCard = GameObjectUtils.FindChildComponent<UICard>(content, "Ally/CardContainer/UICard");

				allyCard.Init(alliedCommander.PlayerUnitVO.PlayerUnitDef);
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "Ally/FriendName").text = alliedCommander.PlayerProfile.Name;
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "Ally/UnitName").text = Localization.Get(alliedCommander.PlayerUnitVO.UnitDef.DisplayNameId);
			}
			
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "ChooseYourDeckContainer/DeckViewTitle/Title").text = Localization.Get("deck_select");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Navigation/TitleBar/Title/TitleText").text = Localization.Get("choose_deck");
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(transform, "Content/ConfirmButton/GreenButton/Text").text = Localization.Get("confirm");

			deckScrollCenterer = deckScroller.gameObject.GetComponent<DALVEROCenterOnChild>();
			// Unsubscribed in Dispose.
			deckScrollCenterer.CenterItemChanged += CenterItemChanged;
			confirmButton = GameObjectUtils.FindChildComponent<Button>(content, "ConfirmButton/GreenButton" );

			// Find the quick view highlight effect
			quickViewCardHighlightEffect = GameObjectUtils.FindChildComponent<QuickViewCardHighlightEffect>(transform, "Content");
		}
	
		public override void Dispose()
		{
			base.Dispose();

			if (deckScroller != null)
			{
				deckScroller.Dispose();
				deckScroller = null;
			}

			if (deckScrollCenterer != null)
			{
				deckScrollCenterer.CenterItemChanged -= CenterItemChanged;
				deckScrollCenterer = null;
			}

			if(allyCard != null)
			{
				allyCard.Dispose();
				allyCard = null;
			}

			if(quickViewUnitList != null)
			{
				quickViewUnitList.Clear();
				quickViewUnitList = null;
			}
			curQuickViewUnit = null;

			// Called without a null check, so Dispose relies on Init having run.
			quickViewCardHighlightEffect.StopPulseEffect();
			GameStateController.Instance.DestroyUnitInfo();
		}

		/////////////////////////////////
		/// PUBLIC FUNCTIONS
		////////////////////////////////

		public void InitializeDeckView(IFRGOptimizedScrollRectItem deckViewItem, int index, bool reset)
		{
			TeamSelectDeckView deckView = deckViewItem as TeamSelectDeckView;
			if(deckView == null)
			{
				return;
			}

			// The lambda leaves out the optional argument, so every slot tap pushes a restore
			// state.
			deckView.Init(companies[index], index, playerUnitVO => OnViewUnitInfo(playerUnitVO), alliedCommander);
		}

		//////////////////////////////
		/// PRIVATE FUNCTIONS
		//////////////////////////////	

		private void CenterItemChanged(RectTransform deckViewRectTransform)
		{
			TeamSelectDeckView deckView = deckViewRectTransform.GetComponent<TeamSelectDeckView>();

			if (deckView == null)
			{
				return;
			}

			// Maps the centred transform to its cached slot and then to a company index. A page
			// that isn't in the cache is ignored.
			int cachedItemIndex = deckScroller.CachedItems.IndexOf(deckView);

			if (cachedItemIndex < 0)
			{
				return;
			}

			activeCompanyIndex = deckScroller.GetIndexFromCachedItemIndex(cachedItemIndex);

			UpdatePageDots();
			// Confirm is enabled only for an unlocked company.
			confirmButton.interactable = PlayerModel.Instance.IsCompanyUnlocked(activeCompanyIndex);

			// Set the quick view list
			quickViewUnitList = new List<PlayerUnitVO>();
			if (activeCompanyIndex > -1 && activeCompanyIndex < PlayerModel.Instance.Companies.Count)
			{
				PlayerCompanyVO activeCompanyVO = PlayerModel.Instance.Companies[activeCompanyIndex];
				quickViewUnitList.AddRange(activeCompanyVO.GetUnitsInDeck(false));
				// Reversed so the quick view runs through the units in reverse of the order
				// GetUnitsInDeck gives. Adding the ally afterwards puts it at index Count-1.
				quickViewUnitList.Reverse();
			}

			// Add the ally to the end of the list
			if (alliedCommander != null)
			{
				quickViewUnitList.Add(alliedCommander.PlayerUnitVO);
			}
		}

		private int GetStartingIndex(int targetStartingIndex)
		{
			// Worked through: active 2 gives 1. Active 0 gives -1, which wraps to
			// companies.Count-1, so with 5 companies it gives 4.
			targetStartingIndex--;

			if (targetStartingIndex < 0)
			{
				targetStartingIndex = companies.Count + targetStartingIndex;
			}

			return targetStartingIndex;
		}

		private void UpdatePageDots()
		{
			for(int i = 0; i < activeDots.Count; i++)
			{
				// Only the dot whose position equals the active index is lit.
				activeDots[i].SetActive(i == activeCompanyIndex);
			}
		}

		private void Update()
		{
			Vector2 touchPosition;
			// Whenever the centerer is disabled, the next touch that begins turns it back on.
			if (deckScrollCenterer != null && !deckScrollCenterer.enabled && TouchTracker.HasTouchPhaseOccurred(TouchPhase.Began, out touchPosition))
			{
				deckScrollCenterer.enabled = true;
			}
		}

		/////////////////////////////////
		/// PUBLIC GETTERS/SETTERS
		////////////////////////////////
		public int ActiveCompanyIndex
		{
			get { return activeCompanyIndex; }
			set { activeCompanyIndex = value; }
		}
		
		//////////////////////////////
		/// PUBLIC FUNCTIONS
		//////////////////////////////
		public void OnClickedAlly()
		{
			if(alliedCommander != null)
			{
				OnViewUnitInfo(alliedCommander.PlayerUnitVO, true);
			}
		}

		private TeamSelectDeckView CurrentDeckView
		{
			get
			{
				// Returns null when the active page isn't cached or isn't a TeamSelectDeckView.
				IFRGOptimizedScrollRectItem cachedItem = deckScroller.GetCachedItemFromIndex(ActiveCompanyIndex);
				if(cachedItem == null)
				{
					return null;
				}
				return cachedItem as TeamSelectDeckView;
			}
		}

		/// <summary>
		/// Builds the popup from the current quickViewUnitList and CurrentDeckView.
		/// initialUnitVOIndex is -1 for a unit that isn't in the list, and the ally is the only
		/// unit marked as ally.
		/// </summary>
		private void OnViewUnitInfo(PlayerUnitVO playerUnitVO, bool pushRestoreState = true)
		{
			curQuickViewUnit = playerUnitVO;
			OverlayUI.Instance.PopupStateMachine.PushState(new QuickViewPopupState(OverlayUI.Instance, new Hashtable
			{
				{"playerUnitVOs", quickViewUnitList},
				{"initialUnitVOIndex", quickViewUnitList.IndexOf(curQuickViewUnit)},
				{"hideFortressTab", true},
				{"canShowDeckValue", true},
				{"deckValueCompanyVO", CurrentDeckView.PlayerCompanyVO},
				{"restoreHUDStateOnHideUnitInfo", true},
				{"markAsAllyList", alliedCommander != null ? new List<PlayerUnitVO>(){alliedCommander.PlayerUnitVO} : new List<PlayerUnitVO>()},
				{"unitInfoClosedCallback", new Action(OnQuickViewUnitInfoClosed)},
				{"popupClosedCallback", new Action<PlayerUnitVO>(OnQuickViewPopupClosed)},
				{"unitChangedCallback", new Action<PlayerUnitVO, int>(OnQuickViewUnitChanged)}
			}));

			// Add the restore state - If the UnitInfo is closed before the Popup is closed we can restore this state
			if(pushRestoreState)
			{
				QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, QuickViewPopup.UnitLocations.INVALID, -1));
			}
		}

		private void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
		{
			// The ally is matched by reference. A match pulses the ally card; any other unit
			// pulses its slot in the current deck page, if one is found.
			if (alliedCommander != null && alliedCommander.PlayerUnitVO == playerUnitVO)
			{
				Transform allyTransform = content.FindChild("Ally/CardContainer");
				if (allyTransform != null)
				{
					quickViewCardHighlightEffect.PlayPulseEffect(allyTransform.gameObject);
				}
			}
			else
			{
				TeamSelectDeckViewCardContainer container = CurrentDeckView.GetContainerForPlayerUnitVO(playerUnitVO);
				GameObject go = container != null ? container.gameObject : null;
				if(go != null)
				{
					quickViewCardHighlightEffect.PlayPulseEffect(go);
				}
			}

			// Clear the restore state - The popup is closed so there is no reason to restore it
			if(QuickViewPopup.RestoreStates.Count > 0)
			{
				QuickViewPopup.RestoreStates.Pop();
			}
			
		}

		private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
		{
			curQuickViewUnit = playerUnitVO;

			// Update the restore state so if the UnitInfo is closed we can re-open it to the correct VO's UnitInfo (as it scrolls)
			if(QuickViewPopup.RestoreStates.Count > 0)
			{
				// Only the top entry changes. With an empty stack the change is kept only in
				// curQuickViewUnit.
				QuickViewPopup.RestoreStates.Peek().playerUnitVO  = playerUnitVO;
			}
		}

		private void OnQuickViewUnitInfoClosed()
		{
			// Restore the quick view popup if there is data to restore
			if(QuickViewPopup.RestoreStates.Count > 0)
			{
				// Peek rather than Pop: the entry stays until the popup-closed callback removes
				// it.
				QuickViewPopup.RestoreState state = QuickViewPopup.RestoreStates.Peek();
				OnViewUnitInfo(state.playerUnitVO, false);
			}

			// Remove the event
			if(GameStateController.Instance.UnitInfo != null)
			{
				// Detaching here means the handler runs once per hide.
				GameStateController.Instance.UnitInfo.HiddenEvent -= OnQuickViewUnitInfoClosed;
			}
		}
	}
}
