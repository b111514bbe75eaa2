/*
 * Effect carrying a coin yield Multiplier for a mission set. It registers itself in a static map
 * keyed by MissionSetId when OnPostDeserialize runs, so Get can look it up.
 */
using System.Collections.Generic;

using Core.JSON;

using JSONSerializer = Core.JSON.JSONSerializer;
using SerializeJSON = Core.JSON.SerializeJSON;

namespace Poker.Shared.DataModel
{
	[CalendarEventEffectClass("Mission Set Coin Yield Effects")]
	public sealed class MissionSetCoinYield_CalendarEventEffect : BaseCalendarEventEffect
	{
		[SerializeJSON("missionsetid")]
		public readonly string MissionSetId;
		[SerializeJSON("multiplier")]
		public readonly float Multiplier;
		
		#region Constructor

		public MissionSetCoinYield_CalendarEventEffect()
		{
		}

		#endregion

		#region Static Methods

		public static Dictionary<string, MissionSetCoinYield_CalendarEventEffect> effectMap = new Dictionary<string, MissionSetCoinYield_CalendarEventEffect>();
		
		/// <summary>
		/// A later effect naming the same mission set replaces the earlier entry in the map.
		/// </summary>
		public override void OnPostDeserialize()
		{
			effectMap[MissionSetId] = this;
		}

		/// <summary>
		/// An entry for the specific mission set wins over the shared "All" entry. For example,
		/// with "All" at 2.0 and one set at 3.0, that set gets 3.0 and every other set gets 2.0.
		/// Returns null if neither exists.
		/// </summary>
		public static MissionSetCoinYield_CalendarEventEffect Get(string missionId)
		{
			MissionSetCoinYield_CalendarEventEffect effect;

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
			var representation = "MissionSetCoinYield_CalendarEventEffect: " + this.Id;
			representation += "\nEventId: " + this.EventId;
			representation += "\nMissionSetId: " + this.MissionSetId;
			representation += "\nMultiplier: " + this.Multiplier;

			return representation;
		}
	}
}
