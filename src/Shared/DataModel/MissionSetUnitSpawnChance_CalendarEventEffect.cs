/*
 * Effect that gives a unit a spawn Weight within a mission set during an event. Unlike the other
 * mission set effects, it overrides no OnPostDeserialize and keeps no lookup map of its own. It is
 * reached through its event's effect list, for example with GetEffect.
 */
using Core.JSON;

using JSONSerializer = Core.JSON.JSONSerializer;
using SerializeJSON = Core.JSON.SerializeJSON;

namespace Poker.Shared.DataModel
{
	[CalendarEventEffectClass("Mission Set Unit Spawn Chance Effects")]
	public sealed class MissionSetUnitSpawnChance_CalendarEventEffect : BaseCalendarEventEffect
	{
		[SerializeJSON("missionsetid")]
		public readonly string MissionSetId;
		[SerializeJSON("unitid")]
		public readonly string UnitId;
		[SerializeJSON("weight")]
		public readonly int Weight;

		#region Constructor

		public MissionSetUnitSpawnChance_CalendarEventEffect()
		{
		}

		#endregion

		public override string ToString ()
		{
			var representation = "MissionSetUnitSpawnChance_CalendarEventEffect: " + this.Id;
			representation += "\nEventId: " + this.EventId;
			representation += "\nMissionSetId: " + this.MissionSetId;
			representation += "\nUnitId: " + this.UnitId;
			representation += "\nWeight: " + this.Weight;
			
			return representation;
		}
	}
}
