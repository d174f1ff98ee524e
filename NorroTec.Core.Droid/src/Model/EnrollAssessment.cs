/*
 * Describes one assessment within an enrollment and derives colors and padded text for a list row
 * from its status, attempt counts and scores.
 */
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using Xamarin.Forms;
using NorroTec.Core.Base;
using NorroTec.Core.Page;
using NorroTec.Core.Component;
using NorroTec.Core.Resource;

namespace NorroTec.Core.Model
{
    public class EnrollAssessment
    {
        public string AssessmentID { get; set; }

        public string Description { get; set; }

        public string AssessmentType { get; set; }

        public bool Required { get; set; }

        public double PassingScore { get; set; }

        public double Score { get; set; }

        public int LastTryNumber { get; set; }

        public int MaxTryNumber { get; set; }

        public TypeEnrollmentAssessmentStatus StatusCode { get; set; }

        public string StatusName { get; set; }

        public bool IsCurrentAssessment { get; set; }

        public string CurrentAssessment { get; set; }

        public string EnrollmentGuid { get; set; }

        /// <summary>
        /// Approved maps to green and not approved to red. The missing-essay status and every other
        /// value fall back to gray.
        /// </summary>
        public Color StatusColor
        {
            get
            {
                switch (StatusCode)
                {
                    case TypeEnrollmentAssessmentStatus.CourseTestApproved: return Color.Green;
                    case TypeEnrollmentAssessmentStatus.CourseTestNotApproved: return Color.Red;
                    case TypeEnrollmentAssessmentStatus.CourseTestMissingEssayScore: return Color.Gray;

                    default: return Color.Gray;
                }
            }
        }

        /// <summary>
        /// Example: Required true, LastTryNumber 2 and MaxTryNumber 3 give the Required resource
        /// text, then " - ", then the Try text, then "2/3".
        /// </summary>
        public string AdditionalInformation => string.Format("{0} - {1} {2}/{3}", Required ? AppResource.Required : AppResource.Optional, AppResource.Try, LastTryNumber.ToString("N0"), MaxTryNumber.ToString("N0"));

        /// <summary>
        /// N0 rounds to a whole number, then padding widens short results: 7 becomes " 7 ", 70
        /// becomes "70 ", and 100 stays "100". ScoreFormatted pads the same way, so the two line up
        /// in a column.
        /// </summary>
        public string PassingScoreFormatted => PassingScore.ToString("N0").PadLeft(2, ' ').PadRight(3, ' ');

        public string ScoreFormatted => Score.ToString("N0").PadLeft(2, ' ').PadRight(3, ' ');
    }
}
