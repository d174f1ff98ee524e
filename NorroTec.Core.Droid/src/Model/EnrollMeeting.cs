/*
 * One scheduled meeting of an enrollment, with local start and end times, instructors, notes and
 * an address. Display text and visibility flags are derived from these fields.
 */
using System;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;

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

        public EnrollAddress Address { get; set; }

        public string TimeZoneDescription { get; set; }

        /// <summary>
        /// Compares calendar days only. When the days differ, it uses DateFromTo with both ends
        /// formatted as "dd/MMM [HH:mm]", and the brackets print literally. On the same day, it
        /// uses DisplayTimeRange with "dd/MMM HH:mm" for the start and just "HH:mm" for the end.
        /// Both pass the time zone text as the third argument, and month names follow the current
        /// culture.
        /// </summary>
        public string LocalDate
        {
            get
            {
                if (LocalStartDate.Date != LocalEndDate.Date)
                {
                    return string.Format(AppResource.DateFromTo, LocalStartDate.ToString("dd/MMM [HH:mm]"), LocalEndDate.ToString("dd/MMM [HH:mm]"), TimeZonePhysicalDateMeetingDescription);
                }
                else
                {
                    return string.Format(AppResource.DisplayTimeRange, LocalStartDate.ToString("dd/MMM HH:mm"), LocalEndDate.ToString("HH:mm"), TimeZonePhysicalDateMeetingDescription);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when there are no instructors, so the label renders blank
        /// instead of showing a lone "with" prefix.
        /// </summary>
        public string InstructorDescription
        {
            get
            {
                if (IsInstructorVisible == false)
                {
                    return "";
                }
                else
                {
                    return $"{AppResource.With} {Instructors}";
                }
            }
        }

        public bool IsInstructorVisible => !string.IsNullOrEmpty(Instructors);

        public bool IsDescriptionVisible => !string.IsNullOrEmpty(Description);

        public bool IsNotesVisible => !string.IsNullOrEmpty(Notes);

    }
}
