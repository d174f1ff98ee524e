/*
 * Describes one class offering of a course and turns its enrollment status code, availability
 * status, enrollment id and functionality flags into display values. Several flags read each
 * other: EnrollWhenFinished and ShowMessageApproval feed ShowEnrollmentStatus, and together with
 * IsNotEnrollMessage these decide ShowProgress and ShowMessageEnrollment. ShowProgress and
 * ShowMessageEnrollment are never both true, and both are false whenever ShowMessageApproval is.
 * Each value is recomputed on every read, so changing a code or flag changes every dependent value
 * at once.
 */
using System;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    public class Class
    {
        public int ClassID { get; set; }
        public string ExternalCode { get; set; }
        public string Description { get; set; }
        public string FullDescription { get; set; }
        public int DaysToComplete { get; set; }
        public DateTime CourseStartDate { get; set; }
        public DateTime CourseEndDate { get; set; }
        public TypeCourseAvaliabilityStatus CourseAvaliabilityStatus { get; set; }
        public string NotEnrollMessage { get; set; }
        public int EnrollmentID { get; set; }
        public string EnrollmentStatusCode { get; set; }
        public string EnrollmentStatusDescription { get; set; }
        public double ProgressPercent { get; set; }
        public string CanCourseStart { get; set; }
        public ClassAddress Address { get; set; }

        #region Propriedades de Exibição

        /// <summary>
        /// Shows a day count when DaysToComplete is positive, e.g. 30 gives "{EnrollmentPeriod}: 30
        /// {DayTiny}"; zero or less falls back to the start/end date range.
        /// </summary>
        public string EnrollmentPeriod => $"{AppResource.EnrollmentPeriod}: {(DaysToComplete > 0 ? $"{ DaysToComplete.ToString() } { AppResource.DayTiny }" : Utility.DateRange(CourseStartDate, CourseEndDate))}";
        /// <summary>
        /// True only when a NotEnrollMessage exists and the status code is empty or not one of AP,
        /// RP, EX, NV, BL or X; a class with code "AP" never shows the message, whatever its text.
        /// </summary>
        public bool IsNotEnrollMessage
        {
            get
            {
                return (string.IsNullOrEmpty(this.EnrollmentStatusCode)
                    || !(this.EnrollmentStatusCode.Equals("AP")
                        || this.EnrollmentStatusCode.Equals("RP")
                        || this.EnrollmentStatusCode.Equals("EX")
                        || this.EnrollmentStatusCode.Equals("NV")
                        || this.EnrollmentStatusCode.Equals("BL")
                        || this.EnrollmentStatusCode.Equals("X")))
                    && !string.IsNullOrEmpty(this.NotEnrollMessage);
            }
        }
        /// <summary>
        /// Returns the warning icon when the not-enrolled message applies, otherwise an empty
        /// string converted implicitly to an ImageSource.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                if (IsNotEnrollMessage)
                    return ImageSource.FromFile("ic_report_problem.png");
                return "";
            }
        }
        /// <summary>
        /// Progress shows only for an enrolled class (EnrollmentID not 0) when no other message,
        /// status or approval notice takes its place.
        /// </summary>
        public bool ShowProgress
        {
            get
            {
                return !EnrollWhenFinished && !IsNotEnrollMessage && !ShowEnrollmentStatus && !ShowMessageApproval && EnrollmentID != 0;
            }
        }
        public bool ShowMessageApproval
        {
            get
            {
                return CourseAvaliabilityStatus == TypeCourseAvaliabilityStatus.AvaliableForApproval;
            }
        }
        public bool ShowMessageEnrollment
        {
            get
            {
                // Shown for enroll-when-finished classes, or when there is no not-enrolled
                // message, no visible status and no enrollment; an approval notice always
                // suppresses it.
                return !ShowMessageApproval && (EnrollWhenFinished || !(IsNotEnrollMessage || ShowEnrollmentStatus || this.EnrollmentID != 0));
            }
        }
        public string ProgressPercentFormated
        {
            get
            {
                // "N0" rounds to a whole number with culture grouping, e.g. 42.6 gives "43%".
                return $"{ProgressPercent.ToString("N0")}%";
            }
        }
        /// <summary>
        /// Hidden for enroll-when-finished classes, empty codes, codes "NS" and "DO", and classes
        /// awaiting approval; any other code is shown.
        /// </summary>
        public bool ShowEnrollmentStatus
        {
            get
            {
                return !(EnrollWhenFinished
                    || string.IsNullOrEmpty(EnrollmentStatusCode)
                    || EnrollmentStatusCode.Equals("NS")
                    || EnrollmentStatusCode.Equals("DO")
                    || ShowMessageApproval);
            }
        }
        public Color EnrollmentStatusColor => NorroTec.Core.Base.Utility.EnrollmentStatusColor(this.EnrollmentStatusCode);
        public bool EnrollWhenFinished
        {
            get
            {
                // Requires both the CanCourseStart functionality check and the
                // AvaliableForEnrollment status; either one alone gives false.
                return Functionality.ValidateFunctionality(TypeFunctionality.CanCourseStart) && CourseAvaliabilityStatus == TypeCourseAvaliabilityStatus.AvaliableForEnrollment;
            }
        }
        public string IconInfo
        {
            get
            {
                // When the ClassInfo functionality check fails, the plain arrow icon is used
                // regardless of Address; otherwise the info icon is enabled only when an Address
                // is present.
                return Functionality.ValidateFunctionality(TypeFunctionality.ClassInfo) ? (Address == null ? "ic_info_disabled.png" : "ic_info_enabled.png") : "ic_arrow_right.png";
            }
        }
        #endregion
    }
}
