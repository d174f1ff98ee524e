/*
 * Data contract for a track enrollment record: the enroll and finalization dates arrive as text
 * and are parsed into DateTime properties, while status and progress are deserialized directly.
 * Status drives two display values, a localized description from AppResource and a color from
 * Colors.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Resource;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class TrackEnrolledHistory {
        /// <summary>
        /// The getter returns an empty string and the setter always parses, so a null, empty or
        /// malformed EnrollDate throws from DateTime.Parse instead of leaving the default value.
        /// </summary>
        [DataMember(Name = "EnrollDate")]
        public string EnrollDateStr {
            get { return String.Empty; }
            set { EnrollDate = DateTime.Parse(value); }
        }
        public DateTime EnrollDate { get; set; }

        [DataMember(Name = "Status")]
        public TrackStatus Status { get; set; }

        [DataMember(Name = "Progress")]
        public decimal Progress { get; set; }

        /// <summary>
        /// Unlike EnrollDate, a null or empty finalization date leaves the default value.
        /// </summary>
        [DataMember(Name = "FinalizationDate")]
        public string FinalizationDateStr {
            get { return String.Empty; }
            set { if (!String.IsNullOrEmpty(value)) FinalizationDate = DateTime.Parse(value); }
        }
        public DateTime FinalizationDate { get; set; }

        /// <summary>
        /// Maps each listed TrackStatus to its localized AppResource string; any other value,
        /// including an undefined integer cast to the enum, yields an empty string.
        /// </summary>
        public string StatusDescription {
            get {
                switch (Status) {
                    case TrackStatus.Enrolled: return AppResource.TrackStatusEnrolled;
                    case TrackStatus.Approved: return AppResource.TrackStatusApproved;
                    case TrackStatus.Reproved: return AppResource.TrackStatusReproved;
                    case TrackStatus.AwaitingApproval: return AppResource.TrackStatusAwaitingApproval;
                    case TrackStatus.WaitingServiceReopen: return AppResource.TrackStatusWaitingServiceReopen;
                    case TrackStatus.WaitingServiceCreateNew: return AppResource.TrackStatusWaitingServiceCreateNew;
                    case TrackStatus.Canceled: return AppResource.TrackStatusCanceled;
                    case TrackStatus.Expired: return AppResource.TrackStatusExpired;
                    case TrackStatus.Available: return AppResource.TrackStatusAvailable;
                    case TrackStatus.History: return AppResource.TrackStatusHistory;
                    default: return string.Empty;
                }
            }
        }
        /// <summary>
        /// Evaluated on each read, so a change to Status changes the color with no cached value.
        /// </summary>
        public Color StatusColor {
            get { return Colors.GetInstance().TrackStatusColor(Status); }
        }
    }
}
