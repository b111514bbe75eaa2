/*
 * Holds one message-of-the-day calendar entry read from JSON. Its start and end times and its
 * calendar event are assigned from outside after construction.
 */
using Core;
using System;

namespace Poker.Shared.DataModel
{
	public class MOTDCalendarEntryDef
	{
        public enum DayTypes
        {
            AllDay = 0,
            Other
        }

        public readonly string Id;
        public readonly string MOTDId;
        public readonly string TextId;
        public readonly string ImageAssetId;
        public readonly bool ShowInUpcoming;
        public readonly string MissionSetId;
        public readonly bool Active;
        public DateTime Start;
        public DateTime End;

        public CalendarEventDef CalendarEventDef;

        /// <summary>
        /// Missing string keys become empty strings and missing flags become false; Start, End and
        /// CalendarEventDef keep their default values.
        /// </summary>
        public MOTDCalendarEntryDef(JSONObject motdCalendarEntryJson)
        {
            Id = JSONUtils.String(motdCalendarEntryJson, "id", string.Empty);
            MOTDId = JSONUtils.String(motdCalendarEntryJson, "motdid", string.Empty);
            TextId = JSONUtils.String(motdCalendarEntryJson, "textid", string.Empty);
            ImageAssetId = JSONUtils.String(motdCalendarEntryJson, "imageassetid", string.Empty);
            ShowInUpcoming = JSONUtils.Boolean(motdCalendarEntryJson, "showinupcoming", false);
            MissionSetId = JSONUtils.String(motdCalendarEntryJson, "missionsetid", string.Empty);
            Active = JSONUtils.Boolean(motdCalendarEntryJson, "active", false);
        }

        /// <summary>
        /// Copies the read-only fields one by one and shares the same CalendarEventDef reference
        /// rather than copying that object.
        /// </summary>
        public MOTDCalendarEntryDef(MOTDCalendarEntryDef other)
        {
            Id = other.Id;
            MOTDId = other.MOTDId;
            TextId = other.TextId;
            ImageAssetId = other.ImageAssetId;
            ShowInUpcoming = other.ShowInUpcoming;
            MissionSetId = other.MissionSetId;
            Active = other.Active;
            CalendarEventDef = other.CalendarEventDef;
        }

        /// <summary>
        /// Builds the copy through the copy constructor above, so the clone shares its
        /// CalendarEventDef reference with this entry.
        /// </summary>
        public MOTDCalendarEntryDef Clone()
        {
            return new MOTDCalendarEntryDef(this);
        }
	}
}
