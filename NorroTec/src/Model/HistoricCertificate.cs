/*
 * Certificate record that GetLastCertificateDetail deserializes, with the upper-case DataMember
 * names mapping the reply's keys onto these properties. EnrollmentId and HistoryId are nullable,
 * so a missing or null key leaves them null instead of zero.
 */
using System.Runtime.Serialization;

using NorroTec.Core.Model;
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using System.Json;

namespace NorroTec.Model
{
    [DataContract]
    public class HistoricCertificate
    {
        [DataMember(Name = "ID")]
        public int Id { get; set; }

        [DataMember(Name = "USERID")]
        public int UserId { get; set; }

        [DataMember(Name = "ITEMID")]
        public int ItemId { get; set; }

        [DataMember(Name = "ITEMTYPE")]
        public string ItemType { get; set; }

        [DataMember(Name = "CERTIFICATEPATH")]
        public string CertificatePath { get; set; }

        [DataMember(Name = "DESCRIPTION")]
        public string Description { get; set; }

        [DataMember(Name = "ENROLLMENTID")]
        public int? EnrollmentId { get; set; }

        [DataMember(Name = "HISTORYID")]
        public int? HistoryId { get; set; }
    }
}
