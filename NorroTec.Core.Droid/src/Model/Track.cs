/*
 * Describes one track read through a data contract, with its enroll date arriving as text. Its
 * Status enum drives three display values: a localized status name, a localized helper text, and a
 * color taken from the shared Colors instance. A status missing from the switches yields an empty
 * string for both texts.
 */
using System;
using System.Runtime.Serialization;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using Xamarin.Forms;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class Track
    {
        [DataMember(Name = "TrackId")]
        public int TrackId { get; set; }
        [DataMember(Name = "ExternalCode")]
        public string ExternalCode { get; set; }
        [DataMember(Name = "TrackName")]
        public string TrackName { get; set; }
        [DataMember(Name = "CategoryName")]
        public string CategoryName { get; set; }
        
        [DataMember(Name = "EnrollDate")]
        public string EnrollDateStr
        {
            get { return string.Empty; }
            set { EnrollDate = DateTime.Parse(value); }
        }
        public DateTime EnrollDate { get; set; }
        [DataMember(Name = "IconUrl")]
        public string IconUrl { get; set; }
        [DataMember(Name = "Status")]
        public TrackStatus Status { get; set; }
        [DataMember(Name = "AllowCertificate")]
        public bool AllowCertificate { get; set; }
        [DataMember(Name = "UrlCertificateView")]
        public string UrlCertificateView { get; set; }
        [DataMember(Name = "UrlCertificateDownload")]
        public string UrlCertificateDownload { get; set; }
        /// <summary>
        /// Has no DataMember attribute, so it is not filled from the contract and stays null until
        /// assigned.
        /// </summary>
        public ImageSource Icon { get; set; }
        /// <summary>
        /// Maps each listed status to its localized name in AppResource; a new TrackStatus value
        /// needs a case here or it shows as an empty string.
        /// </summary>
        public string StatusDescription
        {
            get
            {
                switch (this.Status)
                {
                    case TrackStatus.Enrolled:
                        return AppResource.TrackStatusEnrolled;
                    case TrackStatus.Approved:
                        return AppResource.TrackStatusApproved;
                    case TrackStatus.Reproved:
                        return AppResource.TrackStatusReproved;
                    case TrackStatus.AwaitingApproval:
                        return AppResource.TrackStatusAwaitingApproval;
                    case TrackStatus.WaitingServiceReopen:
                        return AppResource.TrackStatusWaitingServiceReopen;
                    case TrackStatus.WaitingServiceCreateNew:
                        return AppResource.TrackStatusWaitingServiceCreateNew;
                    case TrackStatus.Canceled:
                        return AppResource.TrackStatusCanceled;
                    case TrackStatus.Expired:
                        return AppResource.TrackStatusExpired;
                    case TrackStatus.Available:
                        return AppResource.TrackStatusAvailable;
                    case TrackStatus.History:
                        return AppResource.TrackStatusHistory;
                    default:
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// Mirrors StatusDescription with the helper texts. History returns the same
        /// TrackStatusHistory resource as StatusDescription, and unlisted statuses return an empty
        /// string.
        /// </summary>
        public string StatusHelper
        {
            get
            {
                switch (this.Status)
                {
                    case TrackStatus.Enrolled:
                        return AppResource.TrackStatusEnrolledHelper;
                    case TrackStatus.Approved:
                        return AppResource.TrackStatusApprovedHelper;
                    case TrackStatus.Reproved:
                        return AppResource.TrackStatusReprovedHelper;
                    case TrackStatus.AwaitingApproval:
                        return AppResource.TrackStatusAwaitingApprovalHelper;
                    case TrackStatus.WaitingServiceReopen:
                        return AppResource.TrackStatusWaitingServiceReopenHelper;
                    case TrackStatus.WaitingServiceCreateNew:
                        return AppResource.TrackStatusWaitingServiceCreateNewHelper;
                    case TrackStatus.Canceled:
                        return AppResource.TrackStatusCanceledHelper;
                    case TrackStatus.Expired:
                        return AppResource.TrackStatusExpiredHelper;
                    case TrackStatus.Available:
                        return AppResource.TrackStatusAvailableHelper;
                    case TrackStatus.History:
                        return AppResource.TrackStatusHistory;
                    default:
                        return string.Empty;
                }
            }
        }
        /// <summary>
        /// Recomputed on every read by asking the Colors singleton to map the current Status, so it
        /// follows later changes to Status.
        /// </summary>
        public Color StatusColor => Colors.GetInstance().TrackStatusColor(this.Status);
    }
}
