/*
 * The player's poker state in one battle. Init builds the deck from the company. Each hand starts
 * with PerformInitialDeal, which gathers and shuffles the whole deck and deals the first cards;
 * then each selection round deals selection cards, and SelectCard moves the chosen one into the
 * hand while the others leave the table, except a held card, which waits in its place for the next
 * round. DetermineHandResult ranks the hand through PokerManager, BuildHandAttack splits it into
 * the cards that attack (those of the poker hand) and the rest, and ApplyHandBonus raises the
 * attacking cards' ATK and RCV by the hand's multiplier, recorded under this model so the cleanup
 * can take it off again. Cards leaving the table wait in CardsToDiscard until the view has shown
 * them go. The chips: ChipCount is what the player owns (ChipCountChanged reports every change),
 * AdjustBet moves chips between the count and CurrentBet, and ResetBet ends the hand's bet.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Client.Test;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public class PokerModel
	{
		public const string LOG_CATEGORY = "Poker Model";

		/// <summary>
		/// A selection card kept for the next selection round: it is dealt again at the same place
		/// in the selection row.
		/// </summary>
		public class HeldCard
		{
			public readonly CardModel CardModel;
			public readonly int Index;
			public int RoundsLeft;

			public HeldCard(CardModel cardModel, int index, int roundsLeft)
			{
				CardModel = cardModel;
				Index = index;
				RoundsLeft = roundsLeft;
			}
		}

		public event Action<PokerModel> ChipCountChanged;

		private PokerDeckModel deck;
		private CardModel.List hand = new CardModel.List();
		private CardModel.List selectionCards = new CardModel.List();
		private CardModel.List cardsToDiscard = new CardModel.List();
		private CardModel.List allAttackCards = new CardModel.List();
		private CardModel.List nonAttackCards = new CardModel.List();
		private CardModel.List finalHand = new CardModel.List();
		private CardModel.List lastHand = new CardModel.List();
		private List<HeldCard> heldCards = new List<HeldCard>();
		private HandResultModel currentHandResult;

		private int chipCount;
		private int currentBet;
		private int lastBetAmount;

		public int CurrentRound;

		public PokerModel()
		{
		}

		public void Init(PlayerCompanyBattleModel playerCompanyBattleModel)
		{
			deck = new PokerDeckModel(playerCompanyBattleModel);
			chipCount = GameSettings.GetInt("Poker", "starting_chips", 0);
		}

		#region Dealing
		/// <summary>
		/// Starts a hand: every card goes back into the deck, the deck is shuffled and the first
		/// cards are dealt into the hand.
		/// </summary>
		public void PerformInitialDeal()
		{
			ClearAll();
			deck.Reset();
			hand.AddRange(deck.GetNCards(PokerManager.NUMBER_OF_INITIAL_CARDS));
		}

		/// <summary>
		/// Fills the selection row: held cards keep their places and new cards from the deck fill
		/// the others.
		/// </summary>
		public void PerformCardSelectionDeal()
		{
			CardModel.List keptCards = new CardModel.List();
			foreach (CardModel cardModel in selectionCards)
			{
				if (IsCardHeld(cardModel))
				{
					keptCards.Add(cardModel);
				}
			}

			CardModel.List newCards = deck.GetNCards(PokerManager.NUMBER_OF_SELECTION_CARDS - keptCards.Count);
			int nextNewCard = 0;

			selectionCards.Clear();
			for (int i = 0; i < PokerManager.NUMBER_OF_SELECTION_CARDS; i++)
			{
				HeldCard heldCard = FindHeldCardAt(i, keptCards);
				if (heldCard != null)
				{
					selectionCards.Add(heldCard.CardModel);
				}
				else if (nextNewCard < newCards.Count)
				{
					selectionCards.Add(newCards[nextNewCard++]);
				}
			}
		}

		/// <summary>
		/// Puts the chosen selection card into the hand at the given place; the other selection
		/// cards leave the table unless they are held.
		/// </summary>
		public void SelectCard(CardModel cardModel, int index)
		{
			selectionCards.Remove(cardModel);
			hand.Insert(Math.Min(Math.Max(index, 0), hand.Count), cardModel);

			for (int i = selectionCards.Count - 1; i >= 0; i--)
			{
				if (!IsCardHeld(selectionCards[i]))
				{
					selectionCards.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Orders the hand from the highest face value to the lowest.
		/// </summary>
		public void SortHand()
		{
			Core.ContainerUtils.InsertionSort<CardModel>(hand, PokerManager.SortHandOnFaceValue);
		}
		#endregion

		#region Holds
		public void HoldCard(CardModel cardModel)
		{
			if (IsCardHeld(cardModel))
			{
				return;
			}

			heldCards.Add(new HeldCard(cardModel, selectionCards.IndexOf(cardModel), 1));
		}

		public bool IsCardHeld(CardModel cardModel)
		{
			return GetHeldCard(cardModel) != null;
		}

		/// <summary>
		/// Returns null when the card is not held.
		/// </summary>
		public HeldCard GetHeldCard(CardModel cardModel)
		{
			foreach (HeldCard heldCard in heldCards)
			{
				if (ReferenceEquals(heldCard.CardModel, cardModel))
				{
					return heldCard;
				}
			}
			return null;
		}

		/// <summary>
		/// Counts a round off every hold; a hold with no rounds left is released, and its card is
		/// then an ordinary selection card.
		/// </summary>
		public void DecrementHoldCounters()
		{
			for (int i = heldCards.Count - 1; i >= 0; i--)
			{
				heldCards[i].RoundsLeft--;
				if (heldCards[i].RoundsLeft <= 0)
				{
					heldCards.RemoveAt(i);
				}
			}
		}

		public bool AreCardsHeld
		{
			get { return heldCards.Count > 0; }
		}

		private HeldCard FindHeldCardAt(int index, CardModel.List keptCards)
		{
			foreach (HeldCard heldCard in heldCards)
			{
				if (heldCard.Index == index && keptCards.Contains(heldCard.CardModel))
				{
					return heldCard;
				}
			}
			return null;
		}
		#endregion

		#region Discards
		/// <summary>
		/// The selection cards that are not held leave the table.
		/// </summary>
		public void DiscardSelection()
		{
			for (int i = selectionCards.Count - 1; i >= 0; i--)
			{
				if (!IsCardHeld(selectionCards[i]))
				{
					cardsToDiscard.Add(selectionCards[i]);
					selectionCards.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// The hand and the selection cards all leave the table, held ones included.
		/// </summary>
		public void DiscardAll()
		{
			cardsToDiscard.AddRange(hand);
			cardsToDiscard.AddRange(selectionCards);
			hand.Clear();
			selectionCards.Clear();
			heldCards.Clear();
		}

		/// <summary>
		/// The played hand leaves the table; it stays readable as LastHand.
		/// </summary>
		public void DiscardHand()
		{
			lastHand = new CardModel.List(hand);
			cardsToDiscard.AddRange(hand);
			hand.Clear();
		}

		/// <summary>
		/// Called once the view has shown the discarded cards go.
		/// </summary>
		public void ClearDiscards()
		{
			cardsToDiscard.Clear();
		}

		/// <summary>
		/// Empties the table and forgets the hand's result; LastHand and the chips are kept.
		/// </summary>
		public void ClearAll()
		{
			hand.Clear();
			selectionCards.Clear();
			cardsToDiscard.Clear();
			allAttackCards.Clear();
			nonAttackCards.Clear();
			finalHand.Clear();
			heldCards.Clear();
			currentHandResult = null;
			CurrentRound = 0;
		}
		#endregion

		#region Hand result
		public void DetermineHandResult()
		{
			currentHandResult = PokerManager.GetHandResults(hand);
			if (currentHandResult == null)
			{
				Logger.LogError(LOG_CATEGORY, "No poker hand matches the hand");
			}
		}

		/// <summary>
		/// The cards of the poker hand attack; the rest of the hand does not. The final hand shows
		/// the attacking cards first.
		/// </summary>
		public void BuildHandAttack()
		{
			allAttackCards.Clear();
			nonAttackCards.Clear();
			finalHand.Clear();

			if (currentHandResult != null && currentHandResult.CardsInvolved != null)
			{
				allAttackCards.AddRange(currentHandResult.CardsInvolved);
			}

			foreach (CardModel cardModel in hand)
			{
				if (!allAttackCards.Exists(attackCard => ReferenceEquals(attackCard, cardModel)))
				{
					nonAttackCards.Add(cardModel);
				}
			}

			finalHand.AddRange(allAttackCards);
			finalHand.AddRange(nonAttackCards);
		}

		/// <summary>
		/// Multiplies the ATK and RCV of the poker hand's cards by the hand's multiplier; a
		/// multiplier of 1.5 turns ATK 100 into 150.
		/// </summary>
		public void ApplyHandBonus()
		{
			if (currentHandResult == null || currentHandResult.CardsInvolved == null)
			{
				return;
			}

			float multiplier = currentHandResult.Multiplier;
			foreach (CardModel cardModel in currentHandResult.CardsInvolved)
			{
				BattleStat atk = cardModel.Stats["ATK"];
				atk.RecordValue(this, atk.GetValueWithoutDelta(this) * multiplier);

				BattleStat rcv = cardModel.Stats["RCV"];
				rcv.RecordValue(this, rcv.GetValueWithoutDelta(this) * multiplier);
			}
		}
		#endregion

		#region Bets
		/// <summary>
		/// Moves chips from the count into the bet, or back for a negative amount.
		/// </summary>
		public void AdjustBet(int amount)
		{
			lastBetAmount = currentBet;
			currentBet += amount;
			ChipCount -= amount;
		}

		/// <summary>
		/// Ends the hand's bet; the chips bet stay spent, and a won bet is paid into ChipCount.
		/// </summary>
		public void ResetBet()
		{
			lastBetAmount = currentBet;
			currentBet = 0;
		}

		public int ChipCount
		{
			get { return chipCount; }
			set
			{
				chipCount = value;
				if (ChipCountChanged != null)
				{
					ChipCountChanged(this);
				}
			}
		}

		public int CurrentBet
		{
			get { return currentBet; }
		}

		/// <summary>
		/// The bet before its last change.
		/// </summary>
		public int LastBetAmount
		{
			get { return lastBetAmount; }
		}

		/// <summary>
		/// How much one step of the bet buttons adds or takes away.
		/// </summary>
		public int BetAmount
		{
			get { return GameSettings.GetInt("Poker", "bet_amount", 10); }
		}

		public int MaxBet
		{
			get { return GameSettings.GetInt("Poker", "max_bet", 100); }
		}
		#endregion

		#region Properties
		public PokerDeckModel Deck
		{
			get { return deck; }
		}

		public TestHand TestHand
		{
			set { deck.TestHand = value; }
		}

		public CardModel.List Hand
		{
			get { return hand; }
		}

		public CardModel.List SelectionCards
		{
			get { return selectionCards; }
		}

		public CardModel.List CardsToDiscard
		{
			get { return cardsToDiscard; }
		}

		public CardModel.List AllAttackCards
		{
			get { return allAttackCards; }
		}

		public CardModel.List NonAttackCards
		{
			get { return nonAttackCards; }
		}

		public CardModel.List FinalHand
		{
			get { return finalHand; }
		}

		/// <summary>
		/// The hand last discarded by DiscardHand.
		/// </summary>
		public CardModel.List LastHand
		{
			get { return lastHand; }
		}

		public HandResultModel CurrentHandResult
		{
			get { return currentHandResult; }
		}

		/// <summary>
		/// Every joker of the deck, dealt or not.
		/// </summary>
		public CardModel.List JokersInDeck
		{
			get
			{
				CardModel.List jokers = deck.JokersInDeck;
				jokers.AddRange(deck.JokersInUsedCards);
				return jokers;
			}
		}

		public CardModel.List JokersInHand
		{
			get { return new CardModel.List(hand.FindAll(card => card.Joker)); }
		}
		#endregion
	}
}
