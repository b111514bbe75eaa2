/*
 * Names the mission set types by what they hold for the players: the story missions are the
 * Normal mission sets.
 */
namespace Poker.Shared.DataModel
{
	public static class MissionSetType
	{
		public const MissionSetDef.MissionSetTypes STORY = MissionSetDef.MissionSetTypes.Normal;
	}
}
