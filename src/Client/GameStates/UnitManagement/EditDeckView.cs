/*
 * Drives the deck editing screen: a scroller of deck views, an inventory panel, drag and drop
 * between them, saving, quick view popups and tutorial steps. Init wires the scroller, inventory
 * and labels, and must run before Show, which moves a small state machine (Off, DeckSelect,
 * EditDeck) through ChangeState and Animator events. Editing mode is stored on the shared
 * playerCompanyEditVO, and UpdateEditingState attaches or detaches the drag manager handlers to
 * match it. Card drops change the edit VO first and then animate the views; Save either blocks,
 * syncs with the server or returns straight to deck selection.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Poker.Client.UI;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using TMPro;
using Poker.Client.API;
using Poker.Client.FTUE;
using Poker.Shared.Managers;
using Poker.Client.Audio;
using Poker.Client.UI.FTUE;

/*
 * 
 * EditDeckView
 * 
 * This is the controller class for "Edit Deck Mode" in Unit Management. 
 * Scroller is used here to implement and navigate multiple decks.
 * It initializes the inventory view and holds the major functions to implement the main use cases here: editing a deck and navigating decks
 * 
 */

namespace Poker.Client.GameStates.UnitManagement
{
 public class EditDeckView : BaseUnitManagementView
 {
  /*
   * 
   * Enums
   * 
   */

  // Animations enum
  private enum Animations // Reminder: When adding an animation to the Animator, also add an entry here
  {
   /// <summary>
   /// Each name must match an Animator state name, because PlayAnimation plays the state by the
   /// enum's string.
   /// </summary>
   IdleOff,

   IdleDeckView,
   IdleInventoryView,

   HideInventory,
   ShowInventory
  }

  // States enum
  private enum States // Reminder: When adding a state, also add an entry to ChangeState()
  {
   Off,

   DeckSelect,
   EditDeck
  }

  /*
   * 
   * Events
   * 
   */

  // Events
  public event Action ReenableSelectorEvent;

  /*
   * 
   * Variables
   * 
   */

  // State variables
  private States currentState = States.Off;
  /// <summary>
  /// Read when the Animator 'entered' event arrives, so EnterComplete runs only after the
  /// transition out of Off.
  /// </summary>
  private States previousState = States.Off;
  private Animations currentAnimation = Animations.IdleOff;

  // Utility
  private DALVEROOptimizedScrollRect deckScroller;
  private DALVEROCenterOnChild deckScrollCenterer;
  private UICardDragManager cardDragManager;
  private EditDeckInventoryView inventoryView;
  private Button editDeckButton;
  private TextMeshProUGUI capacityLabel;
  /// <summary>
  /// Holds the "Active" child of page dots 1 to 5, so at most five decks can show a lit dot.
  /// </summary>
  private List<GameObject> activeDots = new List<GameObject>();
  /// <summary>
  /// The list the open quick view pages through, kept so OnQuickViewUnitChanged can look up the new
  /// card's index.
  /// </summary>
  private List<PlayerUnitVO> quickViewPlayerUnitVOs;
  private QuickViewPopup.UnitLocations quickViewUnitLocation;
  private QuickViewCardHighlightEffect quickViewCardHighlightEffect;
  /// <summary>
  /// Last inventory limit drawn into the capacity label; FixedUpdate compares against it to spot a
  /// change.
  /// </summary>
  private int previousCapacityValue = 0;
  /// <summary>
  /// Static, so it outlives this instance and the next OnShow reopens in the state the screen was
  /// left in; ResetStaticData sets it back to Off.
  /// </summary>
  static private States lastExitedState = States.Off;
  private Transform cachedTransform;

  /*
   * 
   * Init Functions
   * 
   */

  // Required
  public void Init(PlayerCompanyEditVO playerCompanyEditVO, UICardDragManager cardDragManager)
  {
   // The base class sets playerCompanyEditVO and content, which every lookup below depends on.
   base.Init(playerCompanyEditVO);

   cachedTransform = transform;
   this.cardDragManager = cardDragManager;

   for (int i = 1; i <= 5; ++i)
   {
    activeDots.Add(content.FindChild("PageDotsContainer/PageDot" + i + "/Active").gameObject);
   }

   deckScroller = GameObjectUtils.FindChildComponent<DALVEROOptimizedScrollRect>(content, "DeckWidgetContainer/Scroller");

   // Worked example: with 5 decks and active index 0 the scroller starts at 4; with active index 3
   // it starts at 2.
   int startingIndex = GetStartingIndex(playerCompanyEditVO.ActiveCompanyIndex);
   MemoryUtils.FlagUsedHeapSize("UnitManagement", "Before DeckScroller Initialization");
   deckScroller.Initialize(this.playerCompanyEditVO.CompanyCount, startingIndex);
   MemoryUtils.FlagUsedHeapSize("UnitManagement", "After DeckScroller Initialization");
   UpdatePageDots();

   deckScrollCenterer = deckScroller.gameObject.GetComponent<DALVEROCenterOnChild>();
   // From here on, scrolling a deck to the center updates the active company index, the page dots
   // and the edit button.
   deckScrollCenterer.CenterItemChanged += CenterItemChanged;

   inventoryView = GameObjectUtils.FindChildComponent<EditDeckInventoryView>(content, "InventoryWidget");
   inventoryView.Init(playerCompanyEditVO, cardDragManager);
   inventoryView.Scroller.ExtraCardOffset = 1;

   helpButtonAnimator = GameObjectUtils.FindChildComponent<Animator>(cachedTransform, "Navigation/HelpButton");

   editDeckButton = GameObjectUtils.FindChildComponent<Button>(content, "DeckWidgetButtons/EditButton");

   capacityLabel = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(content, "Capacity/Value");
   // Seeded with the current limit so the first FixedUpdate doesn't redraw right away; UpdateView
   // still draws the label.
   previousCapacityValue = PlayerModel.Instance.InventoryLimit;

   quickViewCardHighlightEffect = content.gameObject.GetComponent<QuickViewCardHighlightEffect>();

   // Must run after the scroller is initialized, since it walks the scroller's cached deck views.
   RegisterDeckViewsForQuickViewListener();
  }

