/*
 * Drives one deck page in the deck editor: thirteen card slots, the stat panel, a lock overlay and
 * the Animator. Awake maps face values to slot containers, and Init binds the deck being edited,
 * subscribes to the drag manager's card-held event and applies the locked or unlocked layout. Drop
 * handlers, called from outside, animate cards into slots and redraw the slots involved. The
 * UpdateStats overloads preview stat changes by changing a slot for a moment and then putting it
 * back. Dispose must be called to remove the drag listener and tear down the slots.
 */
using Core;
using GameSparks;
using Poker.Client.GameStates.Battle;
using Poker.Client.GameStates.Overlay;
using Poker.Client.GameStates.UnitManagement;
using Poker.Client.UI;
using Poker.Shared.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates.UnitManagement
{
    /// <summary>
    /// The Animator state names must match the Animations member names, because PlayAnimation
    /// passes them as strings.
    /// </summary>
    public class DeckView : MonoBehaviour, IFRGOptimizedScrollRectItem
    {
        public const string DRAG_SOURCE_IDENTIFIER = "SourceIdentifier_DeckView";
        public enum Animations
        {
            ShowDeckMode,
            ShowEditMode,
            IdleEditMode
        }

        private DeckStatView deckStatView;
        private PlayerCompanyEditVO playerCompanyEditVO;
        private PlayerCompanyVO playerCompanyVO;
        private int companyIndex;
        private RectTransform rectTransform;
        private UICardDragManager dragManager;

        private GameObject deckLockedOverlay;
        private Animator deckViewAnimator;

        public Action<QuickViewPopup.UnitLocations, PlayerUnitVO> ShowQuickViewEvent;


		/// <summary>
		/// Holds the Ace slot plus twelve row slots, keyed by face value. Every indexer lookup
		/// below throws for a face value that has no entry.
		/// </summary>
		private Dictionary<FaceValues, DeckViewCardContainer> cardContainers = new Dictionary<FaceValues, DeckViewCardContainer>();

        private Button editDeckNameButton;

        void Awake()
        {
            rectTransform = transform as RectTransform;

            // Get the card containers
            deckStatView = GameObjectUtils.FindChildComponent<DeckStatView>(rectTransform, "DeckInfo");
            editDeckNameButton = GameObjectUtils.FindChildComponent<Button>(rectTransform, "DeckInfo/EditDeckNameButton");
            cardContainers.Add(FaceValues.Ace, GameObjectUtils.FindChildComponent<DeckViewCardContainer>(rectTransform, "AceCardContainer"));
            deckLockedOverlay = this.rectTransform.FindChild("DeckLock").gameObject;
            deckLockedOverlay.SetActive(false);

            deckViewAnimator = rectTransform.GetComponent<Animator>();

            // The face values are counted down from King by enum arithmetic. For i = 0 the top
            // row's first container gets King and the bottom row's first gets King - 6. For i = 5
            // they get King - 5 and King - 11, so the rows hold twelve values in a row.
            for (int i = 0; i < 6; i++)
            {
                cardContainers.Add(FaceValues.King - i, GameObjectUtils.FindChildComponent<DeckViewCardContainer>(rectTransform, "Top/DeckViewCardContainer" + i.ToString()));
                cardContainers.Add(FaceValues.King - (i + 6), GameObjectUtils.FindChildComponent<DeckViewCardContainer>(rectTransform, "Bottom/DeckViewCardContainer" + i.ToString()));
            }
        }

        /// <summary>
        /// Must be called after Awake, because it uses the stat view, the overlay and the
        /// containers found there. The card-held listener added here stays until Dispose or the next Init.
        /// </summary>
        public void Init(PlayerCompanyEditVO playerCompanyEditVO, int companyIndex, UICardDragManager dragManager)
        {
            this.playerCompanyEditVO = playerCompanyEditVO;
            this.companyIndex = companyIndex;
            this.playerCompanyVO = this.playerCompanyEditVO.GetCompany(companyIndex);

            if (this.dragManager != null)
            {
                this.dragManager.UnregisterCardHeldListener(OnShowQuickViewPopup);
            }
            this.dragManager = dragManager;
            this.dragManager.RegisterCardHeldListener(OnShowQuickViewPopup);

            // Passing a null ally means the stat panel shows no ally bonuses.
            this.deckStatView.Init(this.playerCompanyVO, this.companyIndex, null);
            this.UpdateView();
            bool isLocked = !PlayerModel.Instance.IsCompanyUnlocked(companyIndex);
            // A locked deck shows the unlock level on the overlay and hides the name-edit button
            // and the Ace slot. The else branch turns all three back, so the view can be reused
            // for another deck.
            if (isLocked)
            {
                int levelUnlock = PlayerModel.Instance.GetCompanyUnlockLevel(companyIndex);
                GameObjectUtils.FindChildComponent<TextMeshProUGUI>(this.deckLockedOverlay.transform, "Text").text = Localization.Get("unlocks_at_level", new StringList { levelUnlock.ToString() });
                this.deckLockedOverlay.SetActive(true);
                GameObjectUtils.FindChildComponent<Button>(rectTransform, "DeckInfo/EditDeckNameButton").gameObject.SetActive(false);
                this.rectTransform.FindChild("AceCardContainer").gameObject.SetActive(false);
            }
            else
            {
                GameObjectUtils.FindChildComponent<Button>(rectTransform, "DeckInfo/EditDeckNameButton").gameObject.SetActive(true);
                this.rectTransform.FindChild("AceCardContainer").gameObject.SetActive(true);
                this.deckLockedOverlay.SetActive(false);
            }
        }

        /// <summary>
        /// After this the dictionary is empty, so UpdateView no longer touches any slot, and the
        /// single-slot lookups throw.
        /// </summary>
        public void Dispose()
        {
            if (this.dragManager != null)
            {
                this.dragManager.UnregisterCardHeldListener(OnShowQuickViewPopup);
            }

            foreach (var container in cardContainers.Values)
            {
                container.Dispose();
            }
            cardContainers.Clear();
        }

		public void UpdateEditingState(bool animate = false)
		{
			foreach(var container in cardContainers.Values)
			{
				container.UpdateEditingState(animate);
			}
		}

		/// <summary>
		/// A null or empty activeSlots turns every slot inactive. Only slots in the list are set to
		/// active.
		/// </summary>
		public void UpdateEditingState(List<FaceValues> activeSlots, bool animateState)
		{
			foreach(var container in cardContainers.Values)
			{
				bool active = activeSlots != null && activeSlots.Contains(container.FaceValue);
				container.UpdateEditingState(active, active, animateState);
			}
		}

		public Transform GetSlotTransform(FaceValues faceValue)
		{
			return cardContainers[faceValue].transform;
		}

		/// <summary>
		/// A slot takes touches only when enabled is true and its face value is in activeSlots. A
		/// null list disables touch on every slot.
		/// </summary>
		public void EnableCardTouch(bool enabled, List<FaceValues> activeSlots = null)
		{
			foreach(var container in cardContainers.Values)
			{
				container.TouchEnabled = enabled && activeSlots != null && activeSlots.Contains(container.FaceValue);
			}
		}

        public void EnableNameEditing(bool enabled)
        {
            if (this.editDeckNameButton != null)
            {
                this.editDeckNameButton.interactable = enabled;
            }
        }

        /// <summary>
        /// The dragged card always snaps into the drop slot first. If that slot held a unit, the
        /// displaced card is shown going back to the source slot. If it held "uEmpty", the source
        /// slot is just redrawn so it shows its new contents.
        /// </summary>
        public void HandleCardSwap(UICardDragManager.DropParameters dropParameters, string dropSlotUnitId)
        {
            DeckViewCardContainer sourceSlot = dropParameters.SourceDragger as DeckViewCardContainer;
            DeckViewCardContainer dropSlot = dropParameters.DropSlot as DeckViewCardContainer;

            // Throw the new unit onto the slot
            this.MoveDroppedCardToSlot(dropParameters, dropSlot);

            // Only if the unit is a different unit will we bounce the new unit into the previous unit's
            // spot in the deck
            if (dropSlotUnitId != "uEmpty")
            {
                this.HandleReplacedCard(dropParameters, sourceSlot, dropSlot, dropSlotUnitId);
            }
            else
            {
                sourceSlot.UpdateView();
            }
        }

        public void HandleCardDroppedFromInventory(UICardDragManager.DropParameters dropParameters)
        {
            DeckViewCardContainer dropSlot = dropParameters.DropSlot as DeckViewCardContainer;
            this.MoveDroppedCardToSlot(dropParameters, dropSlot);
        }

        /// <summary>
        /// The handler is declared as null first so it can remove itself from
        /// ReachedDestinationEvent. Once it does, later moves of the same drag container do not
        /// redraw this slot again.
        /// </summary>
        private void MoveDroppedCardToSlot(UICardDragManager.DropParameters dropParameters, DeckViewCardContainer dropSlot)
        {
            dropSlot.ShowHighlight(false);

            UICardDragContainer.EventDelegate dragCardReachedDropSlot = null;
            dragCardReachedDropSlot = delegate(UICardDragContainer cardDragContainer)
            {
                dropParameters.CardDragContainer.ReachedDestinationEvent -= dragCardReachedDropSlot;
                dropSlot.UpdateView();
            };
            dropParameters.CardDragContainer.ReachedDestinationEvent += dragCardReachedDropSlot;
            dropParameters.CardDragContainer.SnapToTransform((dropParameters.DropSlot as MonoBehaviour).transform as RectTransform);
        }

        /// <summary>
        /// Only the appear variant is used here. The displaced card is not animated between the
        /// slots.
        /// </summary>
        private void HandleReplacedCard(UICardDragManager.DropParameters dropParameters,
            DeckViewCardContainer sourceSlot,
            DeckViewCardContainer dropSlot, string dropSlotUnitId)
        {
            this.DoReplaceCardAppear(dropParameters, sourceSlot, dropSlot, dropSlotUnitId);
        }

        /// <summary>
        /// Makes a temporary drag container at the drop slot that shows the displaced unit, and
        /// jumps it to the source slot. On arrival it redraws the source slot, then removes its own
        /// handler and destroys the temporary object.
        /// </summary>
        private void DoReplaceCardBounce(UICardDragManager.DropParameters dropParameters,
            DeckViewCardContainer sourceSlot, DeckViewCardContainer dropSlot, string dropSlotUnitId)
        {
            // Hide the target card slot
            dropSlot.ShowCard(false);

            // Jump the old card to it's original location and bounce back to spot in deck
            UICardDragContainer cardDragContainer = UICardDragContainer.Create(this.dragManager.CardDragContainerParent, dropSlot.transform as RectTransform);
            cardDragContainer.Init(dropSlot.transform as RectTransform, this.playerCompanyEditVO.Inventory.GetUnit(dropSlotUnitId));
            UICardDragContainer.EventDelegate onCardReachedDestination = null;
            onCardReachedDestination = delegate(UICardDragContainer movedContainer)
            {
                cardDragContainer.ReachedDestinationEvent -= onCardReachedDestination;
                sourceSlot.UpdateView();
                GameObject.Destroy(cardDragContainer.gameObject);
            };
            cardDragContainer.ReachedDestinationEvent += onCardReachedDestination;
            cardDragContainer.JumpToTransform(sourceSlot.transform as RectTransform);
        }

        /// <summary>
        /// Hides the drop slot's card until the snapping card arrives and MoveDroppedCardToSlot
        /// redraws it. The source slot shows the swap with an effect instead of a moving card.
        /// </summary>
        private void DoReplaceCardAppear(UICardDragManager.DropParameters dropParameters, 
            DeckViewCardContainer sourceSlot, DeckViewCardContainer dropSlot, string dropSlotUnitId)
        {
            // Hide the target card slot
            dropSlot.ShowCard(false);
            sourceSlot.PlaySwapEffect();
        }

        /// <summary>
        /// Works like DoReplaceCardBounce but uses SnapToTransform instead of JumpToTransform to
        /// move the displaced card.
        /// </summary>
        private void DoReplaceCardSnapTo(UICardDragManager.DropParameters dropParameters, 
            DeckViewCardContainer sourceSlot, DeckViewCardContainer dropSlot, string dropSlotUnitId)
        {
            // Hide the target card slot
            dropSlot.ShowCard(false);

            // Snap the old card back to it's original location in the deck
            UICardDragContainer cardDragContainer = UICardDragContainer.Create(this.dragManager.CardDragContainerParent, dropSlot.transform as RectTransform);
            cardDragContainer.Init(dropSlot.transform as RectTransform, this.playerCompanyEditVO.Inventory.GetUnit(dropSlotUnitId));
            UICardDragContainer.EventDelegate onCardReachedDestination = null;
            onCardReachedDestination = delegate(UICardDragContainer movedContainer)
            {
                cardDragContainer.ReachedDestinationEvent -= onCardReachedDestination;
                sourceSlot.UpdateView();
                GameObject.Destroy(cardDragContainer.gameObject);
            };
            cardDragContainer.ReachedDestinationEvent += onCardReachedDestination;
            cardDragContainer.SnapToTransform(sourceSlot.transform as RectTransform);
        }

        /// <summary>
        /// Re-initialises every slot from the current edit state, so slot contents follow any
        /// changes made to playerCompanyEditVO.
        /// </summary>
        public void UpdateView()
        {
            this.UpdateStats();

            foreach (FaceValues faceValue in cardContainers.Keys)
            {
                cardContainers[faceValue].Init(faceValue, playerCompanyEditVO, companyIndex, dragManager);
            }
        }

        public void UpdateStats()
        {
            this.deckStatView.UpdateView();
        }

        /// <summary>
        /// Previews the deck without the card in ignoreSlot. It saves the four stats, sets the slot
        /// to "uEmpty", redraws with the differences, then puts the saved unit id back. For
        /// example, HP 1000 that drops to 850 gives a delta of -150, so HP shows in red.
        /// </summary>
        public void UpdateStats(FaceValues ignoreSlot)
        {
            int hpDif = playerCompanyEditVO.ActiveCompanyVO.HP; ;
            int rvcDif = playerCompanyEditVO.ActiveCompanyVO.Recovery;
            int atkDif = playerCompanyEditVO.ActiveCompanyVO.Attack;
            int defDif = playerCompanyEditVO.ActiveCompanyVO.Defense;

            string uid = playerCompanyEditVO.ActiveCompanyVO.GetUnit(ignoreSlot).Id;
            // The stat view is redrawn between the two SetUnit calls, so anything it reads from
            // the edited company reflects the cleared slot.
            playerCompanyEditVO.SetUnit(ignoreSlot, "uEmpty");

            this.deckStatView.UpdateView(
                playerCompanyEditVO.ActiveCompanyVO.HP - hpDif,
                playerCompanyEditVO.ActiveCompanyVO.Recovery - rvcDif,
                playerCompanyEditVO.ActiveCompanyVO.Attack - atkDif,
                playerCompanyEditVO.ActiveCompanyVO.Defense - defDif);

            playerCompanyEditVO.SetUnit(ignoreSlot, uid);
        }

        /// <summary>
        /// Same preview as above, but with replacementUnitVO put in swapSlot. If a replacement
        /// takes Attack from 300 to 340, atkDelta is +40 and Attack shows in green before the
        /// original unit id is restored.
        /// </summary>
        public void UpdateStats(PlayerUnitVO replacementUnitVO, FaceValues swapSlot)
        {
            int hpDif = playerCompanyEditVO.ActiveCompanyVO.HP; ;
            int rvcDif = playerCompanyEditVO.ActiveCompanyVO.Recovery;
            int atkDif = playerCompanyEditVO.ActiveCompanyVO.Attack;
            int defDif = playerCompanyEditVO.ActiveCompanyVO.Defense;

            string uid = playerCompanyEditVO.ActiveCompanyVO.GetUnit(swapSlot).Id;
            playerCompanyEditVO.SetUnit(swapSlot, replacementUnitVO.Id);

            this.deckStatView.UpdateView(
                playerCompanyEditVO.ActiveCompanyVO.HP - hpDif,
                playerCompanyEditVO.ActiveCompanyVO.Recovery - rvcDif,
                playerCompanyEditVO.ActiveCompanyVO.Attack - atkDif,
                playerCompanyEditVO.ActiveCompanyVO.Defense - defDif);

            playerCompanyEditVO.SetUnit(swapSlot, uid);
        }

        public void ShowCardComparison(PlayerUnitVO compareUnitVO)
        {
            foreach (FaceValues faceValue in cardContainers.Keys)
            {
                cardContainers[faceValue].ShowComparison(compareUnitVO);
            }
        }

        public void ShowCardComparison(FaceValues faceValue, PlayerUnitVO compareUnitVO)
        {
            cardContainers[faceValue].ShowComparison(compareUnitVO);
        }

        public void HideCardComparison()
        {
            foreach (FaceValues faceValue in cardContainers.Keys)
            {
                cardContainers[faceValue].HideComparison();
            }
        }

        public void HideCardComparison(FaceValues faceValue)
        {
            cardContainers[faceValue].HideComparison();
        }

        /// <summary>
        /// Plays from the start of layer 0. Update(0) applies the first frame at once, so the new
        /// pose shows without waiting a frame.
        /// </summary>
        public void PlayAnimation(Animations newAnimation)
        {
            this.deckViewAnimator.Play(newAnimation.ToString(), 0, 0.0f);
            this.deckViewAnimator.Update(0.0f);
        }

        public void PlayEmptyDeckAnimation()
        {
            // Ace and Joker are passed to EnumUtils.GetValues. Each value it returns must have a
            // container, or the indexer below throws. Reverse changes the order in which the slots
            // play their effect.
            List<FaceValues> faceValues = EnumUtils.GetValues<FaceValues>(new List<FaceValues>() { FaceValues.Ace, FaceValues.Joker });
            faceValues.Reverse();
            int unitCount = 0;

            for (int i = 0; i < faceValues.Count; i++)
            {
                DeckViewCardContainer container = this.cardContainers[faceValues[i]];
                // Empty slots, those whose card has no UnitDef, are skipped, so only filled slots
                // play the disappear effect.
                if (container.Card.UnitDef == null)
                {
                    continue;
                }
                
                container.PlayDisappearEffect(null);
                unitCount++;
            }
        }

        /// <summary>
        /// The popup gets the edit state and a callback through a Hashtable under the keys
        /// "completeCallback" and "playerCompanyEditVO".
        /// </summary>
        public void OnEditDeckNameClicked()
        {
            PopupStateMachine popupStateMachine = OverlayUI.Instance.PopupStateMachine;
            OverlayUI owner = OverlayUI.Instance;

            Hashtable data = new Hashtable();
            data.Add("completeCallback", new Action<bool>(OnDeckNameEdited));
            data.Add("playerCompanyEditVO", playerCompanyEditVO);


            popupStateMachine.PushState(new EditDeckNamePopupState(owner, data));
        }

        /// <summary>
        /// Only the stat panel is redrawn, since the name is the only thing the popup changes here.
        /// </summary>
        private void OnDeckNameEdited(bool nameChanged)
        {
            if (nameChanged)
            {
                deckStatView.UpdateView();
            }
        }

        /// <summary>
        /// Forwards the drag manager's card-held event to any subscriber, and does nothing if there
        /// are none.
        /// </summary>
        private void OnShowQuickViewPopup(QuickViewPopup.UnitLocations whereFound, PlayerUnitVO playerUnitVO)
        {
            if (ShowQuickViewEvent != null)
            {
                ShowQuickViewEvent(whereFound, playerUnitVO);
            }
        }

        /// <summary>
        /// Returns the first slot whose PlayerUnitVO matches by ==. It returns null for a null
        /// argument or when no slot matches, and skips null container entries.
        /// </summary>
        public DeckViewCardContainer GetContainerForPlayerUnitVO(PlayerUnitVO playerUnitVO)
        {
            if (playerUnitVO == null)
            {
                return null;
            }

            foreach (FaceValues fv in cardContainers.Keys)
            {
                if (cardContainers[fv] == null)
                {
                    continue;
                }

                if (cardContainers[fv].PlayerUnitVO == playerUnitVO)
                {
                    return cardContainers[fv];
                }
            }

            return null;
        }
    }
}
