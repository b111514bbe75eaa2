/*
 * Runs the prize box screen. InitGachaBox instantiates the box prefab under this screen and caches
 * its labels and template row. It then builds the card rows, the draw and reset buttons, the
 * currency balance with its change listener, and the event countdown. Draw and reset clicks are
 * passed to the state. A reset shrinks every card and counts the callbacks, so the state hears
 * once all cards have shrunk, and the buttons come back once rebuilt cards have all grown. The
 * quick view keeps a unit list and a shared restore stack so it can scroll the box to the unit
 * shown and reopen after unit info closes. Dispose undoes every subscription made here.
 */
using GameSparks.Core;
using UnityEngine;
using System.Collections.Generic;
using Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using Poker.Client.GameStates;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;


namespace Poker.Client.GameStates
{	
	public class GachaBoxUI : BaseGameStateUI<GachaBoxState>
	{
		/// <summary>
		/// Path prefix of the box prefab inside this screen; it matches the parent and name that
		/// InitGachaBox gives the instantiated prefab.
		/// </summary>
		public const string UiPath = "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/";
		
		#region Members
		private Transform cachedTransform;
		private Transform rowTemplate;
		/// <summary>
		/// Cards per row: starts as the template's slot count and may drop to balance two short
		/// rows.
		/// </summary>
		private int rowWidth = 1;
		/// <summary>
		/// Number of rows built for the current item count; OnQuickViewUnitChanged uses it to map a
		/// unit to its row.
		/// </summary>
		private int rowsRequired = 1;
		private TextMeshProUGUI currencyTypeLabel;
		private TextMeshProUGUI currencyCountLabel;
		/// <summary>
		/// Reset callback counters, zeroed in ResetCards and compared against gachaBoxItems.Count.
		/// </summary>
		private int numCardsShrunkenForReset;
		private int numCardsGrownFromReset;
		private List<GachaBoxInventoryItem> gachaBoxItems = new List<GachaBoxInventoryItem>();
		private GameObject countdownContainer;
		private TextMeshProUGUI countdownLabel;
		/// <summary>
		/// Card whose item was flagged newly claimed during the last build; OnVisible plays its
		/// collect effect and scrolls to it.
		/// </summary>
		private GachaBoxInventoryItem newlyClaimedItem;
        private DALVEROCenterOnChild centerer;
        /// <summary>
        /// Units shown in the quick view, rebuilt each time it opens; list positions map back to
        /// rows when the popup changes unit.
        /// </summary>
        private List<PlayerUnitVO> playerUnitVOs;
        private QuickViewCardHighlightEffect quickViewCardHighlightEffect;
		#endregion
		
		#region Unity Event Functions	
		public GachaBoxUI() : base(){}
		public void Awake()
		{
			InitCamera();
		}
		#endregion
		
		#region Public Functions
		/// <summary>
		/// Must run before InitGachaBox, which reads cachedTransform throughout. The ESC listener
		/// is removed again in OnClickBack or Dispose.
		/// </summary>
		public override void Init()
		{
			base.Init();
			cachedTransform = transform;		
			ESCKeyHandler.AddListener(OnClickBack);
		}
		
