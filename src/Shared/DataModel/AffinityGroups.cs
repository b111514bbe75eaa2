/*
 * The affinity groups of units. Rock, Paper and Scissors beat one another in a circle, as the
 * unit affinity table's multipliers say; None is a unit without an affinity and the fallback for
 * text that names no group.
 */
namespace Poker.Shared.DataModel
{
	public enum AffinityGroups
	{
		None,
		Rock,
		Paper,
		Scissors
	}
}
