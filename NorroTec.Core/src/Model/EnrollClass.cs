/*
 * Describes one class a user is enrolled in: class data, enrollment status code, progress and
 * profit percentages with their minimums, key dates, certificate links and flags for the allowed
 * actions. The computed properties map these to display text and colours. DateFormatted and Date
 * pick a date by the same status codes, "EX" for expiry and "X" for cancellation, so the two must
 * be changed together.
 */
using System;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    public class EnrollClass
    {
        public int ClassID { get; set; }
        public string ClassDescription { get; set; }
        public Enum.TypeCourseAvaliabilityStatus CourseAvaliabilityStatus { get; set; }
        public string NotEnrollMessage { get; set; }

        public int EnrollmentID { get; set; }
        public string EnrollmentStatusCode { get; set; }
        public string EnrollmentStatusDescription { get; set; }
        public int EnrollmentStatusPriority { get; set; }
        public double ProgressPercent { get; set; }
        public double ProfitPercent { get; set; }
        public double MinProgressPercent { get; set; }
        public double MinProfitPercent { get; set; }

        public DateTime CreateDate { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public DateTime FinalizationDate { get; set; }
        public DateTime CancelDate { get; set; }

        public bool CanCourseStart { get; set; }
        public bool CanCancel { get; set; }
        public bool CanCourseTerminate { get; set; }
        public string CourseTerminatePendingsToVerbose { get; set; }        
        public bool WaitingApproval { get; set; }
        public bool CanVisiblePosTest { get; set; }
        public bool CanRealizePosTest { get; set; }

        public bool HasCertificate { get; set; }
        public string CertificateContentURL { get; set; }
        public string CertificateDownloadURL { get; set; }


        public Color EnrollmentStatusColor
        {
            get {
                // The colour for the status code comes from Utility.EnrollmentStatusColor; this
                // property only forwards the code.
                return NorroTec.Core.Base.Utility.EnrollmentStatusColor(this.EnrollmentStatusCode);
            }
        }

        public string ProfitPercentFormatted
        {
            get
            {
                // N0 rounds first, then the whole text including % is left-padded to four
                // characters: 7 gives "  7%", 45 gives " 45%" and 100 gives "100%".
                return $"{ProfitPercent.ToString("N0")}%".PadLeft(4, ' ');
            }
        }

        public string DateFormatted
        {
            get
            {
                // Expired enrollments show the expiry date and cancelled ones show the cancel
                // date. Any other code, null included, falls back to the finalization date.
                switch (EnrollmentStatusCode)
                {
                    case "EX": return string.Format(Resource.AppResource.DateExpirationIn, ExpireDate.ToShortDateString());
                    case "X": return string.Format(Resource.AppResource.DateCanceledIn, CancelDate.ToShortDateString());
                    default: return string.Format(Resource.AppResource.DateFinalizationIn, FinalizationDate.ToShortDateString());
                }
            }
        }

        public DateTime Date
        {
            get
            {
                // Makes the same choice as DateFormatted but returns the raw date instead of text.
                switch (EnrollmentStatusCode)
                {
                    case "EX": return ExpireDate;
                    case "X": return CancelDate;
                    default: return FinalizationDate;
                }
            }
        }

        public Color ProgressColor
        {
            get
            {
                // Zero is tested first, so zero progress gets the first hex colour even when
                // MinProgressPercent is also zero. Otherwise, with a minimum of 50, progress 50
                // counts as at the limit and gets the yellow hex colour, while 50.1 turns green.
                if (ProgressPercent == 0)
                {
                    return Color.FromHex("dfdfdf");
                }
                else if (ProgressPercent <= MinProgressPercent)
                {
                    return Color.FromHex("#ffcd00");
                }
                else
                {
                    return Color.Green;
                }
            }
        }

        public Color ProgressTextColor
        {
            get
            {
                // Follows ProgressColor's three bands: black text in the zero and
                // at-or-below-minimum bands, white text on green.
                if (ProgressPercent == 0)
                {
                    return Color.Black;
                }
                else if (ProgressPercent <= MinProgressPercent)
                {
                    return Color.Black;
                }
                else
                {
                    return Color.White;
                }
            }
        }

        public Color ProfitColor
        {
            get
            {
                // Uses the same banding as ProgressColor, but compares against MinProfitPercent
                // and uses the red hex colour for values at or under the minimum.
                if (ProfitPercent == 0)
                {
                    return Color.FromHex("dfdfdf");
                }
                else if (ProfitPercent <= MinProfitPercent)
                {
                    return Color.FromHex("#b30000");
                }
                else
                {
                    return Color.Green;
                }
            }
        }

        public Color ProfitTextColor
        {
            get
            {
                // Text is black only in the zero band; both other bands use white.
                if (ProfitPercent == 0)
                {
                    return Color.Black;
                }
                else if (ProfitPercent <= MinProfitPercent)
                {
                    return Color.White;
                }
                else
                {
                    return Color.White;
                }
            }
        }

        public string StatusDescription
        {
            get
            {
                // A pending approval overrides whatever description the enrollment status carries.
                if (WaitingApproval)
                {
                    return Resource.AppResource.WaitingApproval;
                }
                else
                {
                    return EnrollmentStatusDescription;
                }
            }
        }
    }
}