		public void InitGachaBox()
		{
			// If the prefab cannot be made, the method returns and the template, labels, buttons
			// and listeners all stay unset.
			GameObject gachaBoxPrefab = AssetManager.Instantiate<GameObject>(state.GachaDef.UIPrefabAssetKey);
			if (gachaBoxPrefab == null)
				return;
				
			// The fixed name and parent make every
			// "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/..." lookup below resolve;
			// passing false keeps the prefab's local layout.
			gachaBoxPrefab.name = "BundledGachaBoxItem";		
			gachaBoxPrefab.transform.SetParent(transform.FindChild("Content/BundledGachaBoxItemContainer"), false);
	
			// The first child of the scroller content is the row template. It stays hidden and is
			// only cloned, and InitGachaBoxItems never destroys child 0.
			rowTemplate = cachedTransform.FindChild("Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/Scroller/Content").GetChild(0);
			rowTemplate.gameObject.SetActive(false);
			
			currencyTypeLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/CurrencyLabel");
			currencyCountLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/CurrencyContainer/Value");	
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/GachaBoxTitle").text = Localization.Get(state.GachaBox.TitleId);
			GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/NarrativeText").text = Localization.Get(state.GachaBox.NarrativeId);
			GameObjectUtils.FindChildComponent<BundledImage>(cachedTransform, "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/ImageMask/Image").LoadImage(state.GachaBox.ImageAssetKey, true);
			
			// The countdown block is optional in the prefab; with it absent, countdownContainer
			// stays null and InitCountdownTimer does nothing.
			Transform countdownContainerT = cachedTransform.FindChild("Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/CountdownContainer");
			
			if (countdownContainerT != null)
			{
				countdownContainer = countdownContainerT.gameObject;
				countdownLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(countdownContainerT, "Text");
			}
			
			centerer = GameObjectUtils.FindChildComponent<DALVEROCenterOnChild>(gachaBoxPrefab.transform, "Scroller");
            quickViewCardHighlightEffect = cachedTransform.FindChild("Content").GetComponent<QuickViewCardHighlightEffect>();
			SetupGachaButtonWidgets();
			InitGachaBoxItems(false);
			SetupCurrencyLabelsAndIcons();
			SetCurrencyUpdateListener();
			InitCountdownTimer();
		}
		/// <summary>
		/// Hides the countdown for boxes that need no event. If no active event or end date is
		/// found, the label gets a zero time, which OnUpdateCountdown shows in red. Otherwise
		/// CountdownController calls OnUpdateCountdown under this screen as key until Dispose
		/// destroys it.
		/// </summary>
		private void InitCountdownTimer()
		{
			if (countdownContainer == null)
				return;
		
			if (!state.GachaDef.RequiresEvent)
			{	
				countdownContainer.SetActive(false);
				
				return;
			}
			
			CalendarEventDef activeEvent = CalendarEventManager.GetActiveGachaEvent(state.GachaDef.Id);
			
			if (activeEvent == null)
			{
				OnUpdateCountdown(null, TimeSpan.Zero);
				
				return;
			}
			
			DateTime endDate;
			
			if (!CalendarEntryManager.TryGetEndDateTime(activeEvent.CalendarEntryId, out endDate))
			{
				OnUpdateCountdown(null, TimeSpan.Zero);
				return;
			}
				
			CountdownController.CreateCountdown(this, endDate, OnUpdateCountdown);
		}
		/// <summary>
		/// Both branches use the same localized text; only a remaining time of zero or less gets
		/// the red TextMesh Pro color tag.
		/// </summary>
		private void OnUpdateCountdown(object key, TimeSpan timeRemaining)
		{
			if (timeRemaining <= TimeSpan.Zero)
			{
				countdownLabel.text = "<#FF0000>" +  Localization.Get("ends_in_countdown_timer_days", null, timeRemaining);
				
				return;
			}
			
			countdownLabel.text = Localization.Get("ends_in_countdown_timer_days", null, timeRemaining);
				
		}
		