  /*
   * 
   * Clean Up Functions
   * 
   */
  static public void ResetStaticData()
  {
   // Called from outside between sessions so the next screen opens in deck select again.
   lastExitedState = States.Off;
  }

  // Required
  override public void Dispose()
  {
   base.Dispose();

   // Stops any pulse left from a closed quick view before the views are torn down.
   quickViewCardHighlightEffect.StopPulseEffect();

   UnregisterDeckViewsForQuickViewListener();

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

   if (inventoryView != null)
   {
    inventoryView.Dispose();
    inventoryView = null;
   }

   // Detached whatever the editing state, since UpdateEditingState may have left these handlers
   // attached.
   if (cardDragManager != null)
   {
    cardDragManager.CardDroppedEvent -= OnCardDropped;
    cardDragManager.CardDragBegunEvent -= OnCardDragBegun;
    cardDragManager.CardOverSlotEvent -= OnCardOverCard;
    cardDragManager.CardExitSlotEvent -= OnCardOutCard;
   }

   ReenableSelectorEvent = null;
  }

  /*
   * 
   * FixedUpdate Functions
   * 
   */

  public void FixedUpdate()
  {
   // Polls every physics tick because nothing here signals a change in the inventory limit, such
   // as after buying capacity.
   if (previousCapacityValue != PlayerModel.Instance.InventoryLimit)
    UpdateCapacityValue();
  }


  /*
   * 
   * Display Functions
   * 
   */

  // Required
  override public void UpdateView()
  {
   base.UpdateView();

   UpdateCapacityValue();
  }

  public void Show(bool resetInventory)
  {
   base.Show();

   // A screen that is already showing keeps its views; only a show from Off refreshes data and
   // restores a quick view.
   if (currentState != States.Off)
    return;

   UpdateAll(resetInventory);

   if (QuickViewPopup.RestoreStates.Count > 0)
   {
    QuickViewPopup.RestoreState rs = QuickViewPopup.RestoreStates.Peek();
    // pushRestoreState is false so the restore entry read here is not pushed onto the stack a
    // second time.
    OnShowQuickViewPopup(rs.whereFound, rs.playerUnitVO, false);
   }
  }

  override public void Hide()
  {
   base.Hide();
   // Remembered so that hiding while editing reopens in EditDeck.
   lastExitedState = currentState;
  }

  protected override void OnShow()
  {
   if (currentState != States.Off)
    return;

   Enable(true);

   if (lastExitedState == States.Off)
    ChangeState(States.DeckSelect, false);
   else
    ChangeState(lastExitedState, false);

   // Scrolling and centering stay off for one frame, so the scroller can't move or change the
   // active deck while the views settle; ReinitDeck turns them back on.
   deckScroller.enabled = false;
   deckScrollCenterer.enabled = false;
   DelayedCallController.WaitForEndOfFrame(ReinitDeck);
  }

  void ReinitDeck()
  {
   // The scroller only scrolls when editing is off, so decks can't slide while cards are being
   // dragged.
   deckScroller.enabled = !playerCompanyEditVO.DeckEditingEnabled;
   deckScrollCenterer.enabled = true;

   if (FTUEManager.CheckEvent("FTUE_SELECT_EDIT_DECK"))
   {
    // Input is blocked for one more frame and BeginManageFTUE turns the raycasters back on after
    // locking the buttons it must lock.
    OverlayUI.EnableAllGraphicRaycasters(false);
    DelayedCallController.WaitForEndOfFrame(BeginManageFTUE);
   }
   else if (FTUEManager.CheckEvent("FTUE_EXPLAIN_NEW_COMMANDER"))
   {
    BeginExplainCommanderFTUE();
   }

   AddESCBackButtonListener();
  }

  /*
   * 
   * ChangeState
   * 
   */

