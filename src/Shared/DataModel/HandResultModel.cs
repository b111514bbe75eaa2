/*
 * Holds the result of evaluating a hand: the full hand, the cards that formed the combination, and
 * the hand definition that supplies the multiplier.
 */
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	public class HandResultModel
	{
		public CardModel.List CardsInvolved;
		public CardModel.List Hand;
		public List<IntegerList> CardsInvolvedIndexBreakdown;

		PokerHandDef handDef;
		public float Multiplier
		{
			get
			{
				return handDef.Multiplier;
			}
        }

		public float MultiplierPercentageBonus
		{
			get
			{
                // The bonus as a fraction above 1; a multiplier of 1.5 gives 0.5. HandDef must be
                // set before this or Multiplier is read.
                return Multiplier - 1f;
            }
        }

        public PokerHandDef HandDef {
			get {
				return this.handDef;
			}
			set {
				this.handDef = value;
			}
		}

		public int Rank;
		/// <summary>
		/// Sums the numeric enum values of the involved cards' faces, so the score depends on how
		/// FaceValues numbers them.
		/// </summary>
		public int CardScore
		{
			get
			{
				int score = 0;
				for (int i = 0; i < CardsInvolved.Count; i++)
				{
					score += (int)CardsInvolved[i].FaceValue;
				}
				return score;
			}
		}
	}
}
