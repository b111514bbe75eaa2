/*
 * Effect carrying an XP yield Multiplier for a mission set. It registers itself in a static map
 * keyed by MissionSetId when OnPostDeserialize runs, so Get can look it up.
 */
using System.Collections.Generic;

using Core.JSON;

using JSONSerializer = Core.JSON.JSONSerializer;
using SerializeJSON = Core.JSON.SerializeJSON;

namespace Poker.Shared.DataModel
{
	[CalendarEventEffectClass("Mission Set XP Yield Effects")]
	public sealed class MissionSetXPYield_CalendarEventEffect : BaseCalendarEventEffect
	{
		[SerializeJSON("missionsetid")]
		public readonly string MissionSetId;
		[SerializeJSON("multiplier")]
		public readonly float Multiplier;
		
		#region Constructor

		public MissionSetXPYield_CalendarEventEffect()
		{
		}

		#endregion

		#region Static Methods

		public static Dictionary<string, MissionSetXPYield_CalendarEventEffect> effectMap = new Dictionary<string, MissionSetXPYield_CalendarEventEffect>();
		
		/// <summary>
		/// A later effect with the same MissionSetId replaces the earlier entry in the map.
		/// </summary>
		public override void OnPostDeserialize()
		{
			effectMap[MissionSetId] = this;
		}

		/// <summary>
		/// Looks up the exact mission set first, then falls back to the entry keyed by
		/// CalendarEventDef.MISSION_SETS_ALL, so one "All" effect covers every set without its own
		/// entry. Returns null when neither is registered.
		/// </summary>
		public static MissionSetXPYield_CalendarEventEffect Get(string missionId)
		{
			MissionSetXPYield_CalendarEventEffect effect;

			if (effectMap.TryGetValue(missionId, out effect))
			{
				return effect;
			}

			if (effectMap.TryGetValue(CalendarEventDef.MISSION_SETS_ALL, out effect))
			{
				return effect;
			}

			return null;
		}
		
		#endregion

		public override string ToString ()
		{
			var representation = "MissionSetXPYield_CalendarEventEffect: " + this.Id;
			representation += "\nEventId: " + this.EventId;
			representation += "\nMissionSetId: " + this.MissionSetId;
			representation += "\nMultiplier: " + this.Multiplier;

			return representation;
		}
	}
}
