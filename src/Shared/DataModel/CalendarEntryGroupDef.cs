/*
 * Groups up to ten calendar entries referenced by id and treats them as one schedule. IsActive is
 * true if any entry is active. StartDateTime and EndDateTime come from the earliest-starting entry
 * that is not completed. The constructor needs the map of already deserialized entries, so entries
 * must be loaded before groups.
 */
using System;
using System.Collections.Generic;
using Poker.Shared.Managers;
using Core;

namespace Poker.Shared.DataModel
{
	public class CalendarEntryGroupDef : List<CalendarEntryDef>
	{
		private const string LOG_CATEGORY = "Calendar Entry Group Def";

		#region Constants

		public const int MAX_ENTRIES_PER_GROUP = 10;

		#endregion

		#region Static Methods

		/// <summary>
		/// Logs and returns null if construction throws.
		/// </summary>
		public static CalendarEntryGroupDef Deserialize(JSONObject json, Dictionary<string, CalendarEntryDef> entryDefMap)
		{
			try
			{
				var calendarEntryGroupDef = new CalendarEntryGroupDef(json, entryDefMap);

				return calendarEntryGroupDef;
			}
			catch (Exception e)
			{
				Core.Logger.LogError (LOG_CATEGORY, e.Message);
			}
		
			return null;
		}
		
		#endregion

		#region Fields

		public readonly string Id;

		#endregion

		#region Constructor

		public CalendarEntryGroupDef(JSONObject json, Dictionary<string, CalendarEntryDef> entryDefMap)
		{
			Id = Core.JSONUtils.String(json, "uniqueid", string.Empty);

			// Reads keys entry1 through entry10 in order and stops at the first empty one, so
			// entries after a gap are never read. Unknown ids are logged and skipped without
			// stopping the loop.
			for (int c = 1; c <= MAX_ENTRIES_PER_GROUP; c++)
			{
				string entryId = Core.JSONUtils.String(json, "entry" + c, string.Empty);
				
				if (string.IsNullOrEmpty(entryId))
				{
					break;
				}

				CalendarEntryDef calendarEntryDef;

				if (entryDefMap.TryGetValue(entryId, out calendarEntryDef))
				{
					Add(calendarEntryDef);
				}
				else
				{
					Logger.LogWarning(LOG_CATEGORY, "Entry does not exist: " + entryId);
				}
			}
		}

		#endregion

		#region Callbacks

		public DateTime StartDateTime
		{
			get 
			{
				var calendarEntry = GetActiveOrNextActive();
				return calendarEntry.StartDateTime;
			}
		}
		
		public DateTime EndDateTime
		{
			get 
			{
				var calendarEntry = GetActiveOrNextActive();
				return calendarEntry.EndDateTime;
			}
		}

		#endregion

		#region Utility Methods

		/// <summary>
		/// Sort reorders the group in place on each call, so after any read of StartDateTime or
		/// EndDateTime the list order follows current start times instead of JSON order. If every
		/// entry is completed, the earliest one is returned. The group needs at least one entry.
		/// </summary>
		private CalendarEntryDef GetActiveOrNextActive()
		{
			Sort (SortOnStartDate);

			foreach (CalendarEntryDef calendarEntry in this)
			{
				if (!calendarEntry.IsCompleted)
				{
					return calendarEntry;
				}
			}

			return this [0];
		}

		private int SortOnStartDate(CalendarEntryDef x, CalendarEntryDef y)
		{
			var xStart = x.StartDateTime;
			var yStart = y.StartDateTime;
			
			return (xStart < yStart) ? -1 : ((xStart == yStart) ? 0 : 1);
		}
		
		public bool IsActive 
		{
			get
			{
				foreach (CalendarEntryDef calendarEntry in this)
				{
					if (calendarEntry.IsActive)
					{
						return true;
					}
				}

				return false;
			}
		}

		public override string ToString ()
		{
			var representation = "CalendarEntryGroupDef: " + Id;
			for (int i = 0; i < Count; i++) 
			{
				representation += "\n";
				representation += "--------------------\n";
				representation += "Entry " + (i + 1).ToString () + ": " + this[i].ToString ();
				representation += "\n--------------------";
			}
			
			representation += "\nStart: " + this.StartDateTime.ToString ();
			representation += "\nEnd: " + this.EndDateTime.ToString ();
			representation += "\nActive: " + this.IsActive.ToString ();
			
			return representation;
		}

		#endregion
	}
}
