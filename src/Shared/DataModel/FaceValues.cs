/*
 * The face values of the cards, lowest to highest, then the Joker. A value's number is also the
 * deck slot it fills (Two is slot 0, Ace is slot 12, the Joker is the thirteenth card of the battle
 * deck), and the hand tests read adjacent numbers as adjacent ranks. Length is the number of
 * ranked faces; it shares the Joker's number, so every loop that leaves the Joker out leaves it
 * out too.
 */
namespace Poker.Shared.DataModel
{
	public enum FaceValues
	{
		Two,
		Three,
		Four,
		Five,
		Six,
		Seven,
		Eight,
		Nine,
		Ten,
		Jack,
		Queen,
		King,
		Ace,
		Joker,
		Length = Joker
	}
}
