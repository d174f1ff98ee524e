/*
 * Serializable data contract that pairs a validity flag with a text content.
 */
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class AccessPeriod
    {
        [DataMember(Name = "IsValid")]
        public bool IsValid { get; set; }

        [DataMember(Name = "Content")]
        public string Content { get; set; }
    }
}
