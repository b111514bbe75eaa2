/*
 * Shows the player's allied commanders as a scroll list and opens a swipeable quick view over
 * them. Init must run first: it caches child components and calls UpdateView, which builds one
 * AllyListItem per ally. UpdateView also builds a parallel quickViewUnitList whose order matches
 * the rows, so an index in one is a position in the other. Viewing an ally pushes a
 * QuickViewPopupState whose callbacks keep the scroll centered and keep the top entry of the
 * shared QuickViewPopup.RestoreStates stack on the unit being shown. Removal is forwarded to the
 * state, and RemoveAlliedCommander drops the ally and its row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Core;
using TMPro;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;

namespace Poker.Client.GameStates.AllyList
{
	public class AllyListUI : BaseGameStateUI<AllyListState>
	{
		RectTransform scrollContent;
		private List<AllyListItem> scrollItems = new List<AllyListItem>();
		private AlliedCommanderList allies;
		private Mask mask;
		private Transform cachedTransform;

		private List<PlayerUnitVO> quickViewUnitList;
		private PlayerUnitVO curQuickViewUnit;
		private bool quickViewUnitListChanged;

		private DALVEROCenterOnChild centerer;
		private QuickViewCardHighlightEffect quickViewCardHighlightEffect;

		public AllyListUI()
		{
		}
		
		/// <summary>
		/// Binds this screen's canvas to the shared UI camera as soon as the component wakes.
		/// </summary>
		new void Awake()
		{
			InitCamera();
		}

		public override void Dispose()
		{
			if(mask != null)
			{
				mask.enabled = false;
			}

			foreach(AllyListItem item in scrollItems)
			{
				item.Dispose();
			}

			scrollItems.Clear();
			
			if(quickViewUnitList != null)
			{
				quickViewUnitList.Clear();
				quickViewUnitList = null;
			}

			curQuickViewUnit = null;
			// There is no null check here, so Dispose assumes Init has already found the highlight
			// effect.
			quickViewCardHighlightEffect.StopPulseEffect();

			GameStateController.Instance.DestroyUnitInfo();

			// Base disposal runs last, after every row and the unit info view have been released.
			base.Dispose();
		}

		public void Init(AlliedCommanderList alliedCommanders)
		{
			allies = alliedCommanders;
			cachedTransform = base.transform;
			scrollContent = GameObjectUtils.FindChildComponent<RectTransform>(cachedTransform, "Content/ScrollView/Content");
			mask = GameObjectUtils.FindChildComponent<Mask>(cachedTransform, "Content/ScrollView");
			
			TextMeshProUGUI title = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "TitleBar/Title/TitleText");
			title.text = Localization.Get("ally_list");

			centerer = GameObjectUtils.FindChildComponent<DALVEROCenterOnChild>(cachedTransform, "Content/ScrollView");
			quickViewCardHighlightEffect = GameObjectUtils.FindChildComponent<QuickViewCardHighlightEffect>(cachedTransform, "Content");
			
			UpdateView();
		}

		private void UpdateView()
		{
			Transform childTransform = scrollContent.transform;
			// Each pass detaches child 0 before calling Destroy, because Destroy only takes effect
			// at the end of the frame. Without SetParent(null), childCount would never drop and
			// the loop would not end.
			while(childTransform.childCount > 0)
			{
				GameObject go = childTransform.GetChild(0).gameObject;
				AllyListItem item = go.GetComponent<AllyListItem>();
				
				if(item != null)
				{
					item.Dispose();
				}
				
				go.transform.SetParent(null);
				
				GameObject.Destroy(go);
			}
			
			// The list is rebuilt from scratch so that its order matches the rows added below.
			quickViewUnitList = new List<PlayerUnitVO>();

			foreach(AlliedCommander alliedCommander in allies)
			{
				GameObject itemGO = ObjectManager.Instantiate("UI/AllyListUI/AllyListItem");
				AllyListItem item = itemGO.GetComponent<AllyListItem>();
				if(item != null)
				{
					item.Init(alliedCommander, OnViewAlly, OnRemoveAlly);
					item.transform.SetParent(scrollContent.transform, false);
					scrollItems.Add(item);
					// A unit is added only when its row was created, so rows and quick-view units
					// stay aligned by index.
					quickViewUnitList.Add(alliedCommander.PlayerUnitVO);
				}
			}

			UpdateCapacity();
		}

		private void UpdateCapacity()
		{
			TextMeshProUGUI capacity = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/Capacity/Value");
			// The localized "percentage" string takes the ally count and PlayerModel's AllyLimit
			// as its two arguments, for example "12" and "30" for 12 allies out of a limit of 30.
			capacity.text = Localization.Get("percentage", new StringList(){allies.Count.ToString(), PlayerModel.Instance.AllyLimit.ToString()});
		}

		public void OnClickBack()
		{
			State.OnBackClicked();
		}

		private void OnRemoveAlly(AlliedCommander alliedCommander)
		{
			State.RemoveAlly(alliedCommander);
		}
		
		public void RemoveAlliedCommander(AlliedCommander alliedCommander)
		{
			// If the ally is missing from the list, this step is skipped, but its row is still
			// searched for below.
			int index = allies.IndexOf(alliedCommander);
			if(index != -1)
			{
				allies.RemoveAt(index);
			}

			quickViewUnitListChanged = true;

			for(int i = 0; i < scrollItems.Count; i++)
			{
				AllyListItem item = scrollItems[i];
				if(item.AlliedCommander == alliedCommander)
				{
					item.Dispose();

					item.transform.SetParent(null);

					GameObject.Destroy(item.gameObject);

					// Removing at i and breaking at once keeps the loop from skipping the element
					// that shifts into slot i.
					scrollItems.RemoveAt(i);
					quickViewUnitList.RemoveAt(i);

					UpdateCapacity();
						
					break;
				}
			}
		}

		/// <summary>
		/// pushRestoreState is false only when the view is reopened from OnQuickViewUnitInfoClosed,
		/// so a reopen does not push a second entry for the same view.
		/// </summary>
		private void OnViewAlly(PlayerUnitVO playerUnitVO, bool pushRestoreState = true)
		{
			curQuickViewUnit = playerUnitVO;

			PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;

			// initialUnitVOIndex is the unit's position in quickViewUnitList, or -1 if it is not
			// there. The three callbacks are how the popup reports back to this screen.
			System.Collections.Hashtable stateData = new System.Collections.Hashtable()
			{
				{"playerUnitVOs", quickViewUnitList},
				{"initialUnitVOIndex", quickViewUnitList.IndexOf(curQuickViewUnit)},
				{"hideFortressTab", true},
				{"restoreHUDStateOnHideUnitInfo", true},
				{"unitInfoClosedCallback", new System.Action(OnQuickViewUnitInfoClosed)},
				{"popupClosedCallback", new System.Action<PlayerUnitVO>(OnQuickViewPopupClosed)},
				{"unitChangedCallback", new System.Action<PlayerUnitVO, int>(OnQuickViewUnitChanged)}
			};

			QuickViewPopupState newState = new QuickViewPopupState(OverlayUI.Instance, stateData);
			popupStateMachine.PushState(newState);

			if(pushRestoreState == true)
			{
				// The restore entry records the unit with an INVALID location and -1 as its last
				// argument.
				QuickViewPopup.RestoreState restoreState = new QuickViewPopup.RestoreState(playerUnitVO, QuickViewPopup.UnitLocations.INVALID, -1);
				QuickViewPopup.RestoreStates.Push(restoreState);
			}
		}

		private void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
		{
			for(int i = 0; i < scrollItems.Count; i++)
			{
				AllyListItem item = scrollItems[i];
				// Rows are matched by reference to the PlayerUnitVO each row was built from.
				if(item.AlliedCommander.PlayerUnitVO == playerUnitVO)
				{
					Transform h = item.transform.FindChild("UICard");
					if(h != null)
					{
						quickViewCardHighlightEffect.PlayPulseEffect(h.gameObject);
					}
					// The loop ends after pulsing the matched card; the restore entry pushed when
					// the popup opened is popped either way.
					break;
				}
			}

			if(QuickViewPopup.RestoreStates.Count > 0)
			{
				QuickViewPopup.RestoreStates.Pop();
			}
		}
		
		private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
		{
			curQuickViewUnit = playerUnitVO;
			
			int targetScrollIndex = quickViewUnitList.IndexOf(playerUnitVO);
			// Because quickViewUnitList follows row order, the unit's index in it is also its
			// scroll position.
			centerer.CenterOn(targetScrollIndex, true, true);

			if(QuickViewPopup.RestoreStates.Count > 0)
			{
				QuickViewPopup.RestoreState restoreState = QuickViewPopup.RestoreStates.Peek();
				// The top entry is updated in place so that a later reopen starts on the unit
				// shown last.
				restoreState.playerUnitVO = playerUnitVO;
			}
		}
		
		private void OnQuickViewUnitInfoClosed()
		{
			if(QuickViewPopup.RestoreStates.Count > 0)
			{
				QuickViewPopup.RestoreState restoreState = QuickViewPopup.RestoreStates.Peek();
				// Reopens the quick view on the unit stored in the top restore entry.
				OnViewAlly(restoreState.playerUnitVO, false);
			}
			
			if(GameStateController.Instance.UnitInfo != null)
			{
				// Removes this handler so that closing unit info later does not reopen the quick
				// view again.
				GameStateController.Instance.UnitInfo.HiddenEvent -= OnQuickViewUnitInfoClosed;
			}
		}
	}
}
