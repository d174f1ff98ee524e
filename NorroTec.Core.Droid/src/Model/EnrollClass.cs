/*
 * Represents a user's enrollment in a class. It carries a status code, progress and profit
 * percentages with their minimums, lifecycle dates, permission flags and certificate links, and
 * read-only members turn these into colors, dates and labels for display. Status codes "EX" and
 * "X" select the expiration and cancel dates, and every other code uses the finalization date.
 * DateFormatted and Date make the same choice, so the label and the value agree. Progress and
 * profit share a three-band scheme: exactly zero, at or below the minimum, and above it.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using System;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    public class EnrollClass
    {
        public int ClassID { get; set; }

        public string ClassDescription { get; set; }

        public TypeCourseAvaliabilityStatus CourseAvaliabilityStatus { get; set; }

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

        /// <summary>
        /// The color lookup by status code is delegated to Utility.EnrollmentStatusColor.
        /// </summary>
        public Color EnrollmentStatusColor => Utility.EnrollmentStatusColor(EnrollmentStatusCode);

        /// <summary>
        /// Example: 5 becomes "5%", padded to "  5%"; 100 gives "100%" with no padding.
        /// </summary>
        public string ProfitPercentFormatted => $"{ProfitPercent.ToString("N0")}%".PadLeft(4, ' ');

        /// <summary>
        /// Picks the resource template by status code and fills it with the matching date in the
        /// short date form of the current culture.
        /// </summary>
        public string DateFormatted
        {
            get
            {
                switch (EnrollmentStatusCode)
                {
                    case "EX":
                        return string.Format(AppResource.DateExpirationIn, ExpireDate.ToShortDateString());
                    case "X":
                        return string.Format(AppResource.DateCanceledIn, CancelDate.ToShortDateString());
                    default:
                        return string.Format(AppResource.DateFinalizationIn, FinalizationDate.ToShortDateString());
                }
            }
        }

        /// <summary>
        /// Keep in step with DateFormatted: both switch on the same codes.
        /// </summary>
        public DateTime Date
        {
            get
            {
                switch (EnrollmentStatusCode)
                {
                    case "EX":
                        return ExpireDate;
                    case "X":
                        return CancelDate;
                    default:
                        return FinalizationDate;
                }
            }
        }
        /// <summary>
        /// Exactly zero shows light gray, anything up to and including MinProgressPercent shows
        /// yellow, and anything higher shows green. Example: with a minimum of 50, progress 50 is
        /// yellow and 51 is green.
        /// </summary>
        public Color ProgressColor
        {
            get
            {
                if (this.ProgressPercent == 0)
                {
                    return Color.FromHex("dfdfdf");
                }
                else if (this.ProgressPercent <= this.MinProgressPercent)
                {
                    return Color.FromHex("#ffcd00");
                }
                else
                {
                    return Color.Green;
                }
            }
        }

        /// <summary>
        /// Paired with ProgressColor: black text on the gray and yellow bands, white text on green.
        /// </summary>
        public Color ProgressTextColor
        {
            get
            {
                if (this.ProgressPercent == 0)
                {
                    return Color.Black;
                }
                else if (this.ProgressPercent <= this.MinProgressPercent)
                {
                    return Color.Black;
                }
                else
                {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// Same bands as ProgressColor but measured against MinProfitPercent, with dark red in
        /// place of yellow for the low band.
        /// </summary>
        public Color ProfitColor
        {
            get
            {
                if (this.ProfitPercent == 0)
                {
                    return Color.FromHex("dfdfdf");
                }
                else if (this.ProfitPercent <= this.MinProfitPercent)
                {
                    return Color.FromHex("#b30000");
                }
                else
                {
                    return Color.Green;
                }
            }
        }

        /// <summary>
        /// Black only when profit is exactly zero; the red and green bands both take white text.
        /// </summary>
        public Color ProfitTextColor
        {
            get
            {
                if (this.ProfitPercent == 0)
                {
                    return Color.Black;
                }
                else if (this.ProfitPercent <= this.MinProfitPercent)
                {
                    return Color.White;
                }
                else
                {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// WaitingApproval takes precedence over EnrollmentStatusDescription.
        /// </summary>
        public string StatusDescription
        {
            get
            {
                if (WaitingApproval)
                {
                    return AppResource.WaitingApproval;
                }
                else
                {
                    return EnrollmentStatusDescription;
                }
            }
        }
    }
}
