/*
 * Builds a deck of unit-backed cards from a company battle model and deals from it. Dealt cards
 * move from the deck to usedCards and come back through ReturnCard or Reset, so the two lists
 * together hold the whole set exposed by CardModels. Dealing honours a forced-order queue first,
 * and a valid test hand is placed at fixed and random positions after every shuffle. Only one
 * joker can reach a hand: drawing one moves every remaining joker out of the deck, and any extra
 * joker in the hand is swapped for the next card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Poker.Client.Test;
using UnityEngine;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public class PokerDeckModel
	{
		const string LOG_CATEGORY = "Poker Deck Model";
		CardModel.List deck;
		
		CardModel.List usedCards;

		TestHand testHand;

		/// <summary>
		/// Queue consumed from the front by GetNCards; each entry is used up once, whether or not
		/// its card is still in the deck.
		/// </summary>
		List<CardIdentifier> forcedOrder = new List<CardIdentifier>();

		/// <summary>
		/// Setting a test hand reshuffles at once, so the arranged cards are in place for the next
		/// deal.
		/// </summary>
		public TestHand TestHand
		{
			set
			{
				testHand = value;
				Shuffle();
			}
		}

        public CardModel.List JokersInDeck
        {
            get
            {
                // Selects cards by the Joker flag, not by face value.
                var cards = deck.Where((card) => { bool isJoker = true; return card.Joker == isJoker; });
                return new CardModel.List(cards.ToList());
            }
        }

        public CardModel.List JokersInUsedCards
        {
            get
            {
                var cards = usedCards.Where((card) => { bool isJoker = true; return card.Joker == isJoker; } );
                return new CardModel.List(cards.ToList());
            }
        }

		/// <summary>
		/// A fresh list on each call, so changing it does not change the deck.
		/// </summary>
		public CardModel.List CardModels
		{
			get
			{
				var allCards = new CardModel.List();
				allCards.AddRange(deck);
				allCards.AddRange(usedCards);

				return allCards;
			}
		}

		public List<CardIdentifier> ForcedOrder
		{
			get
			{
				return forcedOrder;
			}
			set
			{
				forcedOrder = value;
			}
		}

		public PokerDeckModel(PlayerCompanyBattleModel playerCompanyBattleModel)
		{
			deck = new CardModel.List();
			int jokerCount = 0;
			// jokerCount rises each time the Joker face comes up, so only its first occurrence, in
			// the first suit, makes a card. Faces with no unit in the company are skipped, so the
			// deck size depends on the company.
			foreach (Suits suit in EnumUtils.GetValues<Suits>())
			{
				foreach (FaceValues faceValue in EnumUtils.GetValues<FaceValues>())
				{
					if (faceValue == FaceValues.Joker)
					{
						jokerCount++;
					}
					if (faceValue != FaceValues.Joker || (faceValue == FaceValues.Joker && jokerCount == 1))
					{
						var unitModel = playerCompanyBattleModel.GetPlayerBattleUnitModel(faceValue);

						if (unitModel == null) {
							continue;
						}

						var cardModel = new CardModel(suit, faceValue, unitModel);
						cardModel.Init ();
						deck.Add(cardModel);
					}

				}
			}
			usedCards = new CardModel.List();

			Shuffle();
		}

		public CardModel.List GetNCards(int n)
		{
			// n is clamped to the deck size and logged; asking for 5 with 3 left deals 3.
			if (n > deck.Count)
			{
				n = deck.Count;
				Logger.Log ("Trying to get more cards from the deck than are currently in the deck.");
			}

			// Each forced card still in the deck is moved to the top, so the last one processed
			// ends up first: forcing A then B leaves B, A on top.
			if(forcedOrder.Count > 0)
			{
				for(int i = 0; i < n; i++)
				{
					if(forcedOrder.Count == 0)
					{
						break;
					}

					var cardRef = forcedOrder[0];
					forcedOrder.RemoveAt(0);

					CardModel foundCardModel = FindCardModel(cardRef);

					if(foundCardModel != null)
					{
						deck.Remove(foundCardModel);
						deck.Insert(0, foundCardModel);

					}
				}
			}

			CardModel.List hand = deck.GetRange(0, n);

			CardModel.List jokerList = new CardModel.List();

			foreach(CardModel checkJoker in hand)
			{
				if(checkJoker.Joker)
				{
					jokerList.Add(checkJoker);
				}
			}
            
			deck.RemoveRange(0, n);


			// Once a hand holds a joker, every joker still in the deck is moved to usedCards so no
			// later deal can draw one.
			if(jokerList.Count > 0)
			{
				var jokersInDeck = JokersInDeck;
				foreach (var joker in jokersInDeck) {
					deck.Remove (joker);
					usedCards.Add (joker);
				}

				// Only the first joker stays in the hand; each extra one goes to usedCards and is
				// replaced by the top card, which needs the deck to be non-empty.
				if (jokerList.Count > 1) {
					for (int i = 1; i < jokerList.Count; i++) {
						hand.Remove (jokerList [i]);
						usedCards.Add (jokerList [i]);

						CardModel newCard = deck [0];
						deck.RemoveAt (0);
						hand.Add (newCard);
					}
				}
			}

			usedCards.AddRange(hand);
			return hand;
		}

		/// <summary>
		/// Contains relies on CardModel.Equals, so a card with the same suit and face already in
		/// the deck blocks the insert.
		/// </summary>
		public void ReturnCard(CardModel cardModel)
		{
			//Adding it back to the deck at the start is an easy way to avoid errors
			if(!deck.Contains(cardModel))
			{
				deck.Insert(0, cardModel);
			}
			if(usedCards.Contains(cardModel))
			{
				usedCards.Remove(cardModel);
			}
		}

		public void Reset()
		{
			// Puts every dealt card back into the deck before shuffling.
			deck.AddRange(usedCards);
			usedCards.Clear();
			Shuffle();
		}

		void Shuffle()
		{
			// The comparer answers at random, so the order differs on every call.
			deck.Sort(ShuffleSortMethod);

			// Test cards are pulled out and reinserted: the first two go on top and the rest go to
			// random positions in 2 to 3, 5 to 6 and 8 to 9, since Unity's integer Random.Range
			// excludes its maximum. At least five test cards must be found in the deck.
			if(testHand != null && testHand.IsValid == true)
			{
				var testHandModels = new CardModel.List();

				for(int i = 0; i < testHand.Hand.Length; i++)
				{
					int indexOf;
					if(testHand.Hand[i].FaceValue == FaceValues.Joker)
					{
						// Jokers are found by face value, because Equals would also require the
						// suit to match.
						indexOf = FindJokerIndex();
					}
					else
					{
						// Matches by suit and face through CardModel.Equals.
						indexOf = deck.IndexOf(testHand.Hand[i]);
					}

					if(indexOf != -1)
					{
						var removeThis = deck[indexOf];
						deck.RemoveAt(indexOf);
						testHandModels.Add(removeThis);
					}
				}

				deck.Insert(0, testHandModels[0]);
				deck.Insert(1, testHandModels[1]);
				deck.Insert(UnityEngine.Random.Range(2,4), testHandModels[2]);
				deck.Insert(UnityEngine.Random.Range(5,7), testHandModels[3]);
				deck.Insert(UnityEngine.Random.Range(8,10), testHandModels[4]);
			}
		}

		int FindJokerIndex()
		{
			for (int i = 0; i < deck.Count; i++)
			{
				if (deck[i].FaceValue ==  FaceValues.Joker)
				{
					return i;
				}
			}
			return -1;
		}

        /// <summary>
        /// Searches only the deck, not usedCards, and returns null when no card matches.
        /// </summary>
        public CardModel FindCardModel(CardIdentifier cardIdentifier) {
			var cardModels = deck.Where(card => card.Suit == cardIdentifier.Suit && card.FaceValue == cardIdentifier.FaceValue);
			var cardModel = cardModels.ToList ().FirstOrDefault ();

			return cardModel;
		}

		public void SortCardsToTop(List<CardIdentifier> cardIdentifiers)
		{
			// Reverses the caller's list in place. Moving each card to the top in reverse order
			// leaves them in the given order, so A, B, C ends up on top as A, B, C.
			cardIdentifiers.Reverse();

			foreach(var cardIdentifier in cardIdentifiers)
			{
				var cardModel = FindCardModel(cardIdentifier);
				//If the card model is null the forced card order lists will end up pointing to the first card in the deck
				if (cardModel == null) {
					continue;
				}
				deck.Remove(cardModel);
				deck.Insert(0, cardModel);
			}
		}

		/// <summary>
		/// A card compares equal to itself (.NET's sort stops its scans on that); any two cards
		/// compare at random.
		/// </summary>
		int ShuffleSortMethod(CardModel c0, CardModel c1)
		{
			return c0 == c1 ? 0 : UnityEngine.Random.value > 0.5f ? -1 : 1;
		}

	}
}
