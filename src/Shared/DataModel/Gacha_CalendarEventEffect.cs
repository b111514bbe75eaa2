/*
 * Effect linking a gacha id to a calendar event. It registers itself in a static map keyed by
 * GachaId when OnPostDeserialize runs, so Get can find the effect for a gacha.
 */
using System.Collections.Generic;

using Core.JSON;

using JSONSerializer = Core.JSON.JSONSerializer;
using SerializeJSON = Core.JSON.SerializeJSON;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	[CalendarEventEffectClass("Gacha Event Effects")]
	public sealed class Gacha_CalendarEventEffect : BaseCalendarEventEffect
	{
		#region Fields
		[SerializeJSON("gachaid")]
		public readonly string GachaId;
		#endregion

		#region Constructor

		public Gacha_CalendarEventEffect ()
		{
		}

		#endregion
		
		#region Static Methods

		public static Dictionary<string, Gacha_CalendarEventEffect> effectMap = new Dictionary<string, Gacha_CalendarEventEffect>();
		
		public override void OnPostDeserialize()
		{
			// Keyed by GachaId, not by mission set. A later effect for the same gacha replaces
			// the earlier one.
			effectMap[GachaId] = this;
		}

		/// <summary>
		/// Exact match only; returns null when the gacha has no effect registered.
		/// </summary>
		public static Gacha_CalendarEventEffect Get(string gachaId)
		{
			Gacha_CalendarEventEffect effect;

			if (effectMap.TryGetValue(gachaId, out effect))
			{
				return effect;
			}

			return null;
		}
		#endregion

		#region Log

		public override string ToString ()
		{
			var representation = "Gacha_CalendarEventEffect: " + this.Id;
			representation += "\nEvent Id: " + this.EventId;
			representation += "\nGacha Id: " + this.GachaId.ToString();

			return representation;
		}
		#endregion

	}
}
