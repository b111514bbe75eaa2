/*
 * A list of allied commanders that sorts itself by one of the AlliedCommander sort types, each
 * putting the best commander for that type first.
 */
using System.Collections.Generic;

namespace Poker.Shared.DataModel
{
	public class AlliedCommanderList : List<AlliedCommander>
	{
		public AlliedCommanderList() : base() { }
		public AlliedCommanderList(IEnumerable<AlliedCommander> other) : base(other) { }

		public void Sort(AlliedCommander.SortTypes sortType)
		{
			switch (sortType)
			{
				case AlliedCommander.SortTypes.ATK:
					Sort(AlliedCommander.SortOnATK);
					break;
				case AlliedCommander.SortTypes.DEF:
					Sort(AlliedCommander.SortOnDEF);
					break;
				case AlliedCommander.SortTypes.HP:
					Sort(AlliedCommander.SortOnHP);
					break;
				case AlliedCommander.SortTypes.RCV:
					Sort(AlliedCommander.SortOnRCV);
					break;
				case AlliedCommander.SortTypes.UnitLevel:
					Sort(AlliedCommander.SortOnUnitLevel);
					break;
				case AlliedCommander.SortTypes.PlayerLevel:
					Sort(AlliedCommander.SortOnPlayerLevel);
					break;
				case AlliedCommander.SortTypes.Active:
					Sort(AlliedCommander.SortOnActive);
					break;
				case AlliedCommander.SortTypes.LAST_BATTLE_ATTACKED_BY:
					// The commander who last fought beside the player comes first.
					Sort((a, b) => b.LastUsedDateTime.CompareTo(a.LastUsedDateTime));
					break;
			}
		}
	}
}
