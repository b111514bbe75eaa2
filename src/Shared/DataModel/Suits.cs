/*
 * The four suits of a card deck; the deck holds each face value once in every suit.
 */
namespace Poker.Shared.DataModel
{
	public enum Suits
	{
		Spades,
		Hearts,
		Diamonds,
		Clubs
	}
}
