/*
 * Assessment statuses numbered from 1, so the default 0 names no member.
 */
namespace NorroTec.Core.Enum
{
    public enum TypeEnrollmentAssessmentStatus
    {
        CourseTestToDo = 1,
        CourseTestMissingEssayScore,
        CourseTestApproved,
        CourseTestNotApproved
    }
}