  private void ChangeState(States newState, bool resetInventory)
  {
   // Every transition first stops the pulse and turns editing off, which also detaches the drag
   // handlers; the target state turns editing back on once its animation finishes.
   quickViewCardHighlightEffect.StopPulseEffect();
   EnableEditing(false, false);
   deckScroller.enabled = false;
   // A promotion can leave a deck over its cost limit; the screen then jumps to the first such
   // deck and forces edit mode so the player must fix it. The flag is cleared so this happens only
   // once.
   if (newState != States.Off && playerCompanyEditVO.PromotionPutDeckOverCost)
   {
    int index = PlayerModel.Instance.GetFirstCompanyIndexOverCost();
    if (index != -1)
    {
     playerCompanyEditVO.ActiveCompanyIndex = index;
     deckScroller.UpdateWindow(playerCompanyEditVO.CompanyCount, GetStartingIndex(index));
     newState = States.EditDeck;
    }
    playerCompanyEditVO.PromotionPutDeckOverCost = false;
   }
   switch (newState)
   {
    case States.DeckSelect:
     // From EditDeck the change is animated; from Off the idle pose is set at once. DeckSelect to
     // DeckSelect changes only the HUD.
     switch (currentState)
     {
      case States.EditDeck:
       PlayAnimation(Animations.HideInventory);
       CurrentDeckView.PlayAnimation(DeckView.Animations.ShowDeckMode);
       break;
      case States.Off:
       UpdateDecks();
       PlayAnimation(Animations.IdleDeckView);
       EnableEditing(false, false);
       break;
     }

     OverlayUI.Instance.ShowNavigationAndHUD();
     break;

    case States.EditDeck:
     // From DeckSelect the inventory is reset and slid in; from Off (reopening into edit mode) the
     // idle edit pose is set and all data refreshed.
     switch (currentState)
     {
      case States.DeckSelect:
       UpdateInventory(true);
       PlayAnimation(Animations.ShowInventory);
       CurrentDeckView.PlayAnimation(DeckView.Animations.ShowEditMode);
       break;
      case States.Off:
       PlayAnimation(Animations.IdleInventoryView);
       EnableEditing(true, false);
       UpdateAll(resetInventory);
       CurrentDeckView.PlayAnimation(DeckView.Animations.IdleEditMode);
       break;
     }
     OverlayUI.Instance.ShowTopHUD();
     break;
   }
   // previousState lets OnAnimatorEvent tell an enter animation (from Off) apart from a switch
   // between modes.
   previousState = currentState;
   currentState = newState;
  }

  /*
   * 
   * Update Functions
   * 
   */

  private void UpdateAll(bool resetInventory)
  {
   UpdateDecks();
   UpdateInventory(resetInventory);
  }

  private void UpdateInventory(bool resetInventory)
  {
   inventoryView.UpdateView(resetInventory);
  }

  private void UpdateDecks()
  {
   // Redraws the deck views already in the scroller without moving it to another starting index.
   deckScroller.UpdateWindow(playerCompanyEditVO.CompanyCount, false);
  }

  private void UpdateCapacityValue()
  {
   previousCapacityValue = PlayerModel.Instance.InventoryLimit;

   if (capacityLabel != null && playerCompanyEditVO != null)
   {
    // The label turns red when more units are owned than the limit allows, for example 52 of 50.
    int used = playerCompanyEditVO.UnitCount;
    int total = PlayerModel.Instance.InventoryLimit;

    capacityLabel.color = used > total ? Color.red : Color.white;
    capacityLabel.text = Localization.Get("percentage",
     new StringList { used.ToString(), total.ToString() });
   }
  }

  /*
   * 
   * Animation Functions
   * 
   */

  private void PlayAnimation(Animations newAnimation)
  {
   // Skipping a repeat keeps an idle or transition animation from restarting at frame zero.
   if (newAnimation == currentAnimation)
    return;

   // Layer 0 at normalized time 0, so the state always plays from its start.
   viewAnimator.Play(newAnimation.ToString(), 0, 0f);
   currentAnimation = newAnimation;
  }

  /*
   * 
   * Public Functions
   * 
   */

  // Called from OptimizedScrollRect to update the contents of a DeckView's data
  public void InitializeDeckView(IFRGOptimizedScrollRectItem deckViewItem, int index, bool reset)
  {
   // The scroller hands back generic items; anything that is not a DeckView is ignored.
   DeckView deckView = deckViewItem as DeckView;
   if (deckView == null) return;

   deckView.Init(playerCompanyEditVO, index, cardDragManager);
  }

  /*
   * 
   * Animator Event Functions
   * 
   */

  // Object to listen to Animator event
  protected override void OnAnimatorEvent(string data)
  {
   switch (data)
   {
    // Animator 'entered' event fired
    case ENTERED_EVENT_DATA:
     // The 'entered' event marks the end of a transition animation, so editing is only switched
     // here, with animation, once the views are in place.
     switch (currentState)
     {
      // Deck Select state
      case States.DeckSelect:
       PlayAnimation(Animations.IdleDeckView);
       EnableEditing(false, true);

       if (FTUEManager.CheckEvent("FTUE_RETURN_HOME_FROM_MANAGE"))
       {
        ForceReturnHome();
       }

       break;

      // Edit Deck state
      case States.EditDeck:
       PlayAnimation(Animations.IdleInventoryView);
       EnableEditing(true, true);

       if (FTUEManager.CheckEvent("FTUE_SELECT_EDIT_DECK"))
       {
        FTUEManager.MarkFTUEEventComplete("FTUE_SELECT_EDIT_DECK");

        // During the edit tutorial only the Ace slot is editable, only the first inventory card
        // can be dragged and the inventory buttons are locked, so the only possible move is the
        // one the hint shows.
        CurrentDeckView.UpdateEditingState(new List<FaceValues> { FaceValues.Ace }, false);
        inventoryView.EnableScroller(false);
        inventoryView.EnableCardTouch(false);
        inventoryView.EnableSingleCardDrag(0);
        inventoryView.EnableDrop(false);

        GameObjectUtils.FindChildComponent<Button>(inventoryView.transform, "InventoryContent/GreenButton").interactable = false;
        GameObjectUtils.FindChildComponent<Button>(inventoryView.transform, "InventoryContent/SortButton").interactable = false;
        GameObjectUtils.FindChildComponent<Button>(inventoryView.transform, "InventoryContent/EmptyButton").interactable = false;

        ShowPickupCardHint();
       }
       break;
     }

     // Only the first entry from Off counts as the view finishing its enter; later mode switches
     // raise the same event.
     if (previousState == States.Off) // enter animation
      EnterComplete();
     break;

    // Animator 'exited' event fired
    case EXITED_EVENT_DATA:
     ExitComplete();
     break;
   }
  }

