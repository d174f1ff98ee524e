/*
 * A list of Course items tagged with a course type code and description.
 */
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class CourseType : List<Course>
    {
        public string CourseTypeCode { get; set; }
        public string CourseTypeDescription { get; set; }
    }
}
