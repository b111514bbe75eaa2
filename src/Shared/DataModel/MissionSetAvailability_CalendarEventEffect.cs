/*
 * Effect that ties a mission set to a calendar event. Each instance registers itself in a shared
 * static map keyed by MissionSetId when OnPostDeserialize runs, so Get can find it by mission set
 * id.
 */
using System.Collections.Generic;

using Core.JSON;

using JSONSerializer = Core.JSON.JSONSerializer;
using SerializeJSON = Core.JSON.SerializeJSON;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[CalendarEventEffectClass("Mission Set Availability Effects")]
	public sealed class MissionSetAvailability_CalendarEventEffect : BaseCalendarEventEffect
	{
		[SerializeJSON("missionsetid")]
		public readonly string MissionSetId;

		#region Constructor

		public MissionSetAvailability_CalendarEventEffect()
		{
		}

		#endregion
		
		#region Static Methods
		
		public static Dictionary<string, MissionSetAvailability_CalendarEventEffect> effectMap = new Dictionary<string, MissionSetAvailability_CalendarEventEffect>();
		
		/// <summary>
		/// Keeps the first effect registered for a mission set. A duplicate is logged and ignored
		/// instead of reaching Dictionary.Add, which would throw on the repeated key.
		/// </summary>
		public override void OnPostDeserialize()
		{
			if( effectMap.ContainsKey( MissionSetId ) ){	
				
				Debug.LogError("Duplicate key in MissionSetAvalability_CalendarEventEffect map: " + MissionSetId );
				return;
			}
			effectMap.Add(MissionSetId, this);
		}

		/// <summary>
		/// Exact match only. Unlike the yield effects there is no fallback to the "All" entry, and
		/// null means no effect is registered.
		/// </summary>
		public static MissionSetAvailability_CalendarEventEffect Get(string missionSetId)
		{
			MissionSetAvailability_CalendarEventEffect effect;

			if (effectMap.TryGetValue(missionSetId, out effect))
			{
				return effect;
			}

			return null;
		}

		
		#endregion

		public override string ToString ()
		{
			var representation = "MissionSetAvailability_CalendarEventEffect: " + this.Id;
			representation += "\nEventId: " + this.EventId;
			representation += "\nMissionSetId: " + this.MissionSetId;

			return representation;
		}
	}
}
