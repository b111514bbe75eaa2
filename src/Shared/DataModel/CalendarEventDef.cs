/*
 * Holds a calendar event read by JSONSerializer from the keys in its SerializeJSON attributes.
 * Effects are attached to it afterwards through AddEffect. IsAvailable combines the event's own
 * flag with checks from PlayerRequirementManager and CalendarEntryManager. Deserialize logs and
 * returns null on failure instead of throwing.
 */
using System;
using System.Collections.Generic;

using Poker.Shared.Managers;

using JSONSerializer = Core.JSON.JSONSerializer;
using Logger = Core.Logger;
using SerializeJSON = Core.JSON.SerializeJSON;

namespace Poker.Shared.DataModel
{
	public sealed class CalendarEventDef
	{
		private const string LOG_CATEGORY = "Calendar Event Def";

		#region Serialized Fields

		[SerializeJSON("uniqueid")] public readonly string Id;
		[SerializeJSON("active")] public readonly bool Active;
		[SerializeJSON("calendarentrygroupid")] public readonly string CalendarEntryId;
		[SerializeJSON("requirementgroupid")] public readonly string RequirementGroupId;

		#endregion

		#region Constants

		/// <summary>
		/// Mission set id that the yield effect lookups use as their fallback key, covering every
		/// mission set.
		/// </summary>
		public const string MISSION_SETS_ALL = "All"; // for mission set effects

		#endregion

		#region Fields

		private List<BaseCalendarEventEffect> effects = new List<BaseCalendarEventEffect>();
		
		#endregion

		#region Constructor

		public CalendarEventDef()
		{
		}

		#endregion

		#region Static Methods

		public static CalendarEventDef Deserialize(JSONObject json)
		{
			try
			{
				var calendarEventDef = new CalendarEventDef();
				JSONSerializer.Deserialize(json, calendarEventDef);

				return calendarEventDef;
			}
			catch (Exception e)
			{
				Logger.LogError(LOG_CATEGORY, e.Message);
			}
		
			return null;
		}
		
		#endregion

		#region Callbacks

		public List<BaseCalendarEventEffect> Effects
		{
			get { return effects; }
		}

		#endregion

		#region Utility Methods

		public void AddEffect(BaseCalendarEventEffect effect)
		{
			effects.Add(effect);
		}

		/// <summary>
		/// Matches the exact runtime type, so an instance of a subclass of effectType is not
		/// returned. When several effects share a type, the first one in the list wins; returns
		/// null when none match.
		/// </summary>
		public BaseCalendarEventEffect GetEffect(Type effectType)
		{
			foreach (BaseCalendarEventEffect effect in Effects)
			{
				if (effect.GetType() == effectType)
				{
					return effect;
				}
			}

			return null;
		}
		
		public bool IsAvailable 
		{
			get
			{
				// Checks run in order, so an inactive event never queries the requirement or
				// calendar managers. An empty RequirementGroupId or CalendarEntryId skips that
				// check, so an active event with neither is always available.
				if (!Active)
				{
					return false;
				} 

				if (!string.IsNullOrEmpty(RequirementGroupId) && !PlayerRequirementManager.Check(RequirementGroupId))
				{
					Logger.Log(LOG_CATEGORY, "Player does not meet requirements for calendar event with id: " + Id);
					return false;
				}
				
				if (!string.IsNullOrEmpty(CalendarEntryId) && !CalendarEntryManager.IsActive(CalendarEntryId))
				{
					Logger.Log(LOG_CATEGORY, "Calendar event with id:  " + Id + " is not currently active.");
					return false;
				}

				return true;
			}
		}

		public override string ToString ()
		{
			var representation = "CalendarEventDef: " + Id;
			representation += "\nActive : " + this.Active.ToString();
			representation += "\nCalendar Entry: " + this.CalendarEntryId;
			representation += "\nRequirement Group: " + this.RequirementGroupId;
			representation += "\nEffects:";

             foreach (BaseCalendarEventEffect effect in effects)
             {
                 representation += "\n";
                 representation += effect.ToString();
                 representation += "\n";
             }
			
			return representation;
		}

		#endregion
	}
}
