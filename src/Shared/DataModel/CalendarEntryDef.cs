/*
 * Describes a timed calendar slot: a UTC start read from JSON, a duration in chosen units and an
 * optional daily, weekly, monthly or yearly repeat. GetStartDateTime finds the occurrence that is
 * running or next to run, and GetEndDateTime adds the duration to it. StartDateTime, EndDateTime,
 * IsActive and the time-until methods apply both to ServerTimestampManager.Now. Every property
 * recomputes from the initial start on each read, so nothing is cached between calls.
 */
using System;
using Poker.Shared.Managers;
using Core;

namespace Poker.Shared.DataModel
{
	public class CalendarEntryDef
	{
		private const string LOG_CATEGORY = "Calendar Entry Def";

		#region Static Methods

		/// <summary>
		/// Returns null instead of throwing when the constructor fails, for example on a missing or
		/// unparseable start date; the error is only logged.
		/// </summary>
		public static CalendarEntryDef Deserialize(JSONObject json)
		{
			try
			{
				var calendarEntryDef = new CalendarEntryDef(json);

				return calendarEntryDef;
			}
			catch (Exception e)
			{
				Core.Logger.LogError (LOG_CATEGORY, e.Message);
			}

			return null;
		}

		#endregion

		#region Types

		public enum DurationUnits
		{
			Minutes,
			Hours,
			Days,
			Weeks,
			Months,
			Years
		}

		public enum RecurrenceTypes
		{
			Daily,
			Weekly,
			Monthly,
			Yearly,
			None
		}

		#endregion

		#region Fields

		public readonly string Id;
		/// <summary>
		/// The first occurrence as parsed. Recurring occurrences are derived from it on demand, and
		/// it is never changed after construction.
		/// </summary>
		private DateTime initialStartDateTime;
		public readonly int Duration;
		public readonly DurationUnits DurationUnit;
		public readonly RecurrenceTypes RecurrenceType;

		#endregion

		#region Constructor

		public CalendarEntryDef(JSONObject json) 
		{
			Id = Core.JSONUtils.String (json, "uniqueid", string.Empty);

			if (!DateTime.TryParse (Core.JSONUtils.String (json, "startdateutc", string.Empty), out initialStartDateTime))
			{
				throw new Exception("Start Date UTC is missing or malformed: " + Core.JSONUtils.String (json, "startdateutc", string.Empty));
			}

			Duration = Core.JSONUtils.Integer (json, "duration", 0);
			DurationUnit = Core.JSONUtils.Enum<DurationUnits> (json, "durationunit", DurationUnits.Minutes);
			RecurrenceType = Core.JSONUtils.Enum<RecurrenceTypes> (json, "recurrence", RecurrenceTypes.None);
		}

		#endregion

		/// <summary>
		/// Clamps to zero once the computed start has passed, so an entry that is currently running
		/// reports zero.
		/// </summary>
		public TimeSpan GetTimeUntilStart()
		{
			return (StartDateTime < ServerTimestampManager.Now) ? TimeSpan.Zero : (StartDateTime - ServerTimestampManager.Now);
		}
		
		public TimeSpan GetTimeUntilEnd()
		{
			return (EndDateTime < ServerTimestampManager.Now) ? TimeSpan.Zero : (EndDateTime - ServerTimestampManager.Now);
		}

		/// <summary>
		/// Weeks become seven days each, and an unrecognised unit falls back to minutes. Months and
		/// years use calendar arithmetic, so their real lengths vary.
		/// </summary>
		public DateTime GetEndDateTime(DateTime start)
		{
			switch (DurationUnit)
			{
				case DurationUnits.Minutes:
				{
					return start.AddMinutes(Duration);
				}
				case DurationUnits.Hours:
				{
					return start.AddHours(Duration);
				}
				case DurationUnits.Days:
				{
					return start.AddDays(Duration);
				}
				case DurationUnits.Weeks:
				{
					return start.AddDays(Duration * 7);
				}
				case DurationUnits.Months:
				{
					return start.AddMonths(Duration);
				}
				case DurationUnits.Years:
				{
					return start.AddYears(Duration);
				}
				default:
				{
					return start.AddMinutes(Duration);
				}
			}
		}

