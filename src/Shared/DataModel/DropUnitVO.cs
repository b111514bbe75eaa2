/*
 * Immutable record of a dropped unit: the player unit id and its level.
 */
namespace Poker.Shared.DataModel {
	public class DropUnitVO {
	
		public readonly string PlayerUnitId;
		public readonly int Level;
		
		public DropUnitVO( string playerUnitId, int level ) {
			PlayerUnitId = playerUnitId;
			Level = level;
		}
	}
}