  protected override void ExitComplete()
  {
   base.ExitComplete();
   // Puts the Animator in the hidden idle state so the next show starts from a known pose.
   PlayAnimation(Animations.IdleOff);
  }


  /*
   * 
   * Internal Functions
   * 
   */

  // Selects the deck that has become centered in the scroller
  private void CenterItemChanged(RectTransform deckViewRectTransform)
  {
   DeckView deckView = deckViewRectTransform.GetComponent<DeckView>();
   if (deckView == null)
    return;

   // The centered item is a recycled cached view, so its cache slot is mapped back to a data index
   // instead of using its position.
   int cachedIndex = deckScroller.CachedItems.IndexOf(deckView);
   if (cachedIndex < 0)
    return;

   playerCompanyEditVO.ActiveCompanyIndex = deckScroller.GetIndexFromCachedItemIndex(cachedIndex);
   UpdatePageDots();

   // A locked deck can be looked at but not edited.
   editDeckButton.interactable = PlayerModel.Instance.IsCompanyUnlocked(playerCompanyEditVO.ActiveCompanyIndex);
  }

  public void BeginManageFTUE()
  {
   // Undoes the raycaster block set in ReinitDeck now that the views are ready.
   OverlayUI.EnableAllGraphicRaycasters(true);
   // Back, capacity and help are disabled and deck cards made untouchable, so only the edit button
   // responds to the tip.
   deckScroller.enabled = false;
   Button backButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/Navigation/TitleBar/BackButton");
   backButton.interactable = false;
   Button addMoreCapacityButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/Capacity/AddButton");
   addMoreCapacityButton.interactable = false;
   Button helpButton = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Content/Navigation/HelpButton");
   helpButton.interactable = false;
   CurrentDeckView.UpdateEditingState();
   CurrentDeckView.EnableCardTouch(false);
   CurrentDeckView.EnableNameEditing(false);
   ShowFTUETip("FTUE_SELECT_EDIT_DECK", editDeckButton.transform);
  }

  void ShowPickupCardHint()
  {
   // Screen points come from the UI camera, so the ghost hand drags from the first inventory card
   // to the Ace slot wherever the layout puts them.
   Transform cardTransform = inventoryView.GetInventoryCardTransform(0);
   ShowFTUETip("FTUE_PICK_UP_CARD", cardTransform);
   FTUEGhostHand.ShowDrag(UIContainer.Instance.UICamera.WorldToScreenPoint(cardTransform.position),
                                 UIContainer.Instance.UICamera.WorldToScreenPoint(CurrentDeckView.GetSlotTransform(FaceValues.Ace).position));
  }

  void ShowDropCardHint()
  {
   ShowFTUETip("FTUE_DROP_IN_ACE_SLOT", CurrentDeckView.GetSlotTransform(FaceValues.Ace));
  }

  void LockAllAfterCardSelectFTUE()
  {
   // Both drag steps are marked done once the card lands, then all dragging is locked until the
   // card's move animation ends.
   FTUEManager.MarkFTUEEventComplete("FTUE_PICK_UP_CARD");
   FTUEManager.MarkFTUEEventComplete("FTUE_DROP_IN_ACE_SLOT");

   FTUETip.Hide();
   FTUEGhostHand.Hide();

   CurrentDeckView.UpdateEditingState();
   CurrentDeckView.EnableCardTouch(false);
   inventoryView.EnableScroller(false);
   inventoryView.EnableCardTouch(false);
   inventoryView.EnableCardDrag(false);
   inventoryView.EnableDrop(false);
  }

  void OnCardSelectFTUEComplete(UICardDragContainer cardDragContainer)
  {
   // One-shot: the handler detaches itself so a later drag finishing won't reopen the tip.
   cardDragContainer.ReachedDestinationEvent -= OnCardSelectFTUEComplete;

   CurrentDeckView.UpdateEditingState();

   // Only the Done button is turned back on, so finishing the tutorial means saving the deck.
   GameObjectUtils.FindChildComponent<Button>(inventoryView.transform, "InventoryContent/GreenButton").interactable = true;

   ShowFTUETip("FTUE_CLICK_DONE_AFTER_MANAGE",
    inventoryView.transform.FindChild("InventoryContent/GreenButton"));
  }

  void BeginExplainCommanderFTUE()
  {
   // The narrative popup is pushed and the event marked complete at once, so it shows only once
   // whether or not the popup is closed normally.
   OverlayUI.Instance.PopupStateMachine.PushState(new FTUENarrativePopupState(OverlayUI.Instance, new Hashtable
   {
    {"ftueEventKey", "FTUE_EXPLAIN_NEW_COMMANDER"}
   }));
   FTUEManager.MarkFTUEEventComplete("FTUE_EXPLAIN_NEW_COMMANDER");
  }

  void ForceReturnHome()
  {
   // Scrolling and editing are locked so the forced Home click is the only way forward.
   deckScroller.IsScrollable = false;
   editDeckButton.interactable = false;
   OverlayUI.Instance.HomeClicked += OnForceHomeComplete;
   OverlayUI.Instance.ShowTipAndForceClick("FTUE_RETURN_HOME_FROM_MANAGE");
  }

  void OnForceHomeComplete()
  {
   // One-shot listener; it removes itself so later Home clicks don't mark the event again.
   OverlayUI.Instance.HomeClicked -= OnForceHomeComplete;
   FTUEManager.MarkFTUEEventComplete("FTUE_RETURN_HOME_FROM_MANAGE");
   FTUETip.Hide();
  }
  /**
   * 
   * Signal Handler Functions
   * 
   */
  public void OnClickAddMoreCapacity()
  {
   OverlayUI.Instance.PopupStateMachine.PushState(new ExpandArsenalPopupState(OverlayUI.Instance, null));
  }

