/*
 * How a player attack's affinity multiplier turned out against its target: below 1 the attack is
 * weakened, above 1 strengthened, exactly 1 unaffected.
 */
namespace Poker.Shared.DataModel
{
	public enum AffinityAttackResults
	{
		Unaffected,
		Weakened,
		Strengthened
	}
}
