/*
 * Keeps one CardView per CardModel in cardMap and animates those views between the deck, hand,
 * selection, discard and attack anchors as the PokerModel's card lists change. The battle flow
 * calls the public methods in sequence: deal, reveal the selection cards, activate selection, then
 * the final-hand, attack and discard animations. Each sequence attaches a completion delegate to
 * its last tween or FX action, and that delegate raises ActionComplete. Drag-and-drop events from
 * each card's CardDragDrop come back through the listener methods here, which move the drop
 * target, lay out the hand again, discard the cards not chosen and raise CardSelected. Initialize
 * must run before anything else, because it sets the model, the timings and the table bounds that
 * every other method reads.
 */
using Core;
using Poker.Client.Audio;
using Poker.Client.Card;
using Poker.Client.FX;
using Poker.Client.Test;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Poker.Client.GameStates.Battle
{
    /// <summary>
    /// Represents and manages all poker specific view elements
    /// </summary>
    public class PokerView : MonoBehaviour
    {
        #region Events

        // Events
        public delegate void CardSelectedDelegate(CardModel card, int index);
        /// <summary>
        /// Receives the touched view and whether its model is in the hand (true) or in the
        /// selection cards (false).
        /// </summary>
        public delegate void SingleSelectCallback(CardView cardview, bool cardInHand);
        public delegate void ShowUnitInfoDelegate(CardModel cardModel);
        /// <summary>
        /// Raised when a step's animation ends. OnActionComplete fires it once and then clears it,
        /// so listeners must subscribe again before each step.
        /// </summary>
        public event Action ActionComplete;
        /// <summary>
        /// Carries the chosen card and the hand index it is inserted at, taken from
        /// selectedCardTargetAnchor.
        /// </summary>
        public event CardSelectedDelegate CardSelected;
        public event Action CardPickedUpEvent;
        public event Action<CardView> CardMovedEvent;
        public event Action<CardView> CardReturnedHomeEvent;
        public event ShowUnitInfoDelegate ShowUnitInfoEvent;
        public event Action HideUnitInfoEvent;

        #endregion

        #region Public Variables

        // Public Variables
        public const string LOG_CATEGORY = "Poker View";
        /// <summary>
        /// Parent of every CardView created by CreateCardView.
        /// </summary>
        public Transform ActiveCardContainer;
        /// <summary>
        /// One anchor per selection card, indexed the same way as pokerModel.SelectionCards. The
        /// first one also sets CardView.MinPokerTableY.
        /// </summary>
        public List<Transform> SelectionCardAnchors;
        /// <summary>
        /// Layouts used when a bet or chips are present. GetAnchors picks between this and
        /// HandAnchorsNoBet.
        /// </summary>
        public HandAnchorContainer HandAnchors;
        public HandAnchorContainer HandAnchorsNoBet;
        public Transform DeckAnchor;
        public Transform DiscardAnchor;
        /// <summary>
        /// Destination for DiscardLastHand, which moves cards by position only, unlike
        /// DiscardAnchor.
        /// </summary>
        public Transform PostAttackDiscardAnchor;
        /// <summary>
        /// Collider given to each selection card's CardDragDrop as its drop target in
        /// OnReadyForSelection.
        /// </summary>
        public BoxCollider2D CardSelectionTarget;
        /// <summary>
        /// Handed to the model in Initialize.
        /// </summary>
        public TestHand TestHand;

        public delegate void JokersRevealedHandler();
        /// <summary>
        /// Raised by OnJokerRevealedFxActionComplete once every joker reveal action started by
        /// RevealJokers has finished.
        /// </summary>
        public event JokersRevealedHandler JokersRevealed;

        public float CardTweenInitialDelay = 0.44f;
        public float CardTweenIntervalDelay = 0.35f;

        #endregion

        #region Private Variables

        // PrivateVariables
        private CardDragTarget cardDragTarget;
        /// <summary>
        /// Source of every card list this view lays out. It is set only in Initialize.
        /// </summary>
        private PokerModel pokerModel;
        /// <summary>
        /// Duration of deal and discard tweens, read from GameSettings with a default of 0.5
        /// seconds.
        /// </summary>
        private float cardOnOffTime;
        /// <summary>
        /// Duration of hand rearrangement tweens, with a default of 0.2 seconds.
        /// </summary>
        private float selectionCardMoveTime;
        /// <summary>
        /// Delay before final-hand cards start moving, with a default of 0.7 seconds.
        /// </summary>
        private float adjustFinalInvolvedCardsDelay;
        /// <summary>
        /// Hand index at which the dropped card goes. It is -1 until OnSelectionCardMoved sets it
        /// to the hand count.
        /// </summary>
        private int selectedCardTargetAnchor = -1;
        private Camera pokerCamera;
        /// <summary>
        /// When set, touching a card calls this instead of raising ShowUnitInfoEvent.
        /// </summary>
        private SingleSelectCallback singleSelectCallback;
        /// <summary>
        /// Buffer reused by HandCardViews, which clears and refills it on every read.
        /// </summary>
        private List<CardView> cardViews = new List<CardView>();
        /// <summary>
        /// One view per model. GetCardView fills it, while RecycleCard and Dispose empty it.
        /// </summary>
        private Dictionary<CardModel, CardView> cardMap = new Dictionary<CardModel, CardView>();
        /// <summary>
        /// Reveal actions still running. OnJokerRevealedFxActionComplete removes each one and
        /// raises JokersRevealed when the list is empty.
        /// </summary>
        public List<FXAction> jokerRevealedFxActions = new List<FXAction>();
        public CardModel.List wildcardFlips = new CardModel.List();

        #endregion

        #region Setup

        /// <summary>
        /// Initializes the specified poker model.
        /// </summary>
        /// <param name="pokerModel">The poker model.</param>
        /// <param name="playerCompanyBattleModel">The player company battle model to initialize</param>
        public void Initialize(PokerModel pokerModel, PlayerCompanyBattleModel playerCompanyBattleModel)
        {
            // The table's vertical bounds come from the first two-card hand anchor (top) and the
            // first selection anchor (bottom). These anchors must be assigned before Initialize.
            CardView.MaxPokerTableY = HandAnchors.GetAnchors(2)[0].position.y;
            CardView.MinPokerTableY = this.SelectionCardAnchors[0].position.y;

            this.pokerModel = pokerModel;
            // The model reads its test hand through this reference.
            this.pokerModel.TestHand = TestHand;

            // The section and key names must match the game settings. The third argument is used
            // when the key is missing.
            this.cardOnOffTime = GameSettings.GetFloat("Poker", "card_on_off_time", 0.5f);
            this.selectionCardMoveTime = GameSettings.GetFloat("Poker", "selection_card_move_time", 0.2f);
            adjustFinalInvolvedCardsDelay = GameSettings.GetFloat("Poker", "raise_up_involved_cards_per_set_delay", 0.7f);

            // Runs last, so the view pool is warm before the first deal creates real views.
            PreCacheAssets();
        }

        /// <summary>
        /// Tears down every live card view and the drag target. The cardViews buffer is left
        /// untouched.
        /// </summary>
        public void Dispose()
        {
            foreach (CardView card in cardMap.Values)
            {
                // Listeners are removed before recycling, so a pooled view that is reused later
                // does not call back into this instance.
                RemoveDragDropListeners(card);
                card.Recycle();
            }

            // The map is cleared after the loop, because removing entries while enumerating Values
            // would throw.
            cardMap.Clear();

            if (cardDragTarget != null)
            {
                Destroy(cardDragTarget.gameObject);
                cardDragTarget = null;
            }
        }

        /// <summary>
        /// Pre caches resources
        /// </summary>
        private void PreCacheAssets()
        {
            // Call create/dispose which will pre-cache resources
            CardView view = CardView.Create(null);
            // Creating one view with a null model and recycling it straight away loads the card
            // resources into the pool.
            view.Recycle();

            // Pre-create FX Objects
            CardView.PreCacheAssets();
        }
        #endregion

        #region Update Scene

        /// <summary>
        /// Updates the hand.
        /// </summary>
        public void UpdateHand()
        {
            // Lays the current hand onto the anchor set for its size, and raises ActionComplete
            // when the last card arrives.
            int handCount = pokerModel.Hand.Count;
            List<Transform> anchors = GetAnchors(handCount);
            float cardTweenTime = this.selectionCardMoveTime;

            for (var i = 0; i < handCount; i++)
            {
                // With createNew set to true, a card that has just entered the hand gets a view at
                // the deck anchor and tweens in from there.
                CardView cardView = GetCardView(pokerModel.Hand[i], true);
                // Depths step by 500 per index. For example, the third card (i = 2) gets 1500.
                cardView.SetDepth(i * 500 + 500);
                // Only the last card carries a completion delegate, so ActionComplete fires once
                // per call.
                CardView.TweenCompleteDelegate cardTweenComplete = i == handCount - 1 ? (CardView.TweenCompleteDelegate)this.OnLastCardTweened : null;
                cardView.AutoResetToDefaultDepth = false;
                // Every card moves over selectionCardMoveTime (0.2 s by default) after a 0.05 s
                // delay.
                cardView.TweenToTransform(anchors[i], iTween.EaseType.easeInOutSine, iTween.EaseType.linear, iTween.EaseType.linear, cardTweenComplete, cardTweenTime, 0.05f);
            }
        }

        /// <summary>
        /// Updates the hand, moving the wild card more slowly and without delay
        /// </summary>
        /// <param name="wildcard">The wild card model</param>
        public void UpdateHandWithWildcard(CardModel wildcard)
        {
            // Same layout as UpdateHand, except that the given wildcard gets its own timing.
            int handCount = pokerModel.Hand.Count;
            List<Transform> anchors = GetAnchors(handCount);
            float cardTweenTime = this.selectionCardMoveTime;
            float wildcardTweenTime = 0.5f;

            for (var i = 0; i < handCount; i++)
            {
                CardView cardView = GetCardView(pokerModel.Hand[i], true);
                cardView.SetDepth(i * 500 + 500);
                CardView.TweenCompleteDelegate cardTweenComplete = i == handCount - 1 ? (CardView.TweenCompleteDelegate)this.OnLastCardTweened : null;
                // Matched by reference against the hand's models.
                bool isWildcard = cardView.CardModel == wildcard;
                float tweenTime = isWildcard ? wildcardTweenTime : cardTweenTime;
                // The wildcard takes 0.5 s with no delay, while the others take 0.2 s after 0.05
                // s. With the defaults both finish at about the same time.
                float tweenDelay = isWildcard ? 0f : 0.05f;
                cardView.TweenToTransform(anchors[i], iTween.EaseType.easeInOutSine, iTween.EaseType.linear, iTween.EaseType.linear, cardTweenComplete, tweenTime, tweenDelay);
            }
        }

        /// <summary>
        /// Deals the first 2 cards.
        /// Called from game state
        /// </summary>
        public void DealFirstTwoCards()
        {
            // Deals every card currently in the hand from the deck, staggered, then unlocks
            // tapping and raises ActionComplete.
            int handCount = pokerModel.Hand.Count;
            List<Transform> anchors = GetAnchors(handCount);

            for (var i = 0; i < handCount; i++)
            {
                CardView cardView = GetCardView(pokerModel.Hand[i], true);
                cardView.SetDepth(i * 500 + 500);
                // Every card runs the per-card deal handler. The last one also enables taps and
                // completes the action.
                CardView.TweenCompleteDelegate cardTweenComplete = i == handCount - 1 ? (CardView.TweenCompleteDelegate)this.OnInitialDealLastCardTweened : (CardView.TweenCompleteDelegate)this.OnInitialDealCardTweened;
                // The start is staggered by half a card duration per index. With cardOnOffTime
                // 0.5, card 0 starts at 0 s and card 1 at 0.25 s.
                cardView.TweenToTransform(anchors[i], iTween.EaseType.easeOutSine, iTween.EaseType.easeInSine, iTween.EaseType.easeInSine, cardTweenComplete, cardOnOffTime, cardOnOffTime * i * 0.5f, false, false);
                cardView.AutoResetToDefaultDepth = false;

                // The sound lands 0.15 s after each card's tween ends. With the defaults that is
                // 0.65 s for card 0 and 0.9 s for card 1.
                float audioDelay = cardOnOffTime + cardOnOffTime * i * 0.5f + 0.15f;
                AudioManager.PlayAudio("ID_CARDDROP_05", audioDelay);
            }
        }
        /// <summary>
        /// Raised when c card tweened
        /// </summary>
        private void OnInitialDealCardTweened(CardView cardView)
        {
            // Per-card landing work: progressive count, shadow, and the diamond heal bonus.
            cardView.CardModel.IncProgressiveCount();
            cardView.ShowShadow();
            ProcessPlayedCardSuitBonus(cardView, false);
        }

        /// <summary>
        /// Applies the diamond suit bonus for a played card. Jokers are skipped unless
        /// processJokers is true, which only RevealJokers passes.
        /// </summary>
        private void ProcessPlayedCardSuitBonus(CardView cardView, bool processJokers)
        {
            if (!processJokers && cardView.CardModel.Joker)
            {
                return;
            }

            // Diamonds: Regain Health
            if (cardView.CardModel.Suit == CardSuits.Diamonds && BattleController.Instance.BattleModel.PlayerCompanyBattleModel.Recovery > 0)
            {
                // Adds the full Recovery amount to the company's HP. For example, Recovery 3 and
                // CurrentHP 10 give 13. Nothing happens when Recovery is 0 or less.
                BattleController.Instance.BattleModel.PlayerCompanyBattleModel.CurrentHP += BattleController.Instance.BattleModel.PlayerCompanyBattleModel.Recovery;
                cardView.PlayFXAction("Card/FXActions/CardHeal/CardHeal", null, false, true, null);
            }
        }

        /// <summary>
        /// Raised when the last c card tweened
        /// </summary>
        private void OnInitialDealLastCardTweened(CardView cardView)
        {
            // Does the same per-card work as the other dealt cards before finishing the deal.
            OnInitialDealCardTweened(cardView);

            // Unlock the cards for holding
            EnableCardTap(true);

            // Animation complete!
            OnActionComplete();
        }

        /// <summary>
        /// Reveals the selection cards.
        /// </summary>
        public void RevealSelectionCards()
        {
            // Taps stay off while the selection cards fly in. OnReadyForSelection turns input back
            // on later.
            EnableCardTap(false);

            int selectionCount = pokerModel.SelectionCards.Count;
            // Starts at selectionCount, which matches no loop index. The first loop then sets it
            // to the Index of the last held card it finds.
            int nonHeldCardIndex = selectionCount;
            CardModel notHeldCardModel = null;
            foreach (CardModel cardModel in pokerModel.SelectionCards)
            {
                if (pokerModel.IsCardHeld(cardModel))
                {
                    nonHeldCardIndex = pokerModel.GetHeldCard(cardModel).Index;
                    // The model's hold counters are decremented once for each held selection card.
                    pokerModel.DecrementHoldCounters();
                }
                else
                {
                    // Ends as the last selection card that is not held. Only its tween raises
                    // ActionComplete.
                    notHeldCardModel = cardModel;
                }
            }

            for (int i = 0; i < selectionCount; i++)
            {
                CardModel cardModel = pokerModel.SelectionCards[i];

                CardView cardView = GetCardView(cardModel, true);
                // Selection depths start at 600, just above the matching hand depth.
                cardView.SetDepth(i * 500 + 600);
                // Held cards get SelectCardTweened, which does nothing. The last card that is not
                // held gets OnLastSelectionCardTweened.
                CardView.TweenCompleteDelegate cardTweenComplete = cardModel == notHeldCardModel ? (CardView.TweenCompleteDelegate)this.OnLastSelectionCardTweened : (CardView.TweenCompleteDelegate)this.SelectCardTweened;
                // Uses the same half-duration stagger as the deal. For example, the third card (i
                // = 2) starts 0.5 s in when cardOnOffTime is 0.5.
                cardView.TweenToTransform(SelectionCardAnchors[i], iTween.EaseType.easeOutSine, iTween.EaseType.easeInSine, iTween.EaseType.easeInSine, cardTweenComplete, cardOnOffTime, cardOnOffTime * i * 0.5f, false, false);

                float audioDelay = cardOnOffTime + cardOnOffTime * i * 0.5f + 0.15f;
                // No drop sound plays for the index stored in nonHeldCardIndex.
                if (nonHeldCardIndex != i)
                {
                    AudioManager.PlayAudio("ID_CARDDROP_05", audioDelay);
                }
            }
        }

        /// <summary>
        /// Clears the holds.
        /// </summary>
        public void ClearHolds()
        {
            // Plays the hold-out tween on every selection card that is not held. Cards without a
            // view are skipped.
            foreach (CardModel cardModel in pokerModel.SelectionCards)
            {
                if (!pokerModel.IsCardHeld(cardModel))
                {
                    CardView cardView = GetCardView(cardModel, false);
                    if (cardView != null)
                    {
                        cardView.TweenHoldOut();
                    }
                }
            }
        }

        /// <summary>
        /// Activates card selection.
        /// </summary>
        public void ActivateCardSelection(int round, bool adjustCurrentHand)
        {
            // Without a hand adjustment the drop target is not created, and selection starts at
            // once.
            if (!adjustCurrentHand)
            {
                OnReadyForSelection(round);
                return;
            }

            // Creates a new drag target parented to this view. It starts at scale zero and grows
            // back to its prefab scale.
            cardDragTarget = ObjectManager.Instantiate("Card/CardDragTarget").GetComponent<CardDragTarget>();
            cardDragTarget.transform.parent = this.transform;
            // The layout has one more slot than the hand. For example, two hand cards and round 0
            // use the three-card anchors, and the target sits at anchors[2], after the hand cards.
            List<Transform> anchors = GetAnchors(this.pokerModel.Hand.Count + 1);
            GameObjectUtils.CopyTransform(this.cardDragTarget.gameObject, anchors[2 + round]);
            Vector3 origScale = this.cardDragTarget.gameObject.transform.localScale;
            this.cardDragTarget.transform.localScale = Vector3.zero;

            int handCount = pokerModel.Hand.Count;
            for (var i = 0; i < handCount; i++)
            {
                CardView cardView = GetCardView(pokerModel.Hand[i], false);
                cardView.SetDepth(i * 500 + 500);
                // Slides the hand cards onto the larger layout so they make room for the target
                // slot.
                cardView.TweenToTransform(anchors[i], iTween.EaseType.linear, iTween.EaseType.linear, iTween.EaseType.linear, null, selectionCardMoveTime, 0);
            }

            Hashtable payload = new Hashtable();
            payload.Add("time", selectionCardMoveTime);
            payload.Add("scale", origScale);
            // iTween sends this by name to this GameObject when the scale finishes. That is why
            // OnReadyForSelection takes the round as an object.
            payload.Add("oncomplete", "OnReadyForSelection");
            payload.Add("oncompletetarget", gameObject);
            payload.Add("oncompleteparams", round);
            iTween.ScaleTo(cardDragTarget.gameObject, payload);

            // The same Hashtable is reused for the move, so it is cleared first to drop the scale
            // and callback keys.
            payload.Clear();
            payload.Add("time", selectionCardMoveTime);
            payload.Add("position", anchors[2 + round].position);
            iTween.MoveTo(cardDragTarget.gameObject, payload);
        }

        #endregion

        #region Card Interaction

        /// <summary>
        /// Enables the card selection.
        /// </summary>
        public void EnableCardSelection(bool enable)
        {
            // Turns dragging on or off for selection cards only. Held cards keep their current
            // drag state.
            foreach (CardModel cardModel in pokerModel.SelectionCards)
            {
                // createNew is true here, so a selection card with no view yet gets one created.
                CardView cardView = GetCardView(cardModel, true);
                if (cardView == null)
                {
                    continue;
                }

                if (pokerModel.IsCardHeld(cardView.CardModel))
                {
                    continue;
                }

                cardView.CardDragDrop.DragEnabled = enable;
            }
        }

        /// <summary>
        /// Disables the card drag drop.
        /// </summary>
        public void DisableCardDragDrop(CardView cardView)
        {
            // Used by OnCardSelected so that discarded and chosen cards cannot be dragged again.
            cardView.CardDragDrop.DragEnabled = false;
        }

        /// <summary>
        /// Enables the card tap.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <param name="HandCards">if true then hand cards</param>
        /// <param name="SelectionCards">if true then selection card space</param>
        public void EnableCardTap(bool enable, bool handCards = true, bool selectionCards = true)
        {

            // Sets TouchEnabled, separate from DragEnabled, on the chosen groups. Both groups are
            // covered by default.
            if (handCards)
            {

                foreach (CardModel cardModel in pokerModel.Hand)
                {
                    CardView cardView = GetCardView(cardModel, true);
                    if (cardView == null)
                    {
                        continue;
                    }
                    cardView.CardDragDrop.TouchEnabled = enable;
                }
            }

            if (selectionCards)
            {

                foreach (CardModel cardModel in pokerModel.SelectionCards)
                {
                    CardView cardView = GetCardView(cardModel, true);
                    if (cardView == null)
                    {
                        continue;
                    }
                    cardView.CardDragDrop.TouchEnabled = enable;
                }
            }
        }

        /// <summary>
        /// Enable / disable card input
        /// </summary>
        /// <param name="enable"></param>
        public void EnableAllCardInput(bool enable)
        {
            // Drag is set for selection cards that are not held, and touch for all hand and
            // selection cards.
            EnableCardSelection(enable);
            EnableCardTap(enable, true, true);
        }

        /// <summary>
        /// Adds the drag drop listeners.
        /// </summary>
        /// <param name="cardView">The card view.</param>
        private void AddDragDropListeners(CardView cardView)
        {
            // Every handler is removed first. Removing a handler that is not subscribed does
            // nothing in C#, so calling this twice never doubles the callbacks.
            CardDragDrop cardDragDrop = cardView.CardDragDrop;

            // Remove existing listeners first
            RemoveDragDropListeners(cardView);

            cardDragDrop.SelectedEvent += OnCardSelected;
            cardDragDrop.MovedEvent += OnSelectionCardMoved;
            cardDragDrop.EnteredTargetEvent += OnSelectionCardEnteredTarget;
            cardDragDrop.ExitedTargetEvent += OnSelectionCardExitedTarget;
            cardDragDrop.ClickedEvent += OnDragDropInitialTouch;
            cardDragDrop.ReturnedToOriginalPosition += OnDragDropReturnedToOriginalPosition;
            cardDragDrop.PickedUpEvent += OnCardPickedUp;
        }

        /// <summary>
        /// Removes the drag drop listeners.
        /// </summary>
        /// <param name="cardView">The card view.</param>
        private void RemoveDragDropListeners(CardView cardView)
        {
            CardDragDrop cardDragDrop = cardView.CardDragDrop;
            // Must list the same handlers as AddDragDropListeners, or recycled views would keep
            // calling into this view.
            cardDragDrop.SelectedEvent -= OnCardSelected;
            cardDragDrop.MovedEvent -= OnSelectionCardMoved;
            cardDragDrop.EnteredTargetEvent -= OnSelectionCardEnteredTarget;
            cardDragDrop.ExitedTargetEvent -= OnSelectionCardExitedTarget;
            cardDragDrop.ClickedEvent -= OnDragDropInitialTouch;
            cardDragDrop.ReturnedToOriginalPosition -= OnDragDropReturnedToOriginalPosition;
            cardDragDrop.PickedUpEvent -= OnCardPickedUp;
        }

        /// <summary>
        /// Sets the single card select callback.
        /// </summary>
        public void SetSingleCardSelectCallback(SingleSelectCallback callback)
        {
            // Pass null to go back to showing unit info on touch.
            this.singleSelectCallback = callback;
        }

        /// <summary>
        /// Raised when ready for selection
        /// </summary>
        private void OnReadyForSelection(object roundObject)
        {
            // Recomputes the same slot that ActivateCardSelection used: anchor 2 + round in the
            // layout for hand count + 1.
            List<Transform> anchors = GetAnchors(this.pokerModel.Hand.Count + 1);
            // The round arrives as an object, either boxed by a direct call or from iTween's
            // oncompleteparams. It is turned back into an int through its string form.
            Transform anchorTarget = anchors[2 + int.Parse(roundObject.ToString())];
            // Clears the shared drag state before any selection card becomes draggable.
            CardDragDrop.ResetStatic();

            int cardCount = pokerModel.SelectionCards.Count;
            for (var i = 0; i < cardCount; i++)
            {
                CardModel cardModel = pokerModel.SelectionCards[i];
                CardView cardView = GetCardView(cardModel, false);
                // Every selection card gets the same drop collider and the same destination
                // transform.
                cardView.CardDragDrop.Target = CardSelectionTarget;
                cardView.CardDragDrop.TargetTransform = anchorTarget;
            }

            // Input is enabled only after the targets are set, so a drag can never start without a
            // destination.
            EnableAllCardInput(true);
        }

        /// <summary>
        /// Raised when card entered target
        /// </summary>
        private void OnSelectionCardEnteredTarget(CardView card)
        {
            // The drag target is absent when ActivateCardSelection skipped the hand adjustment.
            if (this.cardDragTarget != null)
            {
                this.cardDragTarget.CardOver();
            }
        }

        /// <summary>
        /// Raised when card exited target
        /// </summary>
        private void OnSelectionCardExitedTarget(CardView card)
        {
            // When a dragged card leaves the target, the open slot moves to the last anchor of the
            // hand count + 1 layout. For example, with two hand cards it moves to anchors[2] of
            // the three-card set.
            List<Transform> anchors = GetAnchors(this.pokerModel.Hand.Count + 1);
            if (anchors.Count == 0)
            {
                Core.Logger.LogError(LOG_CATEGORY, "OnSelectionCardExitedTarget - no available hand anchors");
                return;
            }

            // A drop after this point lands the card in the last slot.
            card.CardDragDrop.TargetTransform = anchors[anchors.Count - 1];
            int handCount = pokerModel.Hand.Count;
            for (var i = 0; i < handCount; i++)
            {
                CardView cardView = GetCardView(pokerModel.Hand[i], false);
                if (cardView == null)
                {
                    Core.Logger.LogError(LOG_CATEGORY, "OnSelectionCardExitedTarget - cv is null (index " + i);
                    continue;
                }
                cardView.SetDepth(i * 500 + 500);
                // Hand cards are laid out again with a 0.05 s stagger per index. For example, the
                // third card waits 0.1 s.
                cardView.TweenToTransform(anchors[i], iTween.EaseType.linear, iTween.EaseType.linear, iTween.EaseType.linear, null, selectionCardMoveTime, i * 0.05f);
            }

            if (this.cardDragTarget == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "OnSelectionCardExitedTarget - cardDragTarget is null");
                return;
            }
            this.cardDragTarget.CardOut();

            Hashtable payload = new Hashtable();
            payload.Add("time", selectionCardMoveTime);
            payload.Add("position", anchors[anchors.Count - 1].position);
            // The target moves to the same last anchor the dropped card will use.
            iTween.MoveTo(cardDragTarget.gameObject, payload);
        }

        /// <summary>
        /// Raised by CardView when a card is dropped in the target
        /// </summary>
        private void OnSelectionCardMoved(CardView cardView)
        {
            // The dropped card goes after all current hand cards. For example, with two hand cards
            // the index is 2. CardSelected reports this value.
            this.selectedCardTargetAnchor = this.pokerModel.Hand.Count;

            // Fire event that will inform View to hide any popups that may have been on screen 
            if (HideUnitInfoEvent != null)
            {
                HideUnitInfoEvent();
            }

            if (cardView != null)
            {
                if (CardMovedEvent != null)
                {
                    CardMovedEvent(cardView);
                }
            }
        }

        /// <summary>
        /// Finds the index of the closest x position of the anchors to the testTransform
        /// </summary>
        /// <param name="testTransform">The test transform.</param>
        /// <param name="anchors">The anchors.</param>
        /// <returns></returns>
        private int FindClosestX(Transform testTransform, List<Transform> anchors)
        {
            // Returns the index of the anchor whose x is nearest the transform's x. On a tie the
            // first anchor is kept, and an empty list returns 0. For example, anchors at x -2, 0
            // and 2 with a test x of 0.8 give distances 2.8, 0.8 and 1.2, so the result is 1.
            int index = 0;
            float closest = float.MaxValue;

            for (var i = 0; i < anchors.Count; i++)
            {
                float distance = Mathf.Abs(anchors[i].position.x - testTransform.position.x);

                if (distance < closest)
                {
                    closest = distance;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Raised when a card has been placed on the target
        /// </summary>
        private void OnCardSelected(CardView card)
        {
            // Removes the drop slot once a card has been placed.
            if (cardDragTarget != null)
            {
                Destroy(cardDragTarget.gameObject);
                cardDragTarget = null;
            }

            ProcessPlayedCardSuitBonus(card, false);

            // The chosen card's progressive count rises here. Dealt cards get theirs in
            // OnInitialDealCardTweened.
            card.CardModel.IncProgressiveCount();
            SkillModel skill = card.CardModel.ProgressiveSkillModel;
            // Activates the card's progressive skill only when it triggers on card select and is
            // not already active.
            if (skill != null &&
                skill.Def.TriggerLocation == SkillDef.TriggerLocations.CardSelect &&
                !skill.IsActive)
            {
                SkillManager.ActivateSkill(skill, null);
            }

            for (var i = 0; i < pokerModel.SelectionCards.Count; i++)
            {
                CardModel cardModel = pokerModel.SelectionCards[i];

                // Return held cards to hand (front)
                if (pokerModel.IsCardHeld(cardModel))
                {
                    // Held cards stay on the table and go back to their default depth.
                    GetCardView(cardModel, false).ReturnToDefaultDepth();
                    continue;
                }

                CardView cv = GetCardView(cardModel, false);

                // Prevent further drag-drop
                DisableCardDragDrop(cv);

                if (cardModel != card.CardModel)
                {
                    // Discarded cards start at depth 3000 (i = 0), above the hand depths that run
                    // from 500 to 2500 for five cards.
                    cv.SetDepth((i + 5) * 500 + 500);
                    // OnDiscardComplete recycles each discarded card's view when its tween ends.
                    cv.TweenToTransform(DiscardAnchor, iTween.EaseType.easeInSine, iTween.EaseType.easeOutSine, iTween.EaseType.easeOutSine, OnDiscardComplete, cardOnOffTime);
                }

            }

            if (this.CardSelected != null)
            {
                // Raised after all discards have started, with the insertion index stored by
                // OnSelectionCardMoved.
                this.CardSelected(card.CardModel, this.selectedCardTargetAnchor);
            }
        }

        public void OnDragDropInitialTouch(CardView card)
        {
            // In single-select mode, a touched selection card passes false and a touched hand card
            // passes true, and boosts are turned off. A card in neither list is ignored.
            if (this.singleSelectCallback != null)
            {
                if (pokerModel.SelectionCards.Contains(card.CardModel))
                {
                    BoostManager.BoostsEnabled = false;
                    this.singleSelectCallback(card, false);
                }
                else if (pokerModel.Hand.Contains(card.CardModel))
                {
                    BoostManager.BoostsEnabled = false;
                    this.singleSelectCallback(card, true);
                }
            }
            else if (ShowUnitInfoEvent != null)
            {
                // Without a single-select callback, a touch shows the card's unit info instead.
                ShowUnitInfoEvent(card.CardModel);
            }
        }

        public void ShowUnitInfo(CardModel cardModel)
        {
            if (ShowUnitInfoEvent != null)
            {
                ShowUnitInfoEvent(cardModel);
            }
        }

        private void OnCardPickedUp(CardView card)
        {
            // Locks all other cards while one is being dragged.
            // OnDragDropReturnedToOriginalPosition unlocks them again.
            EnableAllCardInput(false);

            if (CardPickedUpEvent != null)
            {
                CardPickedUpEvent();
            }
        }

        public void OnDragDropReturnedToOriginalPosition(CardView card)
        {
            // Undoes the boost lock set in OnDragDropInitialTouch and turns card input back on.
            BoostManager.BoostsEnabled = true;

            EnableAllCardInput(true);

            if (CardReturnedHomeEvent != null)
            {
                CardReturnedHomeEvent(card);
            }
        }

        private void OnDiscardComplete(CardView cardView)
        {
            // Null arrives from the empty-hand paths in DiscardLastHand through
            // OnFinalDiscardComplete.
            if (cardView == null)
            {
                return;
            }

            // A card the model holds keeps its view, even after it has tweened to the discard
            // pile.
            if (pokerModel.IsCardHeld(cardView.CardModel))
            {
                return;
            }

            RecycleCard(cardView);
        }

        /// <summary>
        /// Drops the view from cardMap, so a later GetCardView with createNew true builds a fresh
        /// view for the same model.
        /// </summary>
        private void RecycleCard(CardView cardView)
        {
            if (cardMap.ContainsKey(cardView.CardModel))
            {
                cardMap.Remove(cardView.CardModel);
            }

            RemoveDragDropListeners(cardView);
            cardView.Recycle();
        }


        /// <summary>
        /// Reveals the final hand.
        /// </summary>
        public void RevealFinalHand()
        {
            // Lays out the final hand on the anchor set for its size after
            // adjustFinalInvolvedCardsDelay, and raises ActionComplete on the last card.
            CardModel.List cardsInvolved = pokerModel.FinalHand;
            int cardsInvolvedCount = cardsInvolved.Count;
            List<Transform> anchors = GetAnchors(cardsInvolvedCount);

            for (var i = 0; i < cardsInvolvedCount; i++)
            {
                CardView cardView = GetCardView(cardsInvolved[i], false);
                cardView.SetDepth(i * 500 + 500);
                CardView.TweenCompleteDelegate cardTweenComplete = i == cardsInvolvedCount - 1 ? (CardView.TweenCompleteDelegate)this.OnLastCardTweened : null;

                cardView.AutoResetToDefaultDepth = false;
                cardView.TweenToTransform(anchors[i], iTween.EaseType.easeInOutSine, iTween.EaseType.linear, iTween.EaseType.linear, cardTweenComplete, selectionCardMoveTime, adjustFinalInvolvedCardsDelay);
            }
        }

        /// <summary>
        /// Reveals the attack hand.
        /// </summary>
        public void RevealAttackHand()
        {
            CardModel.List cardsInvolved = pokerModel.FinalHand;
            int cardsInvolvedCount = cardsInvolved.Count;
            // Attack anchors ignore the bet, so the HandAnchors set is always used here, with no
            // start delay.
            List<Transform> anchors = HandAnchors.AttackCardAnchors;

            for (var i = 0; i < cardsInvolvedCount; i++)
            {
                CardView cardView = GetCardView(cardsInvolved[i], false);
                cardView.SetDepth(i * 500 + 500);
                CardView.TweenCompleteDelegate cardTweenComplete = i == cardsInvolvedCount - 1 ? (CardView.TweenCompleteDelegate)this.OnLastCardTweened : null;

                cardView.AutoResetToDefaultDepth = false;
                cardView.TweenToTransform(anchors[i], iTween.EaseType.easeInOutSine, iTween.EaseType.linear, iTween.EaseType.linear, cardTweenComplete, selectionCardMoveTime);
            }
        }

        /// <summary>
        /// Waits for static hand
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void WaitForStaticHand(Action callback)
        {
            // Runs the callback once no hand card is still rotating. With an empty or already
            // settled hand, the callback runs before this call returns, because the coroutine does
            // not yield.
            StartCoroutine(WaitForStaticHandInternal(callback));
        }

        /// <summary>
        /// Waits for static hand
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns></returns>
        private IEnumerator WaitForStaticHandInternal(Action callback)
        {
            // will loop until we finish moving the view
            while (true)
            {
                if (IsHandRotationStatic())
                {
                    break;
                }

                // Checks again once per frame, after rendering.
                yield return new WaitForEndOfFrame();
            }

            callback();
        }

        /// <summary>
        /// Determines whether hand rotation is static.
        /// </summary>
        /// <returns></returns>
        private bool IsHandRotationStatic()
        {
            // Hand cards without a view do not count as rotating.
            foreach (CardModel cardModel in pokerModel.Hand)
            {
                CardView cardView = GetCardView(cardModel, false);

                if (cardView != null && cardView.CurrentlyUpdatingRotation)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reveals the initial attack values.
        /// </summary>
        public void RevealInitialAttackValues()
        {
            // Shows each final-hand card's rounded ATK through the CardHandResult action. Starts
            // are staggered by 0.05 s, so the third card (i = 2) starts at 0.1 s.
            float actionDelay = 0.05f;

            CardModel.List cardsInvolved = pokerModel.FinalHand;
            int cardsInvolvedCount = cardsInvolved.Count;

            for (var i = 0; i < cardsInvolvedCount; i++)
            {
                CardModel cardModel = cardsInvolved[i];
                CardView view = GetCardView(cardModel, false);
                CardView.TweenCompleteDelegate cardTweenComplete = i == cardsInvolvedCount - 1 ? (CardView.TweenCompleteDelegate)this.OnCardActionsComplete : null;
                // Cards with an empty unit play nothing. If such a card is last, its completion
                // delegate is called directly so the step still ends.
                if (cardModel.PlayerUnitBattleModel.PlayerUnitVO.IsEmpty)
                {
                    if (cardTweenComplete != null)
                    {
                        // We are not playing a FX action to finish this up, but we need to continue
                        cardTweenComplete(view);
                    }
                    continue;
                }

                float actionChainDelay = i * actionDelay;
                int atk = cardModel.Stats["ATK"].ValueRounded;

                PropertyList payload = new PropertyList();
                payload.Add("value", atk);
                payload.Add("color", Color.white);
                view.PlayFXActionDelayed("Card/FXActions/CardHandResult/CardHandResult", payload,
                    false, false, cardTweenComplete, actionChainDelay);
            }
        }

        /// <summary>
        /// Raised when card tween complete
        /// </summary>
        private void OnCardActionsComplete(CardView cardView)
        {
            // Unlike OnActionComplete, this raises ActionComplete without clearing its
            // subscribers.
            if (ActionComplete != null)
            {
                ActionComplete();
            }
        }

        /// <summary>
        /// Plays the bet animations.
        /// This should be called AFTER PostFinalizeEffects
        /// </summary>
        public void PlayMultiplierAnimations()
        {
            // Plays the bonus chevrons, number bounce and visual action on each involved card with
            // a unit, then plays a sound tier for the hand's bet multiplier.
            CardModel.List cardsInvolved = pokerModel.CurrentHandResult.CardsInvolved;
            int cardsInvolvedCount = cardsInvolved.Count;
            float actionDelay = 0.05f;

            // Only the last card with a unit carries the completion delegate. A result equal to
            // the count means no card has a unit.
            int lastCardWithUnitIndex = GetLastCardWithUnitIndex(cardsInvolved);

            if (lastCardWithUnitIndex >= cardsInvolvedCount)
            {
               // With no unit cards there is nothing to animate, so ActionComplete is raised at
               // once and no sound plays.
               OnCardActionsComplete(null);
                return;
            }

            for (var i = 0; i < cardsInvolvedCount; i++)
            {
                CardModel cardModel = cardsInvolved[i];
                
                if (cardModel.PlayerUnitBattleModel.PlayerUnitVO.IsEmpty)
                {
                    continue;
                }

                CardView view = GetCardView(cardModel, false);

                //ATK Calcs
                int startingAtk = cardModel.Stats["ATK"].PreviousValueRounded;
                // The bounce counts from the previous rounded ATK to the current one. For example,
                // 12 to 18 after the multiplier.
                int endingAtk = cardModel.Stats["ATK"].ValueRounded;


                //Card Chevron Animations
                view.PlayFXAction("Card/FXActions/CardHandBonus/CardHandBonusChevrons", null, true, false, null);

                // The completion delegate is tied to the visual action that plays on top, not to
                // the bounce.
                CardView.TweenCompleteDelegate cardTweenComplete = i == lastCardWithUnitIndex ? (CardView.TweenCompleteDelegate)this.OnLastCardTweened : null;


                //Number Bounces
                PropertyList bonusPLAtk = new PropertyList();
                bonusPLAtk.Add("startingValue", startingAtk);
                bonusPLAtk.Add("endingValue", endingAtk);
                bonusPLAtk.Add("color", Color.white);
                view.PlayFXActionDelayed("Card/FXActions/BonusNumbersBounce/BonusNumbersBounce", bonusPLAtk, false, false, null, i * actionDelay);

                //visual action on top
                view.PlayFXActionDelayed("Card/FXActions/CardHandBonus/CardHandBonusVisualAction", bonusPLAtk, true, false, cardTweenComplete, i * actionDelay);
                
            }

            PokerHandDef handDef = pokerModel.CurrentHandResult.HandDef;
            // Tiers: above 5 plays the high sound, above 2 up to 5 the medium sound, and any other
            // nonzero value (negatives included) the low sound. Zero plays nothing. For example, 3
            // plays the medium sound.
            if (handDef.BetMultiplier > 5f)
            {
                AudioManager.PlayAudio("ID_HAND_HIGH_NEW", 0);
            }
            else if (handDef.BetMultiplier > 2f)
            {
                AudioManager.PlayAudio("ID_HAND_MED_NEW", 0);
            }
            else if (handDef.BetMultiplier != 0f)
            {
                AudioManager.PlayAudio("ID_HAND_LOW_NEW", 0);
            }
        }

        /// <summary>
        /// Scans from the end and returns the first index with a non-empty unit, or cards.Count
        /// when there is none. For example, unit, empty, unit, empty returns 2.
        /// </summary>
        private int GetLastCardWithUnitIndex(CardModel.List cards)
        {
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                if (!cards[i].PlayerUnitBattleModel.PlayerUnitVO.IsEmpty)
                {
                    return i;
                }
            }
            return cards.Count;
        }

        /// <summary>
        /// Discards the non attack cards.
        /// </summary>
        public void DiscardNonAttackCards()
        {
            // One running index covers both loops, so attack cards continue the depth sequence
            // where the discards stop.
            int discardStartingIndex = 0;
            int nonAttackCardCount = pokerModel.NonAttackCards.Count;
            int handCardCount = pokerModel.AllAttackCards.Count;

            // Bail case
            if (nonAttackCardCount <= 0)
            {
                // With nothing to discard, the attack cards are not repositioned and the step ends
                // at once.
                OnCardActionsComplete(null);
                return;
            }
            
            // Animate the Discarded Pile
            for (var i = 0; i < nonAttackCardCount; i++, discardStartingIndex++)
            {
                CardView view = GetCardView(pokerModel.NonAttackCards[i], false);

                if(view == null)
                {
                    continue;
                }
                // Earlier discards get higher depths: index 0 gets 50500 and index 1 gets 40500.
                view.SetDepth((5 - discardStartingIndex) * 10000 + 500);
                // The last discard ends the step only when there are no attack cards. Otherwise
                // the last attack card's tween ends it.
                CardView.TweenCompleteDelegate cardTweenComplete = (pokerModel.AllAttackCards.Count == 0 && i == nonAttackCardCount - 1) ? (CardView.TweenCompleteDelegate)this.OnFinalDiscardComplete : (CardView.TweenCompleteDelegate)this.OnDiscardComplete;
                view.TweenToTransform(DiscardAnchor, iTween.EaseType.easeInSine, iTween.EaseType.easeOutSine, iTween.EaseType.easeOutSine, cardTweenComplete, cardOnOffTime);
            }

            // Animated the raised cards to the completed pile
            List<Transform> anchors = GetAnchors(handCardCount);
            for (var i = 0; i < handCardCount; i++, discardStartingIndex++)
            {
                CardView cardView = GetCardView(pokerModel.AllAttackCards[i], false);
                // Continues the index. After two discards, the first attack card (index 2) gets (5
                // - 2) * 500 + 500 = 2000.
                cardView.SetDepth((5 - discardStartingIndex) * 500 + 500);
                CardView.TweenCompleteDelegate cardTweenComplete = i == handCardCount - 1 ? (CardView.TweenCompleteDelegate)this.OnLastCardTweened : null;

                cardView.AutoResetToDefaultDepth = false;
                // Attack cards move after adjustFinalInvolvedCardsDelay, the same timing
                // RevealFinalHand uses.
                cardView.TweenToTransform(anchors[i], iTween.EaseType.easeInOutSine, iTween.EaseType.linear, iTween.EaseType.linear, cardTweenComplete, selectionCardMoveTime, adjustFinalInvolvedCardsDelay);
            }

        }

        /// <summary>
        /// Aims the cards.
        /// </summary>
        public void AimCards()
        {
            // Tilts every attack card that has a unit into its attack pose, carrying its rounded
            // ATK as the payload value.
            CardModel.List allAttackCards = pokerModel.AllAttackCards;
            int allAttackCardsCount = allAttackCards.Count;

            int lastCardWithUnitIndex = GetLastCardWithUnitIndex(allAttackCards);
            // With no unit cards the step completes at once.
            if (lastCardWithUnitIndex >= allAttackCardsCount)
            {
                OnCardActionsComplete(null);
                return;
            }

            for (var i = 0; i < allAttackCardsCount; i++)
            {
                CardModel cardModel = allAttackCards[i];
                
                if(cardModel.PlayerUnitBattleModel.PlayerUnitVO.IsEmpty)
                {
                    continue;
                }

                int totalAttack = cardModel.Stats["ATK"].ValueRounded;

                PropertyList attackPayload = new PropertyList();
                attackPayload.Add("Value", totalAttack);
                attackPayload.Add("color", Color.white);

                CardView cardView = GetCardView(cardModel, false);
                CardView.TweenCompleteDelegate cardTweenComplete = i == lastCardWithUnitIndex ? (CardView.TweenCompleteDelegate)this.OnCardActionsComplete : null;
                // Velocity-based rotation is switched off for the tilt, and the shadow is hidden.
                cardView.UpdateRotationBasedOnVelocity = false;
                cardView.PlayFXActionDelayed("Card/FXActions/CardAttack/CardAttackTiltIntoPosition", attackPayload, true, false, cardTweenComplete);
                cardView.HideShadow(true);
            }
        }
      
        /// <summary>
        /// Discards all cards.
        /// </summary>
        /// <param name="deactivateCardDragTarget">if set to <c>true</c> [deactivate card drag target].</param>
        public void DiscardAll(bool deactivateCardDragTarget)
        {
            // The drag target is only deactivated here, not destroyed. Dispose or OnCardSelected
            // destroy it.
            if (cardDragTarget != null && deactivateCardDragTarget)
            {
                cardDragTarget.gameObject.SetActive(false);
            }

            for (var i = 0; i < pokerModel.CardsToDiscard.Count; i++)
            {
                CardView view = GetCardView(pokerModel.CardsToDiscard[i], false);
                if (view == null)
                {
                    continue;
                }

                // Later cards get higher depths: the first gets 10500 and the third gets 30500.
                view.SetDepth((i + 1) * 10000 + 500);

                // Every card recycles its view when it lands. The last index also raises
                // ActionComplete.
                CardView.TweenCompleteDelegate cardTweenComplete = i == this.pokerModel.CardsToDiscard.Count - 1 ? (CardView.TweenCompleteDelegate)this.OnFinalDiscardComplete : (CardView.TweenCompleteDelegate)this.OnDiscardComplete;
                view.TweenToTransform(DiscardAnchor, iTween.EaseType.easeInSine, iTween.EaseType.easeOutSine, iTween.EaseType.easeOutSine, cardTweenComplete, cardOnOffTime);
            }
        }
      
        /// <summary>
        /// Raised when final discard complete
        /// </summary>
        private void OnFinalDiscardComplete(CardView cardView)
        {
            // Recycles first, then completes the action. A null view skips the recycle but still
            // completes.
            OnDiscardComplete(cardView);
            OnLastCardTweened(cardView);
        }

        /// <summary>
        /// Discards the last hand.
        /// </summary>
        public void DiscardLastHand()
        {
            // Animate the Discarded Pile
            int handCardCount = pokerModel.AllAttackCards.Count;

            // Bail case
            if (handCardCount == 0)
            {
                // With no attack cards the step still completes. The null view is ignored by
                // OnDiscardComplete.
                OnFinalDiscardComplete(null);
                return;
            }

            // Animated the raised cards to the completed pile
            float actionDelay = 0.05f;
            // Moves attack cards by position only to PostAttackDiscardAnchor, in reverse order.
            for (var i = 0; i < handCardCount; i++)
            {
                CardView cardView = GetCardView(pokerModel.AllAttackCards[i], false);
                
                if(cardView == null)
                {
                    continue;
                }

                cardView.SetDepth((i + 1) * 500 + 500);
                // Card 0 has the longest delay and every card takes the same time, so card 0 lands
                // last and carries the completion.
                CardView.TweenCompleteDelegate cardTweenComplete = i == 0 ? (CardView.TweenCompleteDelegate)this.OnFinalDiscardComplete : (CardView.TweenCompleteDelegate)this.OnDiscardComplete;
                // Delay is (count - (i + 1)) * 0.05. With three cards, i = 2 starts at once, i = 1
                // after 0.05 s and i = 0 after 0.1 s.
                cardView.MoveTo(PostAttackDiscardAnchor.position, iTween.EaseType.easeInSine, cardTweenComplete, cardOnOffTime, (handCardCount - (i + 1)) * actionDelay, false);
            }

        }

        /// <summary>
        /// Gets a CardView for the provided CardModel, can optionally request that the view be created if it does not exist
        /// </summary>
        /// <param name="cardModel"></param>
        /// <param name="createnew"></param>
        public CardView GetCardView(CardModel cardModel, bool createNew = false)
        {
            // A missing model returns null unless createNew is true. In that case a view is built
            // at the deck anchor and stored.
            if (!cardMap.ContainsKey(cardModel))
            {
                if (createNew)
                {
                    CreateCardView(cardModel);
                }
                else
                {
                    return null;
                }
            }

            return cardMap[cardModel];
        }

        public bool RevealJokers()
        {
            // Starts a fresh set of reveal actions. JokersRevealed is raised only when this set
            // drains.
            jokerRevealedFxActions.Clear();

            bool foundJoker = false;

            foreach (CardModel cardModel in pokerModel.Hand)
            {
                if (cardModel.Joker)
                {
                    // A joker in the hand is expected to already have a view, since createNew is
                    // false.
                    CardView cardView = GetCardView(cardModel, false);
                    // Re-runs Initialize with the card's existing model before the reveal effect
                    // plays.
                    RefreshCardView(cardView);

                    FXAction fxAction = cardView.FxActionController.PlayFXAction(cardView.transform, false, new PropertyList(), "Card/FXActions/CardJokerReveal/CardJokerReveal", null, true);
                    // Both the associated callback and Complete lead to the same handler. The
                    // handler unsubscribes both on its first call, so each action is counted once.
                    fxAction.AssociatedActionCallback += OnJokerRevealedFxActionComplete;
                    fxAction.Complete += OnJokerRevealedFxActionComplete;

                    jokerRevealedFxActions.Add(fxAction);

                    foundJoker = true;
                    // Jokers get the diamond heal here, because the deal and selection paths skip
                    // them.
                    ProcessPlayedCardSuitBonus(cardView, true);
                }
            }

            // JokersRevealed is raised only after an action completes, so a false result means no
            // event will follow.
            return foundJoker;
        }

        public void OnJokerRevealedFxActionComplete(FXAction fxAction)
        {
            fxAction.AssociatedActionCallback -= OnJokerRevealedFxActionComplete;
            fxAction.Complete -= OnJokerRevealedFxActionComplete;
            // Removing an action that is not in the list does nothing. The event fires only when
            // the list becomes empty.
            jokerRevealedFxActions.Remove(fxAction);
            if (this.jokerRevealedFxActions.Count == 0 && this.JokersRevealed != null)
            {
                this.JokersRevealed();
            }
        }

        /// <summary>
        /// Creates the card view and adds into the card map
        /// </summary>
        /// <param name="cardModel">The card model.</param>
        private void CreateCardView(CardModel cardModel)
        {
            // With a null model no view is created and nothing is added to the map.
            if (cardModel == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "CreateCardView, card model is null");
                return;
            }

            CardView cardView = CardView.Create(cardModel);

            cardView.MyTransform.parent = ActiveCardContainer;
            // New views start at the deck anchor's position, rotation and scale, so their first
            // tween comes from the deck.
            cardView.MyTransform.position = DeckAnchor.position;
            cardView.MyTransform.rotation = DeckAnchor.rotation;
            cardView.MyTransform.localScale = DeckAnchor.localScale;

            // Add to map (by model for easy access outside view)
            cardMap[cardModel] = cardView;

            // Add any additional controls required by the system
            AddDragDropListeners(cardView);
        }

        /// <summary>
        /// Gets the card views for cards currently in the hand
        /// </summary>
        public List<CardView> HandCardViews
        {
            get
            {
                // Returns the shared cardViews list, so the list returned by an earlier read
                // changes when this getter runs again. Cards without a view are left out.
                cardViews.Clear();
                CardModel.List cards = pokerModel.Hand;
                for (int i = 0; i < cards.Count; i++)
                {
                    CardView cardView = GetCardView(cards[i], false);
                    if (cardView != null)
                    {
                        cardViews.Add(cardView);
                    }
                }
                return cardViews;
            }
        }

        /// <summary>
        /// Refreshes the card view.
        /// </summary>
        /// <param name="cardView">The card view.</param>
        private void RefreshCardView(CardView cardView)
        {
            // Re-runs Initialize with the view's own model.
            cardView.Initialize(cardView.CardModel);
        }

        /// <summary>
        /// Raised when selection card tweened
        /// </summary>
        private void SelectCardTweened(CardView cardView)
        {

        }

        /// <summary>
        /// Raised when last selection card tweened
        /// </summary>
        private void OnLastSelectionCardTweened(CardView cardView)
        {
            // The arrival of the last selection card that is not held completes the reveal step.
            OnActionComplete();
        }

        /// <summary>
        /// Raised when last card tweened
        /// </summary>
        private void OnLastCardTweened(CardView cardView)
        {
            OnActionComplete();
        }

        /// <summary>
        /// Raises the action complete event
        /// </summary>
        private void OnActionComplete()
        {
            // The delegate is copied and cleared before it is invoked, so each subscription fires
            // once. A listener that subscribes during the callback waits for the next step.
            if (ActionComplete != null)
            {
                Action callback = ActionComplete;
                ActionComplete = null;
                callback();
            }
        }

        public Camera PokerCamera
        {
            get
            {
                // The child named "Camera" is looked up on first use and cached after that.
                if (pokerCamera == null)
                {
                    pokerCamera = transform.FindChild("Camera").GetComponent<Camera>();
                }
                return pokerCamera;
            }
        }

        /// <summary>
        /// Gets the anchors based on the card count
        /// </summary>
        /// <param name="cardCount">Card count</param>
        /// <returns></returns>
        private List<Transform> GetAnchors(int cardCount)
        {
            //If all cards are going to be played, then use the anchors without a bet
            if (cardCount == 2)
            {
                // Two-card layouts choose the set by chip count. Every other count chooses by the
                // current bet.
                if (pokerModel.ChipCount > 0)
                {
                    return HandAnchors.GetAnchors(cardCount);
                }
                else
                {
                    return HandAnchorsNoBet.GetAnchors(cardCount);
                }
            }
            else
            {
                // For example, three cards with a bet of 0 use HandAnchorsNoBet's three-card list.
                if (pokerModel.CurrentBet > 0)
                {
                    return HandAnchors.GetAnchors(cardCount);
                }
                else
                {
                    return HandAnchorsNoBet.GetAnchors(cardCount);
                }
            }
        }

        public CardDragTarget CardDragTarget
        {
            get
            {
                return this.cardDragTarget;
            }
        }

        /// <summary>
        /// Anchor lists per hand size, set in the inspector. AttackCardAnchors is read directly and
        /// is not part of the count lookup.
        /// </summary>
        [Serializable]
        public class HandAnchorContainer
        {
            public List<Transform> AttackCardAnchors = new List<Transform>();
            public List<Transform> FiveCardAnchors = new List<Transform>();
            public List<Transform> FourCardAnchors = new List<Transform>();
            public List<Transform> ThreeCardAnchors = new List<Transform>();
            public List<Transform> TwoCardAnchors = new List<Transform>();
            public List<Transform> OneCardAnchors = new List<Transform>();

            public HandAnchorContainer()
            {
                // Maps card counts 1 to 5 onto their lists. Any other count has no entry.
                this.anchorListMap = new Dictionary<int, List<Transform>>();
                this.anchorListMap[5] = this.FiveCardAnchors;
                this.anchorListMap[4] = this.FourCardAnchors;
                this.anchorListMap[3] = this.ThreeCardAnchors;
                this.anchorListMap[2] = this.TwoCardAnchors;
                this.anchorListMap[1] = this.OneCardAnchors;
            }

            public List<Transform> GetAnchors(int count)
            {
                // Counts outside 1 to 5 return null rather than an empty list.
                if (!anchorListMap.ContainsKey(count))
                    return null;

                return anchorListMap[count];
            }

            private Dictionary<int, List<Transform>> anchorListMap;
        }

        #endregion

    }
}