  public void OnEditDeckClicked()
  {
   if (FTUEManager.CheckEvent("FTUE_SELECT_EDIT_DECK"))
   {
    FTUETip.Hide();
   }
   // resetInventory is true but is only used when entering from Off; from DeckSelect the inventory
   // is always reset.
   ChangeState(States.EditDeck, true);
  }

  public void OnSelectDeckClicked()
  {
   if (FTUEManager.CheckEvent("FTUE_CLICK_DONE_AFTER_MANAGE"))
   {
    FTUEManager.MarkFTUEEventComplete("FTUE_CLICK_DONE_AFTER_MANAGE");
    FTUETip.Hide();
   }
   // Set before Save so the player's active deck follows the selection even when there is nothing
   // to sync.
   PlayerModel.Instance.ActiveCompanyIndex = playerCompanyEditVO.ActiveCompanyIndex;
   Save();
  }

  private void Save()
  {
   // An over-cost deck is never sent; the popup shows and the screen stays in EditDeck.
   if (playerCompanyEditVO.ActiveCompanyVO.Cost > PlayerModel.Instance.DeckCostLimit)
   {
    OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("company_over_cost"), Localization.Get("ok"));
   }
   else if (playerCompanyEditVO.RequiresSync)
   {
    OverlayUI.Instance.ShowSimpleLoadingPanel();
    // The loading panel stays up until one of the two callbacks hides it.
    UnitManagementAPI.Instance.SaveDeck(playerCompanyEditVO.ActiveCompanyVO, playerCompanyEditVO.ActiveCompanyIndex, OnSaveSuccess, OnSaveFailure);
   }
   else
   {
    ChangeState(States.DeckSelect, false);
   }
  }

  void OnSaveSuccess(JSONObject response)
  {
   PlayerModel.Instance.ActiveCompanyIndex = playerCompanyEditVO.ActiveCompanyIndex;
   // Cleared only on success, so a failed save leaves the deck marked for the next attempt.
   playerCompanyEditVO.RequiresSync = false;
   OverlayUI.Instance.HideSimpleLoadingPanel();
   ChangeState(States.DeckSelect, false);
  }

