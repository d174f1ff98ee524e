/*
 * Deserialized settings and count for a meeting listing: module id, visibility string, days ahead,
 * display order and quantity. It has no logic of its own.
 */
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class MeetingCount
    {
        [DataMember(Name = "LoadableModuleId")]
        public int LoadableModuleId { get; set; }

        [DataMember(Name = "VisibleOnSystemModule")]
        public string VisibleOnSystemModule { get; set; }

        [DataMember(Name = "DaysAhead")]
        public int DaysAhead { get; set; }

        [DataMember(Name = "Order")]
        public int Order { get; set; }

        [DataMember(Name = "Quantity")]
        public int Quantity { get; set; }
    }
}
