/*
 * One scheduled meeting of an enrollment, with local start and end times, time zone text,
 * instructors and notes. The computed properties build display text and visibility flags from
 * these values.
 */
using System;

namespace NorroTec.Core.Model
{
    public class EnrollMeeting
    {
        public int MeetingID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public DateTime LocalStartDate { get; set; }
        public DateTime LocalEndDate { get; set; }
        public string TimeZonePhysicalDateMeetingDescription { get; set; }
        public string Instructors { get; set; }
        public string Notes { get; set; }
        public string TimeZoneDescription { get; set; }
        public EnrollAddress Address { get; set; }

        public string LocalDate
        {
            get
            {
                // Only the calendar dates are compared, so the times are ignored. A meeting that
                // spans days yields texts such as "05/Mar [14:00]" and "06/Mar [09:00]". The
                // brackets are literal characters in a .NET format string, and the month
                // abbreviation follows the current culture.
                if (LocalStartDate.Date != LocalEndDate.Date)
                {
                    return String.Format(Resource.AppResource.DateFromTo, LocalStartDate.ToString("dd/MMM [HH:mm]"), LocalEndDate.ToString("dd/MMM [HH:mm]"), TimeZonePhysicalDateMeetingDescription);
                }
                else
                {
                    // A same-day meeting prints the day once and then only the end time. A meeting
                    // from 5 Mar 14:00 to 16:00 passes "05/Mar 14:00", "16:00" and the time zone
                    // text into the range resource.
                    return String.Format(Resource.AppResource.DisplayTimeRange, LocalStartDate.ToString("dd/MMM HH:mm"), LocalEndDate.ToString("HH:mm"), TimeZonePhysicalDateMeetingDescription);
                }
            }
        }

        public string InstructorDescription
        {
            get
            {
                // Returns an empty string instead of a lone "with" label when no instructor names
                // are present.
                if (!IsInstructorVisible)
                {
                    return "";
                }
                return $"{ Resource.AppResource.With } { Instructors }";
            }
        }

        public bool IsInstructorVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Instructors);
            }
        }

        public bool IsDescriptionVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Description);
            }
        }

        public bool IsNotesVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Notes);
            }
        }
    }
}