  void OnSaveFailure(string response)
  {
   string errorKey = "there_was_a_problem";
   // Known server response strings pick a specific message; anything else falls back to the
   // generic one. The screen stays in EditDeck either way.
   if (response == "160")
   {
    errorKey = "company_over_cost";
   }
   else if (response == "130")
   {
    errorKey = "must_have_ace_card";
   }

   OverlayUI.Instance.HideSimpleLoadingPanel();
   OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get(errorKey), Localization.Get("ok"));
  }

  private void EnableEditing(bool enabled, bool animate)
  {
   // The flag lives on the shared VO, so deck and inventory views read the same editing state.
   playerCompanyEditVO.DeckEditingEnabled = enabled;
   UpdateEditingState(animate);
  }

  private void UpdateEditingState(bool animate)
  {
   deckScroller.enabled = !playerCompanyEditVO.DeckEditingEnabled;
   CurrentDeckView.UpdateEditingState(animate);
   inventoryView.UpdateEditingState();

   // Handlers attach only while editing is on, so drags in deck select mode raise none of the
   // callbacks below.
   if (playerCompanyEditVO.DeckEditingEnabled)
   {
    cardDragManager.CardDroppedEvent -= OnCardDropped;
    cardDragManager.CardDragBegunEvent -= OnCardDragBegun;
    cardDragManager.CardOverSlotEvent -= OnCardOverCard;
    cardDragManager.CardExitSlotEvent -= OnCardOutCard;
    cardDragManager.CardDroppedEvent += OnCardDropped;
    cardDragManager.CardDragBegunEvent += OnCardDragBegun;
    cardDragManager.CardOverSlotEvent += OnCardOverCard;
    cardDragManager.CardExitSlotEvent += OnCardOutCard;
   }
   else
   {
    cardDragManager.CardDroppedEvent -= OnCardDropped;
    cardDragManager.CardDragBegunEvent -= OnCardDragBegun;
    cardDragManager.CardOverSlotEvent -= OnCardOverCard;
    cardDragManager.CardExitSlotEvent -= OnCardOutCard;
   }
  }

  // Show only the active page dot in out of 5
  private void UpdatePageDots()
  {
   // With more than five decks an index of 5 or more lights no dot.
   for (int i = 0; i < activeDots.Count; ++i)
    activeDots[i].SetActive(i == playerCompanyEditVO.ActiveCompanyIndex);
  }

  private void OnCardDragBegun(UICardDragManager.DragParameters dragParameters)
  {
   // Dragging a deck card previews the stats without that slot; dragging an inventory card shows
   // how it compares, unless the tutorial wants the drop hint.
   if (dragParameters.SourceDragger is DeckViewCardContainer)
   {
    CurrentDeckView.UpdateStats((dragParameters.SourceDragger as DeckViewCardContainer).FaceValue);
   }
   else if (dragParameters.SourceDragger is EditDeckViewInventoryCardContainer)
   {
    if (FTUEManager.CheckEvent("FTUE_PICK_UP_CARD"))
    {
     ShowDropCardHint();
    }
    else
    {
     CurrentDeckView.ShowCardComparison(dragParameters.PlayerUnitVO);
    }
   }
  }

  private void OnCardOverCard(UICardDragManager.OverOutParameters parameters)
  {
   // Stats preview only for an inventory card over a deck slot; deck-to-deck hovers keep the
   // preview from drag start.
   if (parameters.SourceDragger is EditDeckViewInventoryCardContainer && parameters.DropSlot is DeckViewCardContainer)
   {
    CurrentDeckView.UpdateStats(parameters.PlayerUnitVO, (parameters.DropSlot as DeckViewCardContainer).FaceValue);
   }
  }

  private void OnCardOutCard(UICardDragManager.OverOutParameters parameters)
  {
   if (parameters.SourceDragger is EditDeckViewInventoryCardContainer && parameters.DropSlot is DeckViewCardContainer)
   {
    CurrentDeckView.UpdateStats();
   }
  }


  private void OnCardDropped(UICardDragManager.DropParameters dropParameters)
  {
   // Every drop closes the comparison, whatever the outcome.
   CurrentDeckView.HideCardComparison();
   // Empty Slot
   if (dropParameters.DropSlot == null)
   {
    // Dropped outside any slot: the card returns and the tutorial hint is shown again if still
    // pending.
    dropParameters.ReturnCardHome();
    if (FTUEManager.CheckEvent("FTUE_PICK_UP_CARD"))
    {
     ShowPickupCardHint();
    }
   }
   // Deck slot
   else if (dropParameters.DropSlot is DeckViewCardContainer)
   {
    DeckViewCardContainer deckViewCardContainer = dropParameters.DropSlot as DeckViewCardContainer;

    // Same slot
    if (deckViewCardContainer == dropParameters.SourceDragger as DeckViewCardContainer)
    {
     dropParameters.ReturnCardHome();
    }
    else
    {
     bool sourceIsDeckCard = dropParameters.SourceDragger is DeckViewCardContainer;
     // Deck-to-deck move: the two slots trade units, so the deck holds the same units in other
     // slots.
     if (sourceIsDeckCard) // Swapping 2 decks cards
     {
      DeckViewCardContainer sourceCardContainer = dropParameters.SourceDragger as DeckViewCardContainer;

      // Moving ace card from deck to an empty slot
      if (sourceCardContainer.FaceValue == FaceValues.Ace && deckViewCardContainer.HasUnit == false)
      {
       OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("must_have_ace_card"), Localization.Get("ok"));
       dropParameters.ReturnCardHome();
       deckViewCardContainer.ShowHighlight(false);
      }
      else
      {
       // The target's unit id is read before either SetUnit so it can be written into the source
       // slot; for example dragging the King unit onto the Queen slot puts the old Queen unit in
       // the King slot.
       string tempA = deckViewCardContainer.PlayerUnitVO.Id;
       playerCompanyEditVO.SetUnit(sourceCardContainer.FaceValue, tempA);
       playerCompanyEditVO.SetUnit(deckViewCardContainer.FaceValue, dropParameters.PlayerUnitVO.Id);
       CurrentDeckView.HandleCardSwap(dropParameters, tempA);

       //Managed Deck Achievement
       AchievementManager.MarkAchievementComplete("manage_deck");
      }
     }
     else // Swapping deck card with inventory card
     {
      // The cost check runs before any change, so a refused drop leaves the deck untouched.
      if (playerCompanyEditVO.WillPutDeckOverCost(deckViewCardContainer.FaceValue, dropParameters.PlayerUnitVO.Id))
      {
       OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("deck_cost_limit_reached"), Localization.Get("ok"));
       dropParameters.ReturnCardHome();
       deckViewCardContainer.ShowHighlight(false);
      }
      else
      {
       // The displaced unit is handed to the inventory so it can take the slot the dragged card
       // left.
       PlayerUnitVO tempA = playerCompanyEditVO.ActiveCompanyVO.GetUnit(deckViewCardContainer.FaceValue);
       playerCompanyEditVO.SetUnit(deckViewCardContainer.FaceValue, dropParameters.PlayerUnitVO.Id);
       CurrentDeckView.HandleCardDroppedFromInventory(dropParameters);
       inventoryView.SlideDownWindow(dropParameters.SourceDragger as EditDeckViewInventoryCardContainer, tempA, dropParameters.PlayerUnitVO);

       if (FTUEManager.CheckEvent("FTUE_PICK_UP_CARD"))
       {
        LockAllAfterCardSelectFTUE();
        // The tutorial moves on only when the dropped card finishes its move animation.
        dropParameters.CardDragContainer.ReachedDestinationEvent += OnCardSelectFTUEComplete;
       }

       //Managed Deck Achievement
       AchievementManager.MarkAchievementComplete("manage_deck");
      }
     }
    }
   }
   // Inventory slot
   else if (dropParameters.DropSlot is EditDeckInventoryDragTarget)
   {
    // From inventory back to inventory
    if (dropParameters.SourceDragger is EditDeckViewInventoryCardContainer)
    {
     dropParameters.ReturnCardHome();
     if (FTUEManager.CheckEvent("FTUE_PICK_UP_CARD"))
     {
      ShowPickupCardHint();
     }
    }
    else
    {
     DeckViewCardContainer deckViewCardContainer = dropParameters.SourceDragger as DeckViewCardContainer;
     // Only a deck card can be dropped into the inventory; any other source changes nothing.
     if (dropParameters.SourceDragger as DeckViewCardContainer != null)
     {
      //required to have ace to be placed in the deck.
      if (deckViewCardContainer.FaceValue == FaceValues.Ace)
      {
       OverlayUI.Instance.ShowSimpleNotif1BtnPopup(Localization.Get("must_have_ace_card"), Localization.Get("ok"));
       dropParameters.ReturnCardHome();
      }
      else
      {
       dropParameters.AnimateCardToInventory();
       // The slot is cleared by writing "uEmpty" as its unit id; the inventory then animates to
       // take the card back.
       playerCompanyEditVO.SetUnit(deckViewCardContainer.FaceValue, "uEmpty");
       inventoryView.UpdateWindowAnimated(false);
       deckViewCardContainer.UpdateView();

       //Managed Deck Achievement
       AchievementManager.MarkAchievementComplete("manage_deck");
      }
     }
    }
   }
   // Runs after every drop, refused ones included, so the sound plays and stats return to the real
   // deck.
   AudioManager.PlayAudio("ID_CARDDROP_08", 0.25f);
   CurrentDeckView.UpdateStats();
  }

  /*
   * 
   * Sort/Empty - One-liners that call OverlayUI
   * 
   */

  public void OnClickedSort()
  {
   // Set both on the sort data and in the popup arguments, so the popup opens with PvE stats.
   playerCompanyEditVO.SortData.AvailableUnitStatType = UnitSortData.UnitStatTypes.PvE;
   OverlayUI.Instance.PopupStateMachine.PushState(new UnitSortSelectorPopupState(OverlayUI.Instance, new Hashtable
   {
    {"unitSortData", playerCompanyEditVO.SortData},
    {"closedCallback", new Action(OnSortClosed)},
    {"availableUnitStatType", UnitSortData.UnitStatTypes.PvE}
   }));
  }

  public void OnClickedEmptyDeck()
  {
   // The back button's cancel callback does nothing, so backing out is the same as Cancel.
   OverlayUI.Instance.ShowSimpleNotif2BtnPopup(Localization.Get("confirm_empty_deck"), Localization.Get("cancel"), Localization.Get("continue"),
                null, OnConfirmedEmptyDeck, null, backButtonCancel => {});
  }

  private void OnConfirmedEmptyDeck(BasePopupState basePopupState)
  {
   // Every face value EnumUtils.GetValues returns for this Ace and Joker list is set to "uEmpty";
   // the Ace rule from drag and drop is not checked here, and Save's server call is what rejects a
   // deck without an Ace.
   List<FaceValues> faceValues = EnumUtils.GetValues(new List<FaceValues>
                                                           {FaceValues.Ace, FaceValues.Joker});
   for (int i = 0; i < faceValues.Count; i++)
    playerCompanyEditVO.SetUnit(faceValues[i], "uEmpty");

   CurrentDeckView.PlayEmptyDeckAnimation();
   inventoryView.UpdateWindowAnimated(false);
  }

  public override void OnClickedBack()
  {
   // In edit mode, back saves like the Select Deck button, so unsaved edits go through the same
   // cost and sync checks.
   if (CanExit && currentState == States.EditDeck)
   {
    // Treat the back button like the 'Select Deck' button in this state
    OnSelectDeckClicked();
    return;
   }

   base.OnClickedBack();
  }

  /*
   * 
   * Sugars
   * 
   */

  protected override bool CanExit
  {
   // While a tutorial has disabled the back button the screen can't be left by any back route.
   get { return base.CanExit && BackButtonInteractable; }
  }

  public bool BackButtonInteractable
  {
   get
   {
    // Looked up on each read, so it always reflects the button's current state.
    return GameObjectUtils.FindChildComponent<Button>(this.transform, "Content/Navigation/TitleBar/BackButton").interactable;
   }
  }

  private void OnSortClosed()
  {
   // The popup edits the shared sort data in place; this event tells listeners to re-sort once it
   // closes.
   playerCompanyEditVO.SortData.DispatchChangedEvent();
  }

  private int GetStartingIndex(int targetStartingIndex)
  {
   // Returns the index one before the target, wrapping to the last deck: target 0 with 5 decks
   // gives 4, target 2 gives 1.
   --targetStartingIndex;
   if (targetStartingIndex < 0)
    targetStartingIndex = (playerCompanyEditVO.CompanyCount + targetStartingIndex);
   return targetStartingIndex;
  }

  /*
   * 
   * Help
   * 
   */

  public override FTUEHelpMenuDef.Locations HelpMenuLocation
  {
   get { return FTUEHelpMenuDef.Locations.DeckManagement; }
  }

  /*
   * 
   * Quick View
   * 
   */

  private DeckView CurrentDeckView
  {
   get
   {
    // Null when the active deck's view is not in the scroller's cache; callers here use the result
    // without a check.
    IFRGOptimizedScrollRectItem deckView = deckScroller.GetCachedItemFromIndex(playerCompanyEditVO.ActiveCompanyIndex);
    if (deckView == null)
     return null;

    return deckView as DeckView;
   }
  }

  /*
   * 
   * Listeners
   * 
   */

  private void RegisterDeckViewsForQuickViewListener()
  {
   // Removing before adding keeps each deck view attached once even when this runs again, such as
   // after each quick view closes.
   for (int i = 0; i < deckScroller.CachedItems.Count; ++i)
   {
    IFRGOptimizedScrollRectItem deckViewItem = deckScroller.CachedItems[i];
    if (deckViewItem == null)
     continue;

    (deckViewItem as DeckView).ShowQuickViewEvent -= OnShowQuickViewPopup;
    (deckViewItem as DeckView).ShowQuickViewEvent += OnShowQuickViewPopup;
   }
  }

  private void UnregisterDeckViewsForQuickViewListener()
  {
   for (int i = 0; i < deckScroller.CachedItems.Count; ++i)
   {
    IFRGOptimizedScrollRectItem deckViewItem = deckScroller.CachedItems[i];
    if (deckViewItem == null)
     continue;

    (deckViewItem as DeckView).ShowQuickViewEvent -= OnShowQuickViewPopup;
   }
  }

  private void OnShowQuickViewPopup(QuickViewPopup.UnitLocations whereFound, PlayerUnitVO playerUnitVO)
  {
   OnShowQuickViewPopup(whereFound, playerUnitVO, true);
  }

  private void OnShowQuickViewPopup(QuickViewPopup.UnitLocations whereFound, PlayerUnitVO playerUnitVO, bool pushRestoreState = true)
  {
   quickViewUnitLocation = whereFound;
   // The list is rebuilt each time, so it matches the deck or inventory as it stands when the
   // popup opens.
   quickViewPlayerUnitVOs = GetQuickViewPlayerUnitVOs();
   if (quickViewPlayerUnitVOs == null || quickViewPlayerUnitVOs.Count == 0 || playerUnitVO == null)
    return;

   int index = quickViewPlayerUnitVOs.IndexOf(playerUnitVO);
   // A unit missing from the list (for example, an empty slot) opens no popup and pushes no
   // restore state.
   if (index == -1)
    return;

   if (pushRestoreState)
    QuickViewPopup.RestoreStates.Push(new QuickViewPopup.RestoreState(playerUnitVO, whereFound, -1));

   OverlayUI.Instance.PopupStateMachine.PushState(new QuickViewPopupState(OverlayUI.Instance, new Hashtable
   {
    {"playerUnitVOs", quickViewPlayerUnitVOs},
    {"initialUnitVOIndex", index},
    {"unitManagementUI", State.UnitManagementUI},
    {"hideFortressTab", true},
    {"canShowDeckValue", whereFound == QuickViewPopup.UnitLocations.ACTIVE_DECK},
    {"playerCompanyEditVO", playerCompanyEditVO},
    {"deckValueCompanyVO", playerCompanyEditVO.ActiveCompanyVO},
    {"popupClosedCallback", new Action<PlayerUnitVO>(OnQuickViewPopupClosed)},
    {"unitChangedCallback", new Action<PlayerUnitVO, int>(OnQuickViewUnitChanged)}
   }));

   // Deck views stop sending quick view requests here while the popup is open;
   // OnQuickViewPopupClosed registers them again.
   UnregisterDeckViewsForQuickViewListener();
   if (quickViewUnitLocation == QuickViewPopup.UnitLocations.INVENTORY)
   {
    // Keeps the inventory scrolled to the card shown in the popup.
    inventoryView.Scroller.CenterScrollerItem(index, 1, 1);
   }
  }
  void OnQuickViewPopupClosed(PlayerUnitVO playerUnitVO)
  {
   RegisterDeckViewsForQuickViewListener();
   GameObject containerGO = GetContainerGameObjectFromPlayerUnitVO(playerUnitVO);
   if (containerGO != null)
   {
    // Pulses the card the popup closed on so the player can find it on screen.
    quickViewCardHighlightEffect.PlayPulseEffect(containerGO);
   }
   // Popped on close so the next Show doesn't reopen this popup.
   if (QuickViewPopup.RestoreStates.Count > 0)
    QuickViewPopup.RestoreStates.Pop();
  }

  void OnQuickViewUnitChanged(PlayerUnitVO playerUnitVO, int newIndex)
  {
   if (quickViewUnitLocation == QuickViewPopup.UnitLocations.INVENTORY)
   {
    // Assumes the popup pages through the same list built when it opened.
    int index = quickViewPlayerUnitVOs.IndexOf(playerUnitVO);
    inventoryView.Scroller.CenterScrollerItem(index, 1, 1);
   }
   // Kept current so a restored popup reopens on the last card viewed, not the first one.
   if (QuickViewPopup.RestoreStates.Count > 0)
    QuickViewPopup.RestoreStates.Peek().playerUnitVO = playerUnitVO;
  }

  List<PlayerUnitVO> GetQuickViewPlayerUnitVOs()
  {
   List<PlayerUnitVO> playerUnitVOs = null;
   switch (quickViewUnitLocation)
   {
    case QuickViewPopup.UnitLocations.ACTIVE_DECK:
     playerUnitVOs = playerCompanyEditVO.ActiveCompanyVO.GetUnitsInDeck(false);
     // Reversed so the popup pages through deck cards in the opposite order from GetUnitsInDeck.
     playerUnitVOs.Reverse();
     break;
    case QuickViewPopup.UnitLocations.INVENTORY:
     playerUnitVOs = inventoryView.CurrentUnits;
     break;
   }

   // Null for any other location, which makes OnShowQuickViewPopup return without opening
   // anything.
   return playerUnitVOs;
  }

  /*
   * 
   * Sugars
   * 
   */

  GameObject GetContainerGameObjectFromPlayerUnitVO(PlayerUnitVO playerUnitVO)
  {
   GameObject containerGO = null;
   if (playerUnitVO == null)
    return null;

   // Looks in the same place the popup was opened from; any other location gives null and no
   // pulse.
   switch (quickViewUnitLocation)
   {
    case QuickViewPopup.UnitLocations.ACTIVE_DECK:
     DeckViewCardContainer deckCardContainer = CurrentDeckView.GetContainerForPlayerUnitVO(playerUnitVO);
     containerGO = deckCardContainer != null ? deckCardContainer.gameObject : null;
     break;
    case QuickViewPopup.UnitLocations.INVENTORY:
     BaseInventoryCardContainer inventoryCardContainer = inventoryView.GetCardContainerForPlayerUnitVO(playerUnitVO);
     containerGO = inventoryCardContainer != null ? inventoryCardContainer.gameObject : null;
     break;
   }

   return containerGO;
  }
 }
}