		/// <summary>
		/// Rebuilds all card rows from state.GachaBox.Items. The old cards are unsubscribed and
		/// destroyed first, so handlers never pile up across rebuilds. With initFromReset each card
		/// plays its grow animation, and OnCardGrownFromReset counts them.
		/// </summary>
		public void InitGachaBoxItems(bool initFromReset)
		{
			DisposeGachaBoxItems();
			gachaBoxItems.Clear();
			newlyClaimedItem = null;
			
			RectTransform scroller = GameObjectUtils.FindChildComponent<RectTransform>(transform, "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/Scroller/Content");
			
			// Counts down to 1 so the template at index 0 survives. Detaching before Destroy drops
			// childCount at once, because Destroy is deferred to the frame's end.
			for (int c = scroller.childCount - 1; c > 0; --c)
			{
				Transform child = scroller.GetChild(c);
				child.SetParent(null);
				Destroy(child.gameObject);
			}
			
			rowWidth = rowTemplate.childCount;
			
			// This balances two short rows. Example with 5 slots: 7 items gives 7 > 5 and 7 < 9,
			// so the width is ceil(3.5) = 4 and the rows hold 4 + 3. 9 items keeps width 5 (5 +
			// 4), and 3 items fit one row of 5. The result never exceeds the template's slot
			// count.
			if (state.GachaBox.Items.Count > rowWidth && state.GachaBox.Items.Count < rowWidth * 2 -1)
				rowWidth = Mathf.CeilToInt(state.GachaBox.Items.Count / 2.0f);
			
			rowTemplate.gameObject.SetActive(false);
			rowsRequired = Mathf.CeilToInt((float)state.GachaBox.Items.Count / (float)rowWidth);
			
			int currentItem = 0;
			
			for (int r = 0; r < rowsRequired; ++r)
			{
				// The clone starts inactive because the template is, so it is parented before
				// being shown.
				Transform newRow = Instantiate(rowTemplate) as Transform;
				newRow.SetParent(scroller, false);
				newRow.gameObject.SetActive(true);
				
				int numItemsInRow = state.GachaBox.Items.Count - currentItem;
				
				if (numItemsInRow > rowWidth)
					numItemsInRow = rowWidth;
				
				// includeInactive is needed because the template's slots may be hidden; every slot
				// is hidden and then only the used ones are shown.
				GachaBoxInventoryItem[] gachaBoxItemTransforms = newRow.GetComponentsInChildren<GachaBoxInventoryItem>(true);
				
				foreach (GachaBoxInventoryItem t in gachaBoxItemTransforms)
				{
					t.gameObject.SetActive(false);
				}
				
				for (int c = 0; c < numItemsInRow; ++c)
				{	
					GachaBoxItem item = state.GachaBox.Items[currentItem];
					
					GachaBoxInventoryItem inventoryItem = gachaBoxItemTransforms[c];
					inventoryItem.Init(item);
					currentItem++;
					inventoryItem.gameObject.SetActive(true);
					inventoryItem.OnCardShrunkenForReset += OnCardShrunkenForReset;
					inventoryItem.OnCardGrownFromReset += OnCardGrownFromReset;
					inventoryItem.OnShowQuickView += OnShowQuickViewPopup;
					gachaBoxItems.Add(inventoryItem);
					
					// The flag is cleared once it is recorded, so a later rebuild won't collect
					// the same card again; if several are flagged, the last one wins.
					if (item.NewlyClaimed)
					{
						newlyClaimedItem = inventoryItem;
						item.NewlyClaimed = false;
					}
					
					if (initFromReset)
					{
						inventoryItem.GrowFromReset();
					}
					
					if (currentItem == state.GachaBox.Items.Count)
						break;
				}
			}
			
			SetupGachaButtonWidgets();
		}
		
		/// <summary>
		/// Plays the collect effect on the card recorded by the last build and finds it by walking
		/// each row's children. Only from the 11th item onward does it scroll the content. It takes
		/// the distance of the card's top below the content top plus half its height, subtracts half
		/// the viewport height, and sets the content y to the result. For example, distance 900,
		/// height 200 and viewport 600 give 1000 − 300, so y becomes 700.
		/// </summary>
		public void OnVisible()
		{
			if (newlyClaimedItem == null)
				return;
			
            // We need to force an update on the canvases so that the layout groups have their proper positions assigned before we 
            // calculate our scrolling logic.
            Canvas.ForceUpdateCanvases();
			RectTransform scroller = GameObjectUtils.FindChildComponent<RectTransform>(transform, "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/Scroller/Content");
			
			foreach (Transform row in scroller)
			{
				bool found = false;
				
				foreach (Transform child in row)
				{
					GachaBoxInventoryItem item = child.GetComponent<GachaBoxInventoryItem>();
					
					if (newlyClaimedItem == item)
					{
						RectTransform container = GameObjectUtils.FindChildComponent<RectTransform>(transform, "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/Scroller");
						RectTransform itemTransform = newlyClaimedItem.transform as RectTransform;
						
						newlyClaimedItem.Collect();
						
						found = true;
						
						if (state.GachaBox.Items.Count > 10 && state.GachaBox.Items.IndexOf(item.GachaBoxItem) > 9)
						{
							float pointToScrollTo = -scroller.InverseTransformPoint(itemTransform.TransformPoint(new Vector2(0f, itemTransform.rect.yMax))).y + itemTransform.rect.height/2f;
							float middle = container.rect.height / 2f;
							
							Vector2 pos = scroller.anchoredPosition;
							
							pos.y = pointToScrollTo - middle;
							
							scroller.anchoredPosition = pos;
						}
						
						break;
					}
				}
				
				if (found)
					break;
			}
		}
		
