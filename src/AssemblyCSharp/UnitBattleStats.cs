/*
 * Declares UnitBattleStats, which has no state and no behaviour beyond a parameterless
 * constructor.
 */
using Poker.Shared.Managers;
using Poker.Shared.DataModel;

namespace AssemblyCSharp
{
	public class UnitBattleStats
	{
		public UnitBattleStats()
		{
		}
	}
}
