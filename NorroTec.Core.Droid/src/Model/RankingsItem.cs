/*
 * Maps one ranking entry from a data contract: a region, the numeric position held there, and a
 * domain family string.
 */
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class RankingsItem
    {
        [DataMember(Name = "region")]
        public string Region { get; set; }
        [DataMember(Name = "position")]
        public long Position { get; set; }
        [DataMember(Name = "domainFamily")]
        public string DomainFamily { get; set; }
    }
}
