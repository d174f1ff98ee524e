/*
 * A list of meetings that also carries a title and a days-ahead number.
 */
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class MeetingHeader : List<Meeting>
    {
        public string Title { get; set; }
        public int DaysAhead { get; set; }
    }
}
