/*
 * Declares an empty class whose constructor does nothing and which holds no state.
 */
namespace AssemblyCSharp
{
	public class PreSortBattleState
	{
		public PreSortBattleState ()
		{
		}
	}
}
