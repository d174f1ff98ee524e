/*
 * Gives each course availability outcome a fixed numeric code, 0 through 18.
 */
using System;

namespace NorroTec.Core.Enum
{
    /// <summary>
    /// Explicit values mirror server codes; None is 18, not 0.
    /// </summary>
    public enum TypeCourseAvaliabilityStatus
    {
        /// <summary>
        /// An unset field or default value is 0, so it reads as this member, not None.
        /// </summary>
        NotAvaliable = 0,
        AvaliableForApproval = 1,
        AvaliableForEnrollment = 2,
        AvaliableForRegistration = 3,
        NoSeats = 4,
        OpenRegistration = 5,
        OpenEnrollment = 6,
        NoCapacity = 7,
        MissingPreReq = 8,
        NeedPreTest = 9,
        HasAnotherEnrollment = 10,
        AlreadyApproved = 11,
        NotExpired = 12,
        NotInAudience = 13,
        AgendaConflit = 14,
        NotInProgramTraining = 15, 
        NoAccess = 16, 
        NoAttempt = 17 ,
        None = 18,
        /// <summary>
        /// Unknown shares 18 with None, so converting 18 to text may yield either name.
        /// </summary>
        Unknown = None
    }
}
