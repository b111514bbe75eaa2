/*
 * Effect carrying an energy cost decrease for a mission set. The value is stored as the percentage
 * text from JSON and converted to a fraction each time it is read.
 */
using System.Collections.Generic;

using Core.JSON;

using JSONSerializer = Core.JSON.JSONSerializer;
using SerializeJSON = Core.JSON.SerializeJSON;

namespace Poker.Shared.DataModel
{
	[CalendarEventEffectClass("Mission Set Energy Cost Effects")] 
	public sealed class MissionSetEnergyCost_CalendarEventEffect: BaseCalendarEventEffect
	{
		[SerializeJSON("missionsetid")]
		public readonly string MissionSetId;

		[SerializeJSON("decreasepercentage")]
		string percentage;
		
		/// <summary>
		/// Example: "25%" gives 0.25. Parsing runs on every read and throws on text that
		/// float.Parse rejects.
		/// </summary>
		public float DecreasePercentage
		{
			get { return float.Parse(percentage.Remove(percentage.Length - 1)) / 100f; } // remove '%' from percentage string and cast to float, divide by 100 to get true percentage
		}

		#region Constructor

		public MissionSetEnergyCost_CalendarEventEffect()
		{
		}

		#endregion

		public override string ToString ()
		{
			var representation = "MissionSetEnergyCost_CalendarEventEffect: " + this.Id;
			representation += "\nEventId: " + this.EventId;
			representation += "\nMissionSetId: " + this.MissionSetId;
			representation += "\nDecreasePercentage: " + percentage;
			
			return representation;
		}
	}
}
