/*
 * Holds one assessment of an enrollment, with its score, attempt counts and status. Read-only
 * properties turn those values into display text and a colour, and they are recomputed from the
 * current values on every read.
 */
using System;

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
        public Enum.TypeEnrollmentAssessmentStatus StatusCode { get; set; }
        public string StatusName { get; set; }

        public bool IsCurrentAssessment { get; set; }
        public string CurrentAssessment { get; set; }
        public string EnrollmentGuid { get; set; }

        public Xamarin.Forms.Color StatusColor
        {
            get
            {
                // Only an approved test is green and only a failed one is red. Every other status
                // is grey, including any value not listed here.
                switch (StatusCode)
                {
                    case Enum.TypeEnrollmentAssessmentStatus.CourseTestApproved: return Xamarin.Forms.Color.Green;
                    case Enum.TypeEnrollmentAssessmentStatus.CourseTestNotApproved: return Xamarin.Forms.Color.Red;
                    case Enum.TypeEnrollmentAssessmentStatus.CourseTestMissingEssayScore: return Xamarin.Forms.Color.Gray;                    
                    case Enum.TypeEnrollmentAssessmentStatus.CourseTestToDo: return Xamarin.Forms.Color.Gray;
                    default: return Xamarin.Forms.Color.Gray;
                }
            }
        }
        
        public string AdditionalInformation
        {
            get
            {
                // Produces "<Required or Optional text> - <Try text> 2/3" from the resource
                // strings, with both counts formatted N0 in the current culture.
                return $"{ (Required ? Resource.AppResource.Required : Resource.AppResource.Optional) } - { Resource.AppResource.Try } { LastTryNumber.ToString("N0") }/{ MaxTryNumber.ToString("N0") }";
            }
        }

        public string PassingScoreFormatted
        {
            get
            {
                // N0 rounds to a whole number, and the padding then gives a three-character field:
                // 7 becomes " 7 ", 70 becomes "70 " and 100 stays "100". Wider values are not
                // trimmed.
                return PassingScore.ToString("N0").PadLeft(2, ' ').PadRight(3, ' ');
            }
        }

        public string ScoreFormatted
        {
            get
            {
                // Uses the same three-character layout as PassingScoreFormatted, so the two scores
                // line up.
                return Score.ToString("N0").PadLeft(2, ' ').PadRight(3, ' ');
            }
        }
    }
}
