/*
 * Plain data holder for an enrollment's class, status text, dates, meetings and address. It has no
 * logic, and the meeting list and address stay null unless they are set.
 */
using System;
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class EnrollInfo
    {
        public string ClassDescription { get; set; }
        public string Status { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public DateTime FinalizationDate { get; set; }
        public List<EnrollMeeting> ListEnrollMeeting { get; set; }
        public EnrollAddress Address { get; set; }
    }
}