		/// <summary>
		/// Before the first occurrence, or for a non-repeating entry, the initial start is returned
		/// unchanged, even after that occurrence has ended.
		/// </summary>
		public DateTime GetStartDateTime(DateTime now)
		{
			DateTime start = initialStartDateTime;

			if (now < start)
			{ 
				return start;
			}

			switch (RecurrenceType)
			{
				case RecurrenceTypes.None:
				{
					return start;
				}
				case RecurrenceTypes.Daily:
				{
					// Example with a two-hour duration starting at 10:00 on day 1 and now at 09:00
					// on day 5: now minus a day is 2 days 23 hours after start, so the iterator
					// begins at 10:00 on day 3. It steps past the ended days 3 and 4 and returns
					// 10:00 on day 5, the next upcoming slot.
					var iterator = start.AddDays ((now.AddDays (-1) - start).Days); // need to stay behind a day in case iterator lands in future

					while (iterator < start || GetEndDateTime(iterator) < now) // iterator is behind or current event is over
					{
						iterator = iterator.AddDays (1);
					}

					return iterator;
				}
				case RecurrenceTypes.Weekly:
				{
					// Steps from the first occurrence one week at a time, so the number of loop
					// passes grows with the weeks elapsed since start.
					var iterator = start; // start with the date time defined in date time UTC

					while (start < now && GetEndDateTime(iterator) < now) // while event is in past
					{
						iterator = iterator.AddDays (7);
					}
                    
					return iterator;
				}
				case RecurrenceTypes.Monthly:
				{
					var iterator = now.AddMonths (-1); // need to stay behind a month in case iterator lands in future
					// Counts whole calendar months from the start month to the month before now.
					// For example, start in month 3 and now in month 6 of the same year gives 2,
					// so the search begins two months after start and the loop moves forward until
					// an occurrence has not yet ended.
					var monthsSinceStart = (((iterator.Year - start.Year) * 12) + iterator.Month) - start.Month;

					iterator = start.AddMonths (monthsSinceStart); // seek to the correct month

					while (iterator < start || GetEndDateTime(iterator) < now) // iterator is behind or current event is over
					{
						iterator = iterator.AddMonths (1);
					}

					return iterator;
				}
				case RecurrenceTypes.Yearly:
				{
					// Same pattern by year: it seeks to the year before now, then advances while
					// the occurrence has already ended.
					var iterator = start.AddYears (now.AddYears (-1).Year - start.Year); // need to stay behind a year in case iterator lands in future

					while (iterator < start || GetEndDateTime(iterator) < now) // iterator is behind or current event is over
					{
						iterator = iterator.AddYears (1);
					}

					return iterator;
				}
				default:
				{
					return start;
				}
			}
		}
		
		public DateTime StartDateTime {
			get 
			{
				return GetStartDateTime(ServerTimestampManager.Now);
			}
		}
		
		public DateTime EndDateTime {
			get 
			{
				return GetEndDateTime(StartDateTime);
			}
		}
		
		public bool IsActive 
		{
			get
			{
				var serverTimestampNow = ServerTimestampManager.Now;
				// Both bounds are strict, so the exact start and end instants count as inactive.
				return StartDateTime < serverTimestampNow && EndDateTime > serverTimestampNow;
			}
		}
		
		public bool IsCompleted
		{
			get
			{
				// Only a non-repeating entry can complete, because a recurring one always yields a
				// next occurrence.
				return RecurrenceType == RecurrenceTypes.None && EndDateTime < ServerTimestampManager.Now;
			}
		}

		public override string ToString ()
		{
			var representation = "CalendarEntryDef: " + Id;
			representation += "\nStart : " + this.initialStartDateTime.ToString();
			representation += "\nDuration: " + this.Duration;
			representation += "\nDuration Unit: " + this.DurationUnit.ToString();
			representation += "\nRecurrence: " + this.RecurrenceType.ToString ();
			representation += "\nStart: " + this.StartDateTime.ToString ();
			representation += "\nEnd: " + this.EndDateTime.ToString ();
			representation += "\nActive: " + this.IsActive.ToString ();

			return representation;
		}

	}	
}
