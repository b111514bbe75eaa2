/*
 * Loads ranked hand definitions from a JSON text asset into a shared static list. It then
 * classifies a hand of cards by testing those definitions in rank order and returning the first
 * that matches. DeserializeData must run before GetHandResults; with an empty list every lookup
 * returns null. TestHand dispatches on each definition's TestId to the public helpers HasNOfAKind,
 * HasNCardFlush and HasNStraight, which group or sort the cards and report the matching ones
 * through out parameters. A wild joker is resolved by giving it every suit and face value in turn,
 * testing every definition for each, and leaving it set to the best result found.
 */
using Poker.Shared.DataModel;
using Core;
using System;
using System.Collections.Generic;

namespace Poker.Shared.Managers
{
    public static class PokerManager
    {
        public const int MAX_VISIBLE_CARDS = 7;         // The max number of card 'slots' in the UI
        /// <summary>
        /// This literal equals NUMBER_OF_INITIAL_CARDS plus NUMBER_OF_SELECTION_CARDS times
        /// NUMBER_OF_SELECTION_ROUNDS (2 + 3 × 3 = 11), but it is not computed from them, so
        /// changing those constants does not update it.
        /// </summary>
        public const int TOTAL_CARDS_USED_PER_HAND = 11;
        public const int NUMBER_OF_INITIAL_CARDS = 2;
        public const int NUMBER_OF_SELECTION_CARDS = 3;
        public const int NUMBER_OF_SELECTION_ROUNDS = 3;
        private const string LOG_CATEGORY = "Poker Manager";

        /// <summary>
        /// Shared by every caller and refilled by DeserializeData. After loading it is sorted by
        /// ascending Rank, so an earlier entry has a lower Rank number and is the stronger hand.
        /// </summary>
        private static List<PokerHandDef> pokerHands = new List<PokerHandDef>();

        public static void DeserializeData (UnityEngine.Object data)
        {
            // Clearing first means a second load replaces the rules instead of appending to them.
            // If either error return below is taken, the list stays empty.
            Dispose(); // We want to start off with a clean slate

            UnityEngine.TextAsset textAsset = data as UnityEngine.TextAsset;
            if (textAsset == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "Unable to locate poker rules JSON");
                return;
            }

            JSONObject json = new JSONObject(textAsset.text);
            // The rules are expected under a top-level "Hands" array; each element is handed to
            // PokerHandDef.Deserialize.
            JSONObject handsJson = json["Hands"];
            if (handsJson == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "No hand definitions located");
                return;
            }

            // Deserialize each of the hands
            foreach (JSONObject handJson in handsJson.list)
            {
                PokerHandDef handDef = PokerHandDef.Deserialize(handJson);
                // Definitions that fail to deserialize are skipped, so a bad entry drops that hand
                // instead of aborting the whole load.
                if (handDef != null)
                {
                    pokerHands.Add(handDef);
                    Core.Logger.Log(LOG_CATEGORY, handDef.ToString());
                }
            }