		/// <summary>
		/// Unsubscribes each card before destroying it so no destroyed card keeps a reference to
		/// this screen. The list slots are nulled but not removed; callers clear or drop the list.
		/// </summary>
		private void DisposeGachaBoxItems()
		{
			for (int i = 0; i < gachaBoxItems.Count; ++i)
			{
				gachaBoxItems[i].OnCardShrunkenForReset -= OnCardShrunkenForReset;
				gachaBoxItems[i].OnCardGrownFromReset -= OnCardGrownFromReset;
                gachaBoxItems[i].OnShowQuickView -= OnShowQuickViewPopup;
				gachaBoxItems[i].transform.SetParent(null);
				gachaBoxItems[i].Dispose();
				Destroy(gachaBoxItems[i].gameObject);
				gachaBoxItems[i] = null;
			}
		}
		
		/// <summary>
		/// After this, gachaBoxItems is null, and GetContainerGameObjectFromPlayerUnitVO returns
		/// null. The currency unsubscribe depends on GachaDef.CurrencyType still matching the type
		/// used when subscribing.
		/// </summary>
		public override void Dispose()
		{
			ESCKeyHandler.RemoveListener(OnClickBack);
            quickViewCardHighlightEffect.StopPulseEffect();
			DisposeGachaBoxItems();
			gachaBoxItems = null;
			UnSetCurrencyUpdateListener();
			CountdownController.DestroyCountdown(this);
			base.Dispose();
		}
		
