/*
 * Holds a five-card hand and reports whether it may replace the deal. The override flag must be
 * on, the array must hold exactly five cards, and no two cards may be equal.
 */
namespace Poker.Client.Test
{
    using UnityEngine;
    using Poker.Shared.DataModel;

    public class TestHand : MonoBehaviour
    {
        public bool OverrideDeal;
        public CardModel[] Hand;

        public bool IsValid
        {
            get
            {
                if ( !this.OverrideDeal )
                {
                    return false;
                }

                if ( this.Hand == null || this.Hand.Length != 5 )
                {
                    return false;
                }

                // Compares every ordered pair of distinct positions with Equals, which is 20
                // comparisons for five cards, and stops at the first duplicate.
                for ( int i = 0; i < this.Hand.Length; i++ )
                {
                    for ( int j = 0; j < this.Hand.Length; j++ )
                    {
                        if ( i == j )
                        {
                            continue;
                        }

                        if ( this.Hand[i].Equals(this.Hand[j]) )
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }
    }
}
