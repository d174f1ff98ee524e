/*
 * Course test outcomes numbered 1 to 4, with no zero member.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeEnrollmentAssessmentStatus
    {
        CourseTestToDo = 1,
        CourseTestMissingEssayScore = 2,
        CourseTestApproved = 3,
        CourseTestNotApproved = 4
    }
}