		/// <summary>
		/// Shows exactly one of the two button widgets. The draw button is disabled once every item
		/// is claimed, and its cost is looked up by the claimed count: with 2 cards claimed it
		/// shows GetCostByIndex(2), the price of the third draw.
		/// </summary>
		private void SetupGachaButtonWidgets()
		{
			
			if (state.GachaBox.CanReset)
			{
				cachedTransform.FindChild("Content/GachaButtonsWidgetNoReset").gameObject.SetActive(false);
				cachedTransform.FindChild("Content/GachaButtonsWidget").gameObject.SetActive(true);
				
				GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/GachaButtonsWidget/Button1/").interactable = !state.GachaBox.AllItemsClaimed();
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/GachaButtonsWidget/Button1/Layout/Cost").text = state.GachaDef.GetCostByIndex(state.GachaBox.ClaimedCount).ToString();
				SetCurrencyIcon("Content/GachaButtonsWidget/Button1/Layout/Icons", state.GachaDef.CurrencyType);
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/GachaButtonsWidget/Button2/Layout/Cost").text = state.GachaBox.ResetCost.ToString();
				SetCurrencyIcon("Content/GachaButtonsWidget/Button2/Layout/Icons", state.GachaBox.ResetCurrency);
			}
			else
			{
				cachedTransform.FindChild("Content/GachaButtonsWidget").gameObject.SetActive(false);
				cachedTransform.FindChild("Content/GachaButtonsWidgetNoReset").gameObject.SetActive(true);
				
				GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/GachaButtonsWidgetNoReset/Button1/").interactable = !state.GachaBox.AllItemsClaimed();
				GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Content/GachaButtonsWidgetNoReset/Button1/Layout/Cost").text = state.GachaDef.GetCostByIndex(state.GachaBox.ClaimedCount).ToString();
				SetCurrencyIcon("Content/GachaButtonsWidgetNoReset/Button1/Layout/Icons", state.GachaDef.CurrencyType);
			}
		}
        /// <summary>
        /// Each child of the icon holder is named after a currency enum value; only the child whose
        /// name matches is shown. A missing holder is ignored.
        /// </summary>
        public void SetCurrencyIcon(string parentPath, PlayerModel.CurrencyTypes currencyType)
        {
            Transform parent = cachedTransform.FindChild(parentPath);

            if (parent == null)
                return;

            foreach (Transform t in parent)
            {
               	t.gameObject.SetActive(t.name == currencyType.ToString());
            }
        }
		/// <summary>
		/// Sets the caption and the current balance for the box's currency; a currency type outside
		/// these four cases leaves both labels unchanged.
		/// </summary>
		private void SetupCurrencyLabelsAndIcons()
		{
			switch (state.GachaDef.CurrencyType)
			{
				case PlayerModel.CurrencyTypes.Premium:
				{
					currencyTypeLabel.text = Localization.Get("current_gems");
					UpdateCurrencyCountLabel(PlayerModel.Instance.HardCurrency);
					break;
				}
				case PlayerModel.CurrencyTypes.Social:
				{
					currencyTypeLabel.text = Localization.Get("current_social_currency_label");
					UpdateCurrencyCountLabel(PlayerModel.Instance.SocialCurrency);
					break;
				}
				case PlayerModel.CurrencyTypes.PvP:
				{	
					currencyTypeLabel.text = Localization.Get("current_pvp_currency_label");
					UpdateCurrencyCountLabel(PlayerModel.Instance.PvPCurrency);
					break;
				}
				case PlayerModel.CurrencyTypes.Soft:
				{	
					currencyTypeLabel.text = Localization.Get("current_soft_currency_label");
					UpdateCurrencyCountLabel(PlayerModel.Instance.SoftCurrency);
					break;
				}
			}
				
			SetCurrencyIcon("Content/CurrencyContainer/Icons", state.GachaDef.CurrencyType);
		}
		/// <summary>
		/// Subscribes to only the balance event that matches the box currency;
		/// UnSetCurrencyUpdateListener must pick the same case to remove it.
		/// </summary>
		private void SetCurrencyUpdateListener()
		{
			switch (state.GachaDef.CurrencyType)
			{
				case PlayerModel.CurrencyTypes.Premium:
				{
					PlayerModel.Instance.HardCurrencyChangedEvent += UpdateCurrencyCountLabel;
					break;
				}
				case PlayerModel.CurrencyTypes.Social:
				{	
					PlayerModel.Instance.SocialCurrencyChangedEvent += UpdateCurrencyCountLabel;
					break;
				}
				case PlayerModel.CurrencyTypes.PvP:
				{	
					PlayerModel.Instance.PvPCurrencyChangedEvent += UpdateCurrencyCountLabel;
					break;
				}
				case PlayerModel.CurrencyTypes.Soft:
				{	
					PlayerModel.Instance.SoftCurrencyChangedEvent += UpdateCurrencyCountLabel;
					break;
				}
			}
		}
		private void UnSetCurrencyUpdateListener()
		{
			switch (state.GachaDef.CurrencyType)
			{
				case PlayerModel.CurrencyTypes.Premium:
				{
					PlayerModel.Instance.HardCurrencyChangedEvent -= UpdateCurrencyCountLabel;
					break;
				}
				case PlayerModel.CurrencyTypes.Social:
				{	
					PlayerModel.Instance.SocialCurrencyChangedEvent -= UpdateCurrencyCountLabel;
					break;
				}
				case PlayerModel.CurrencyTypes.PvP:
				{
					PlayerModel.Instance.PvPCurrencyChangedEvent -= UpdateCurrencyCountLabel;
					break;
				}
				case PlayerModel.CurrencyTypes.Soft:
				{	
					PlayerModel.Instance.SoftCurrencyChangedEvent -= UpdateCurrencyCountLabel;
					break;
				}
			}
		}
		
		/// <summary>
		/// Called with the new balance by whichever PlayerModel event was subscribed.
		/// </summary>
		private void UpdateCurrencyCountLabel(int newValue)
		{
			currencyCountLabel.text = newValue.ToString();
		}
		
