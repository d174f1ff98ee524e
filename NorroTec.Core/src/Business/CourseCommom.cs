/*
 * Holds one static Boolean flag, Refresh, shared process-wide and settable anywhere.
 */
using System;
namespace NorroTec.Core.Business
{
    public static class CourseCommom
    {
        public static Boolean Refresh { get; set; }
    }
}
