/*
 * Holds one assessment row for a user's enrollment and derives display values from it: a status
 * color, a localized expiration text, a type label and a caption that joins user name and
 * enrollment id. The CourseType and AssessmentType codes drive both the color and the label, and
 * the course type "ASS" takes precedence over every assessment type except "R". SetCourseIcon
 * resolves CourseIconUrl against the server address that DataServer reports, or falls back to a
 * bundled image. AssessmentType groups Assessment items under one type code and repeats the same
 * label mapping for the group.
 */
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    public class Assessment : ModelBase
    {
        int rowNum;
        public int RowNum { get { return rowNum; } set { rowNum = value; } }
        public int CourseID { get; set; }
        public string CourseShortName { get; set; }
        string assessmentID;
        public string AssessmentID { get { return assessmentID; } set { assessmentID = value; } }
        public int AssessmentEfficacyID { get; set; }
        public int ClassID { get; set; }
        public string ClassDescription { get; set; }
        public int EnrollmentID { get; set; }
        public string EnrollmentGuid { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string CourseType { get; set; }
        public string AssessmentType { get; set; }
        public System.DateTime ExpirationDate { get; set; }
        string courseIconUrl;
        public string CourseIconUrl { get { return courseIconUrl; } set { courseIconUrl = value; } }
        public string TestContainerUrl { get; set; }
        public ImageSource CourseIcon { get; set; }

        /// <summary>
        /// Joins the user name with the localized enroll label and the id, e.g. UserName plus
        /// EnrollmentID 12 gives "{UserName} ({Enroll} 12)".
        /// </summary>
        public string UserNameWithEnrollmentID => $"{UserName} ({AppResource.Enroll} {EnrollmentID})";

        /// <summary>
        /// The checks run in order, so a course of type "ASS" always gets the first color, even
        /// when AssessmentType is "R"; only non-"ASS" courses with type "R" get the second color,
        /// and every other case gets the third.
        /// </summary>
        public Color StatusColor
        {
            get
            {
                if (CourseType == "ASS") return Color.FromHex("#00cbff");
                if (AssessmentType == "R") return Color.FromHex("#ff9100");
                return Color.FromHex("#9100ff");
            }
        }

        /// <summary>
        /// DateTime.MinValue is the default of an unset ExpirationDate, so an assessment with no
        /// expiry shows an empty string instead of a date.
        /// </summary>
        public string DateFormatted
        {
            get
            {
                if (ExpirationDate != System.DateTime.MinValue)
                {
                    return string.Format(AppResource.DateExpirationIn, ExpirationDate.ToShortDateString());
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// async void, so callers can't await it; CourseIcon is only assigned once the remote image
        /// load finishes. With no URL, the string is converted implicitly to a file ImageSource for
        /// the bundled course icon.
        /// </summary>
        async void SetCourseIcon()
        {
            if (!string.IsNullOrEmpty(CourseIconUrl))
            {
                DataServer ds = new DataServer();
                CourseIcon = await ImageUtility.SourceAsync($"{Utility.GetServerInstance(ds.GetServer(), false, true)}/{ CourseIconUrl }");
            }
            else
            {
                CourseIcon = "ic_course.png";
            }
        }

        /// <summary>
        /// An empty type gives an empty label. For "ASS" courses every type except "R" shows the
        /// ASS label, so "C" on an "ASS" course reads as ASS, not as type C. Codes outside C, R and
        /// E give an empty string.
        /// </summary>
        public string AssessmentTypeDescription
        {
            get
            {
                if (string.IsNullOrEmpty(AssessmentType)) return string.Empty;
                if (CourseType == "ASS" && AssessmentType != "R") return AppResource.ASS;
                switch (AssessmentType)
                {
                    case "C":
                        return AppResource.AssessmentTypeC;
                    case "R":
                        return AppResource.AssessmentTypeR;
                    case "E":
                        return AppResource.AssessmentTypeE;
                }
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// A list of Assessment items that share one type code; its label logic mirrors
    /// Assessment.AssessmentTypeDescription, so a change to one mapping needs the same change in
    /// the other.
    /// </summary>
    public class AssessmentType : System.Collections.Generic.List<Assessment>
    {
        public string AssessmentTypeCode { get; set; }
        public string CourseType { get; set; }
        public string AssessmentTypeDescription
        {
            get
            {
                if (string.IsNullOrEmpty(AssessmentTypeCode)) return string.Empty;
                if (CourseType == "ASS" && AssessmentTypeCode != "R") return AppResource.ASS;
                switch (AssessmentTypeCode)
                {
                    case "C":
                        return AppResource.AssessmentTypeC;
                    case "R":
                        return AppResource.AssessmentTypeR;
                    case "E":
                        return AppResource.AssessmentTypeE;
                }
                return string.Empty;
            }
        }
    }
}