		/// <summary>
		/// Sets all three gacha buttons and the back button, whichever widget is showing. This
		/// overrides the all-claimed check made in SetupGachaButtonWidgets.
		/// </summary>
		public void EnableButtons(bool enable)
		{
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/GachaButtonsWidget/Button1").interactable = enable;
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/GachaButtonsWidget/Button2").interactable = enable;
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/GachaButtonsWidgetNoReset/Button1").interactable = enable;
			GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Navigation/TitleBar/BackButton").interactable = enable;
		}
		
		/// <summary>
		/// Does nothing for a null animator or an empty state name; it plays the state by its
		/// hashed name.
		/// </summary>
		private void PlayAnimation(Animator animator, string animation)
		{
			if (animator == null || string.IsNullOrEmpty(animation))
				return;
			
			animator.Play(Animator.StringToHash(animation));
		}
		
		public void OnClickRecruit()
		{
			state.AttemptRecruit();
		}
		
		public void OnClickReset()
		{
			state.AttemptReset();
		}
		
		/// <summary>
		/// Both counters are zeroed before any card starts shrinking, so each callback counts from
		/// zero toward gachaBoxItems.Count.
		/// </summary>
		public void ResetCards()
		{
			numCardsShrunkenForReset = numCardsGrownFromReset = 0;
			
			for (int i = 0; i < gachaBoxItems.Count; ++i)
			{
				gachaBoxItems[i].ShrinkForReset();
			}
		}
		
		/// <summary>
		/// Tells the state once the count reaches the number of cards; with no cards, no callback
		/// ever arrives.
		/// </summary>
		private void OnCardShrunkenForReset()
		{
			if(++numCardsShrunkenForReset >= gachaBoxItems.Count)
				state.OnReadyToResetCards();
		}
		
		/// <summary>
		/// Only the final grow callback re-enables input; the counter is zeroed in ResetCards, not
		/// in InitGachaBoxItems.
		/// </summary>
		private void OnCardGrownFromReset()
		{
			if(++numCardsGrownFromReset >= gachaBoxItems.Count)
				EnableButtons(true);
		}
		
		/// <summary>
		/// Leaving is blocked while ESCKeyHandler forbids it. The listener is removed before
		/// navigating so a second ESC press can't trigger the transition again.
		/// </summary>
		public void OnClickBack()
		{
			if (!ESCKeyHandler.CanExitState)
				return;
			
			ESCKeyHandler.RemoveListener(OnClickBack);
			GameStateController.Instance.ShowRecruit();
		}
		
		private void OnShowQuickViewPopup(PlayerUnitVO playerUnitVO)
		{
            OnShowQuickViewPopup(playerUnitVO, true);
		}

		/// <summary>
		/// Builds the unit list from every card that has a unit, then finds the requested unit in
		/// it; a null, absent or empty case opens nothing. A restore entry is pushed unless this is
		/// a reopen from OnQuickViewUnitInfoClosed, which reuses the top entry. The popup gets the
		/// list, the start index and three callbacks, with update and promote buttons hidden.
		/// </summary>
		private void OnShowQuickViewPopup(PlayerUnitVO playerUnitVO, bool pushRestoreState = true)
        {
            playerUnitVOs = new List<PlayerUnitVO>();

            for (int i = 0; i < gachaBoxItems.Count; i++)
            {
                if (gachaBoxItems[i].PlayerUnitVO != null)
                {
                    playerUnitVOs.Add(gachaBoxItems[i].PlayerUnitVO);
                }
            }
            
            if (playerUnitVOs.Count == 0 || playerUnitVO == null)
            {
                return;
            }

            int index = playerUnitVOs.IndexOf(playerUnitVO);

            if (index == -1)
            {
                return;
            }
	
			if (pushRestoreState)
			{
				QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, QuickViewPopup.UnitLocations.INVALID, -1));
			}
			
