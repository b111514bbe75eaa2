/*
 * The rarity of a unit, read from its rarity text id; Unknown when the id names no rarity. The
 * order runs from the most common to the rarest.
 */
namespace Poker.Shared.DataModel
{
	public enum Rarities
	{
		Unknown,
		Common,
		Rare,
		VeryRare
	}
}
