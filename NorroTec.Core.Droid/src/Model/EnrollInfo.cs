/*
 * Summary of an enrollment for a detail view. It brings the class name, status text, lifecycle
 * dates, the list of EnrollMeeting items and an EnrollAddress together in one object.
 */
using System;
using System.Collections.Generic;
using NorroTec.Core.Enum;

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