			var psm	= OverlayUI.Instance.PopupStateMachine;
			OverlayUI overlayUI = OverlayUI.Instance;
			Hashtable ht = new Hashtable();
			ht.Add("playerUnitVOs", playerUnitVOs);
			ht.Add("initialUnitVOIndex", index);
            ht.Add("hideUpdateButton", true);
            ht.Add("hidePromoteButton", true);
            ht.Add("unitInfoClosedCallback", new System.Action(OnQuickViewUnitInfoClosed));
			ht.Add("popupClosedCallback", new Action<PlayerUnitVO>(OnQuickViewPopupClosed));
            ht.Add("unitChangedCallback", new Action<PlayerUnitVO, int>(OnQuickViewUnitChanged));
			
            psm.PushState(new QuickViewPopupState(overlayUI, ht));
        }

        /// <summary>
        /// Pulses the card of the unit last shown and pops the restore entry pushed when the popup
        /// opened.
        /// </summary>
        private void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
        {
            GameObject obj = GetContainerGameObjectFromPlayerUnitVO(playerUnitVO);

            if (obj != null)
            {
                quickViewCardHighlightEffect.PlayPulseEffect(obj);
            }

			if (QuickViewPopup.RestoreStates.Count > 0)
			{
				QuickViewPopup.RestoreStates.Pop();
			}
        }
        
        /// <summary>
        /// Maps the unit's list position to a row and centers on it. The row offset is childCount −
        /// rowsRequired, which skips the template row at child 0. Example: width 4, 2 rows, 3
        /// children gives offset 1, so unit 5 → 5 / 4 + 1 = row 2. The top restore entry is updated
        /// so a reopen shows this unit.
        /// </summary>
        private void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
        {
            if (centerer != null && playerUnitVOs != null)
            {
                int unitIndex = playerUnitVOs.IndexOf(playerUnitVO);

                if (unitIndex != -1)
                {
                    RectTransform scroller = GameObjectUtils.FindChildComponent<RectTransform>(transform, "Content/BundledGachaBoxItemContainer/BundledGachaBoxItem/Scroller/Content");
                    int rowCount = scroller.childCount;
                    int firstRowWithoutEmptySpacesIndex = rowCount - this.rowsRequired;
                    firstRowWithoutEmptySpacesIndex = Math.Max(0, firstRowWithoutEmptySpacesIndex);
                    unitIndex = unitIndex / this.rowWidth + firstRowWithoutEmptySpacesIndex;
                    centerer.CenterOn(unitIndex, true, true);

					if (QuickViewPopup.RestoreStates.Count > 0)
					{
						QuickViewPopup.RestoreState state = QuickViewPopup.RestoreStates.Peek();
						state.playerUnitVO = playerUnitVO;
					}
                }
            }
        }

        /// <summary>
        /// Reopens the quick view on the unit in the top restore entry without pushing a new entry.
        /// It then removes itself from UnitInfo.HiddenEvent, so each subscription fires only once.
        /// </summary>
        private void OnQuickViewUnitInfoClosed()
        {
            if (QuickViewPopup.RestoreStates.Count > 0)
            {
                QuickViewPopup.RestoreState state = QuickViewPopup.RestoreStates.Peek();
                OnShowQuickViewPopup(state.playerUnitVO, pushRestoreState: false);
            }

            if (GameStateController.Instance.UnitInfo != null)
            {
                GameStateController.Instance.UnitInfo.HiddenEvent -= OnQuickViewUnitInfoClosed;
            }
        }

        /// <summary>
        /// Reference search over the current cards; it returns null for a null unit, after Dispose,
        /// or when no card holds the unit.
        /// </summary>
        private GameObject GetContainerGameObjectFromPlayerUnitVO(PlayerUnitVO playerUnitVO)
        {
            if (playerUnitVO == null || this.gachaBoxItems == null)
            {
                return null;
            }

            foreach (GachaBoxInventoryItem item in this.gachaBoxItems)
            {
                if (item == null)
                {
                    continue;
                }

                if (item.PlayerUnitVO == playerUnitVO)
                {
                    return item.gameObject;
                }
            }

            return null;
        }
		#endregion
	}
}
