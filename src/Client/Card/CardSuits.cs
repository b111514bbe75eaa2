/*
 * The suits the battle's card views look for; Diamonds is the suit whose played cards heal the
 * player's company.
 */
using Poker.Shared.DataModel;

namespace Poker.Client.Card
{
	public static class CardSuits
	{
		public const Suits Diamonds = Suits.Diamonds;
	}
}
