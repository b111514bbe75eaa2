/*
 * Common base for calendar event effects. Each effect carries its own id and the id of its owning
 * event, and subclasses override OnPostDeserialize to register themselves in lookup maps. The
 * attribute tags each effect class with a label string.
 */
using System;

namespace Poker.Shared.DataModel
{
	public abstract class BaseCalendarEventEffect : Core.IJSONDeserializable
	{
		private const string LOG_CATEGORY = "Base Calendar Event Effect";

		#region Serialized Fields
		[Core.JSON.SerializeJSON("uniqueid")] public readonly string Id;
		[Core.JSON.SerializeJSON("eventid")] public readonly string EventId;
		#endregion

		public BaseCalendarEventEffect()
		{}

		public virtual void OnPostDeserialize()
		{}
	}

	public class CalendarEventEffectClassAttribute : Attribute
	{
		#region Fields

		public readonly string EffectClass;

		#endregion

		public CalendarEventEffectClassAttribute(string effectClass)
		{
			EffectClass = effectClass;
		}
	}
}