            // Sort the hands based off rank
            pokerHands.Sort(HandSort);
        }

        /// <summary>
        /// Ascending order by Rank: a Rank of 1 sorts before a Rank of 5. Both GetHandResults paths
        /// depend on this order, treating the lower Rank number as the better hand.
        /// </summary>
        private static int HandSort(PokerHandDef a, PokerHandDef b)
        {
            return a.Rank < b.Rank ? -1 : a.Rank == b.Rank ? 0 : 1;
        }

        /// <summary>
        /// Checks to see if the given hand is valid
        /// </summary>
        /// <param name="hand">The hand to test</param>
        /// <returns>True if the hand is valid, otherwise false</returns>
        public static bool AssertHand(CardModel.List hand)
        {
            if (hand == null)
            {
                Core.Logger.LogError(LOG_CATEGORY, "hand is null");
                return false;
            }

            if (hand.Count == 0)
            {
                Core.Logger.LogError(LOG_CATEGORY, "hand is empty");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The hand must not be null, because the joker scan below enumerates it directly. Returns
        /// null when no loaded definition matches, for example when no rules were loaded.
        /// </summary>
        public static HandResultModel GetHandResults (CardModel.List hand)
        {
            HandResultModel result = null;

            // JOKER deals with finding the highest rated POKER hand, so we need to deal with a joker if
            // it's in the hand provided by going through the test on every face value and suit, and just finding
            // the highest one
            CardModel joker = null;
            // Only the first joker found is treated as wild; the loop breaks there, so any further
            // jokers in the hand are tested with their face values unchanged.
            foreach (CardModel card in hand)
            {
                if (card.Joker == true)
                {
                    joker = card;
                    break;
                }
            }
            if (joker != null)
            {
                // Keep a record of current card state
                joker.StoreCardState();
                HandResultModel highestRatedResult = null;
                // Starts above any plausible Rank, so the first matching definition always
                // replaces it. The lower Rank number wins from then on.
                int highestHandRank = 100000000;
                int highestScore = 0;
                Suits highestRatedJokerSuit = Suits.Clubs;
                FaceValues highestRatedJokerFaceValue = FaceValues.Two;

                foreach (Suits eachSuit in Core.EnumUtils.GetValues<Suits>())
                {
                    foreach (FaceValues eachFaceValue in Core.EnumUtils.GetValues<FaceValues>())
                    {
                        // Skipping Joker means the wild card is always tested as a real card, once
                        // for each suit and face value pair.
                        if (eachFaceValue == FaceValues.Joker)
                            continue;

                        joker.FaceValue = eachFaceValue;
                        joker.Suit = eachSuit;
                        // Unlike the no-joker path, every definition is tested for each joker
                        // value, because a weaker definition may match first for one value while
                        // another value matches a stronger one. For example, if the joker as a
                        // King gives a Rank 4 hand and as a Seven gives a Rank 2 hand, the Seven
                        // is kept.
                        foreach (PokerHandDef eachHand in pokerHands)
                        {
                            HandResultModel eachResult = TestHand(eachHand, hand);
                            // TestHand returns null when a definition does not match, so only real
                            // matches are compared.
                            if (eachResult != null && eachResult.CardsInvolved.Count > 0)
                            {
                                int eachScore = eachResult.CardScore;
                                // The score comparison is strict. When two joker values give the
                                // same Rank and the same score, the one tried first is kept.
                                if (eachHand.Rank < highestHandRank || (eachHand.Rank == highestHandRank && eachScore > highestScore)) // Need to check based off score also in case two hands of the same rank are discovered (i.e. with the jokers card being different)
                                {
                                    highestHandRank = eachHand.Rank;
                                    highestRatedResult = eachResult;
                                    highestRatedJokerSuit = eachSuit;
                                    highestRatedJokerFaceValue = eachFaceValue;
                                    highestScore = eachScore;
                                }
                            }
                        }
                    }
                }

                // Apply the best joker value
                joker.FaceValue = highestRatedJokerFaceValue;
                // The best result holds references to the same CardModel objects as the hand,
                // including the joker. Writing the winning suit and face value back here makes
                // those cards show the values that were scored, not the last values tried in the
                // loop.
                joker.Suit = highestRatedJokerSuit;
                // Still null if no definition matched for any joker value.
                return highestRatedResult;
            }

            // Go through each poker hand from highest to lowest rank and stop at the first one
            // found
            foreach (PokerHandDef eachHand in pokerHands)
            {
                // Because the list is sorted by ascending Rank, the first match is the strongest
                // hand, so the search can stop there.
                HandResultModel eachResult = TestHand(eachHand, hand);
                if (eachResult != null)
                {
                    return eachResult;
                }
            }

            // Should never reach here!
            return null;
        }

        /// <summary>
        /// Builds a result for one definition and returns it only on a match; it returns null on no
        /// match or an unrecognised TestId. CardsInvolvedIndexBreakdown groups positions within
        /// CardsInvolved: a full house gives {0,1,2} for the triple and {3,4} for the pair.
        /// </summary>
        private static HandResultModel TestHand (PokerHandDef handDef, CardModel.List hand)
        {
            HandResultModel handResult = new HandResultModel();
            handResult.Hand = hand;
            handResult.HandDef = handDef;

            Suits flushSuit;
            switch (handDef.TestId)
            {
                case "five_of_a_kind":
                    FaceValues faceValue;
                    CardModel.List cardsInvolved;
                    // HasNOfAKind needs exactly n cards of one value, so here five cards of the
                    // same face value.
                    if (HasNOfAKind(hand, 5, null, null, out faceValue, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2, 3, 4 } };
                        return handResult;
                    }
                    break;
                case "royal_flush":
                    // The conditions are checked separately over the whole hand: a flush of
                    // exactly five in one suit, a five-card straight, an Ace as the highest card
                    // and a King present. The straight test's out parameter overwrites the flush
                    // cards, so CardsInvolved ends up holding the straight's cards.
                    if (HasNCardFlush(hand, 5, out flushSuit, out cardsInvolved) && HasNStraight(hand, 5, null, out cardsInvolved) && HighestFaceValueCard(hand).FaceValue == FaceValues.Ace && HandContains(hand, FaceValues.King))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2, 3, 4 } };
                        return handResult;
                    }
                    break;
                case "straight_flush":
                    // As with royal_flush, the flush and straight are tested independently, and
                    // the reported cards are the straight's.
                    if (HasNCardFlush(hand, 5, out flushSuit, out cardsInvolved) && HasNStraight(hand, 5, null, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2, 3, 4 } };
                        return handResult;
                    }
                    break;
                case "four_of_a_kind":
                    if (HasNOfAKind(hand, 4, null, null, out faceValue, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2, 3 } };
                        return handResult;
                    }
                    break;
                case "full_house":
                    CardModel.List cardsInvolved2;
                    // Both tests need exact counts, so the triple can never satisfy the pair test,
                    // and the two groups always have different values. For 8,8,8,4,4 the triple is
                    // the three 8s and the pair is the two 4s.
                    if (HasNOfAKind(hand, 3, null, null, out faceValue, out cardsInvolved) && HasNOfAKind(hand, 2, null, null, out faceValue, out cardsInvolved2))
                    {
                        // Combine cards
                        cardsInvolved.AddRange(cardsInvolved2);
                        // The triple comes first and the pair after it, matching the {0,1,2},{3,4}
                        // breakdown.
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2 }, new IntegerList() { 3, 4 } };
                        return handResult;
                    }
                    break;
                case "flush":
                    if (HasNCardFlush(hand, 5, out flushSuit, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2, 3, 4 } };
                        return handResult;
                    }
                    break;
                case "straight":
                    if (HasNStraight(hand, 5, null, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2, 3, 4 } };
                        return handResult;
                    }
                    break;
                case "straight_house":
                    // The pair's cards are passed as the ignore list, so the three-card straight
                    // must come from the other cards. For 5,5,6,7,8 the pair is the 5s and the
                    // straight is 8,7,6.
                    if (HasNOfAKind(hand, 2, null, null, out faceValue, out cardsInvolved) && HasNStraight(hand, 3, cardsInvolved, out cardsInvolved2))
                    {
                        // Combine cards
                        cardsInvolved2.AddRange(cardsInvolved);
                        // The straight cards are placed before the pair to match the {0,1,2},{3,4}
                        // breakdown.
                        handResult.CardsInvolved = cardsInvolved2;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2 }, new IntegerList() { 3, 4 } };
                        return handResult;
                    }
                    break;
                case "four_card_flush":
                    if (HasNCardFlush(hand, 4, out flushSuit, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2, 3 } };
                        return handResult;
                    }
                    break;
                case "four_card_straight":
                    if (HasNStraight(hand, 4, null, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2, 3 } };
                        return handResult;
                    }
                    break;
                case "three_of_a_kind":
                    if (HasNOfAKind(hand, 3, null, null, out faceValue, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2 } };
                        return handResult;
                    }
                    break;
                case "two_pair":
                    if (HasNOfAKind(hand, 2, null, null, out faceValue, out cardsInvolved))
                    {
                        // The ignore list is built before the call, so it holds the first pair's
                        // value. The second search then finds a different pair, and only after
                        // that is faceValue overwritten.
                        if (HasNOfAKind(hand, 2, new List<FaceValues>() { faceValue }, null, out faceValue, out cardsInvolved2))
                        {
                            // Combine cards
                            cardsInvolved.AddRange(cardsInvolved2);
                            handResult.CardsInvolved = cardsInvolved;
                            handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1 }, new IntegerList() { 2, 3 } };
                            return handResult;
                        }
                    }
                    break;
                case "three_card_straight":
                    if (HasNStraight(hand, 3, null, out cardsInvolved))
                    {
                        handResult.CardsInvolved = cardsInvolved;
                        handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1, 2 } };
                        return handResult;
                    }
                    break;
                case "jacks_or_better":
                    if (HasNOfAKind(hand, 2, null, null, out faceValue, out cardsInvolved))
                    {
                        // This works because FaceValues compares in card order: the straight logic
                        // treats adjacent ranks as consecutive enum values, with Ace at the top.
                        // Only the value of the pair that HasNOfAKind reports is compared.
                        if (faceValue >= FaceValues.Jack)
                        {
                            handResult.CardsInvolved = cardsInvolved;
                            handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1 } };
                            return handResult;
                        }
                    }
                    break;
                case "10s_or_worse":
                    if (HasNOfAKind(hand, 2, null, null, out faceValue, out cardsInvolved))
                    {
                        // Together with jacks_or_better this covers a pair of any face value,
                        // since no value lies between Ten and Jack.
                        if (faceValue <= FaceValues.Ten)
                        {
                            handResult.CardsInvolved = cardsInvolved;
                            handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0, 1 } };
                            return handResult;
                        }
                    }
                    break;
                case "high_card":
                    // The first card among equal highest values is used, because
                    // HighestFaceValueCard only replaces on a strictly higher value.
                    CardModel highestCard = HighestFaceValueCard(hand);
                    handResult.CardsInvolved = new CardModel.List() { highestCard };
                    handResult.CardsInvolvedIndexBreakdown = new List<IntegerList>() { new IntegerList() { 0 } };

                    // Since we need to modify the highestcard achievment string with the value of the card,
                    // we need to handle replacements here then pass this to the result
                    handResult.HandDef.FriendlyStringReplacements = new StringList() { Localization.Get(highestCard.FaceValue.ToString().ToLower()) };
                    // The replacement list was written to the shared PokerHandDef, not to this
                    // result. It stays on the definition until the next high_card test overwrites
                    // it.
                    return handResult;
            }

            // Reached on no match and for any TestId not listed above.
            return null;
        }

        /// <summary>
        /// Groups the cards by suit and succeeds only when some suit holds exactly n cards. With
        /// six hearts, a test with n of 5 does not match on hearts. On failure, flushSuit is set to
        /// Clubs only because out parameters must be assigned; the value means nothing.
        /// </summary>
        public static bool HasNCardFlush (CardModel.List hand, int n, out Suits flushSuit, out CardModel.List cardsInvolved)
        {
            if (!AssertHand(hand))
            {
                flushSuit = Suits.Clubs;
                cardsInvolved = null;
                return false;
            }

            Dictionary<Suits, CardModel.List> suitGroups = new Dictionary<Suits, CardModel.List>();
            foreach (CardModel card in hand)
            {
                if (!suitGroups.ContainsKey(card.Suit))
                {
                    suitGroups.Add(card.Suit, new CardModel.List() { card });
                }
                else
                {
                    suitGroups[card.Suit].Add(card);
                }
            }

            // When more than one suit has exactly n cards, the one returned is the first in
            // dictionary enumeration order.
            foreach (Suits key in suitGroups.Keys)
            {
                if (suitGroups[key].Count == n)
                {
                    flushSuit = key;
                    cardsInvolved = suitGroups[key];
                    return true;
                }
            }

            flushSuit = Suits.Clubs;
            cardsInvolved = null;
            return false;
        }
        

        /// <summary>
        /// Works on a copy with the ignored cards removed and duplicate values dropped. It first
        /// looks for a run with Aces high, then retries with Aces sorted last so that an Ace can
        /// follow a Two.
        /// </summary>
        public static bool HasNStraight (CardModel.List hand, int n, CardModel.List ignoreList, out CardModel.List cardsInvolved)
        {
            if (!AssertHand(hand))
            {
                cardsInvolved = null;
                return false;
            }
            
            // Copying keeps the sorting and removals below from reordering or shrinking the
            // caller's hand.
            CardModel.List uniqueCards = new CardModel.List(hand);
            if (ignoreList != null)
            {
                foreach (CardModel eachCard in ignoreList)
                {
                    uniqueCards.Remove(eachCard);
                }
            }

            // Too few cards remain for a run of n, so there is no need to sort.
            if (uniqueCards.Count < n)
            {
                cardsInvolved = null;
                return false;
            }

            // Sort based off values
            Core.ContainerUtils.InsertionSort<CardModel>(uniqueCards, SortHandOnFaceValue);

            // Remove dupes
            CardModel.List updatedUniqueCards = new CardModel.List();
            // After sorting from high to low, only the first card of each face value is kept. For
            // example, 9,9,8 becomes 9,8, because a repeated value would break the run check.
            Dictionary<FaceValues, bool> uniqueValues = new Dictionary<FaceValues, bool>();
            foreach (CardModel eachCard in uniqueCards)
            {
                if (!uniqueValues.ContainsKey(eachCard.FaceValue))
                {
                    updatedUniqueCards.Add(eachCard);
                    uniqueValues.Add(eachCard.FaceValue, true);
                }
            }
            // Dropping duplicates can leave fewer than n distinct values, for example 7,7,7,6 with
            // n of 3.
            if (updatedUniqueCards.Count < n)
            {
                cardsInvolved = null;
                return false;
            }

            // With the values in descending order, this finds runs that use the Ace as the high
            // card.
            if (HasNStraightFromUniqueHand(updatedUniqueCards, n, out cardsInvolved))
            {
                return true;
            }

            // Need to handle the a special case for when the card order is Ace - 5, 4, 3. 
            // Sort the hand in reverse order (essentially having the Ace count for ace - 1), then sort the unique cards
            Core.ContainerUtils.InsertionSort<CardModel>(updatedUniqueCards, SortHandOnFaceValueAcesLow);
            // Re-sorting with Aces last lets A,5,4,3,2 become 5,4,3,2,A. The Ace then extends the
            // run after the Two, and the five cards match.
            cardsInvolved = null;
            return HasNStraightFromUniqueHand(updatedUniqueCards, n, out cardsInvolved);
        }

        /// <summary>
        /// Expects a non-empty list in descending order with no repeated values; index 0 is read
        /// without a check. A run ended by a gap is accepted if it has at least n cards, even if it
        /// has more, while the run still open at the end of the list must have exactly n cards.
        /// </summary>
        private static bool HasNStraightFromUniqueHand (CardModel.List uniqueCards, int n, out CardModel.List cardsInvolved)
        {
            cardsInvolved = new CardModel.List();
            cardsInvolved.Add(uniqueCards[0]);

            for (int i = cardsInvolved.Count; i < uniqueCards.Count; i++) 
            {
                // FaceValue + 1 relies on adjacent ranks being consecutive enum values, so a 9
                // followed by an 8 continues the run.
                if (uniqueCards[i-1].FaceValue != uniqueCards[i].FaceValue + 1) // We want to find cards that descend from one another in value
                {
                    // A Two followed by an Ace only happens in the Aces-last order, where it is
                    // treated as continuing the run down to Ace-low.
                    if (!(uniqueCards[i-1].FaceValue == FaceValues.Two && uniqueCards[i].FaceValue == FaceValues.Ace)) // Dealing with special case in which we want to handle 2, ace difference as well
                    {
                        if (cardsInvolved.Count >= n) 
                        {
                            return true;
                        }
                        
                        // A gap starts a new run at the current card, which is added just below.
                        cardsInvolved.Clear();
                    }
                }

                cardsInvolved.Add(uniqueCards[i]);
            }

            // Ensure we've found the right number of cards
            return cardsInvolved.Count == n;
        }

        /// <summary>
        /// Groups the cards by face value, skipping ignored values and ignored cards, and succeeds
        /// only when some group holds exactly n cards. So three 8s do not count as a pair. The
        /// group returned is the first in dictionary enumeration order. On failure, faceValue is
        /// Two (or Ace for a null or empty hand) and carries no meaning.
        /// </summary>
        public static bool HasNOfAKind (CardModel.List hand, int n, List<FaceValues> valueIgnoreList, CardModel.List cardIgnoreList, out FaceValues faceValue, out CardModel.List cardsInvolved)
        {
            if (!AssertHand(hand))
            {
                faceValue = FaceValues.Ace;
                cardsInvolved = null;
                return false;
            }

            faceValue = FaceValues.Two;
            Dictionary<FaceValues, CardModel.List> faceValueGroups = new Dictionary<FaceValues, CardModel.List>();
            foreach (CardModel card in hand)
            {
                if (valueIgnoreList != null && valueIgnoreList.Contains(card.FaceValue))
                    continue;
                if (cardIgnoreList != null && cardIgnoreList.Contains(card))
                    continue;
            
                if (!faceValueGroups.ContainsKey(card.FaceValue))
                {
                    faceValueGroups.Add(card.FaceValue, new CardModel.List() { card });
                }
                else
                {
                    faceValueGroups[card.FaceValue].Add(card);
                }
            }
            
            foreach (FaceValues key in faceValueGroups.Keys)
            {
                if (faceValueGroups[key].Count == n)
                {
                    faceValue = key;
                    cardsInvolved = faceValueGroups[key];
                    return true;
                }
            }

            cardsInvolved = null;
            return false;
        }
        

        /// <summary>
        /// Returns null for a null or empty hand. Among cards with equal face values, the earliest
        /// one in the hand is kept.
        /// </summary>
        public static CardModel HighestFaceValueCard (CardModel.List hand)
        {
            if (!AssertHand(hand))
            {
                return null;
            }

            CardModel highestCard = hand[0];
            foreach (CardModel card in hand)
            {
                if (card.FaceValue > highestCard.FaceValue)
                {
                    highestCard = card;
                }
            }

            return highestCard;
        }
        
        /// <summary>
        /// Unlike the other helpers this skips AssertHand: an empty hand just returns false, and it
        /// expects the hand not to be null.
        /// </summary>
        public static bool HandContains (CardModel.List hand, FaceValues faceValue)
        {
            foreach (CardModel eachCard in hand)
            {
                if (eachCard.FaceValue == faceValue)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Comparison for a high-to-low order: a King compared with a Two returns -1, so the King
        /// sorts first.
        /// </summary>
        public static int SortHandOnFaceValue (CardModel a, CardModel b)
        {
            return a.FaceValue > b.FaceValue ? -1 : a.FaceValue == b.FaceValue ? 0 : 1;
        }

        /// <summary>
        /// Puts every Ace after all other cards and orders the rest high to low, which is what the
        /// Ace-low straight retry needs.
        /// </summary>
        public static int SortHandOnFaceValueAcesLow (CardModel a, CardModel b)
        {
            if (a.FaceValue == FaceValues.Ace && b.FaceValue != FaceValues.Ace)
                return 1; 
            if (a.FaceValue != FaceValues.Ace && b.FaceValue == FaceValues.Ace)
                return -1;

            return SortHandOnFaceValue(a, b);
        }

        /// <summary>
        /// The localization key is "face_value_" plus the lowercase enum name. The high_card
        /// replacement in TestHand looks up the bare lowercase name instead.
        /// </summary>
        public static string GetFaceValueString (FaceValues faceValue)
        {
            return Localization.Get("face_value_" + faceValue.ToString().ToLower());
        }

        /// <summary>
        /// Empties the shared rule list. Until DeserializeData runs again, GetHandResults returns
        /// null.
        /// </summary>
        public static void Dispose ()
        {
            pokerHands.Clear();
        }
    }
}
