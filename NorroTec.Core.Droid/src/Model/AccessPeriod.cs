/*
 * Data contract holding a validity flag and a content string, serialized under the member names
 * "IsValid" and "Content".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class AccessPeriod {
        [DataMember(Name = "IsValid")]
        public bool IsValid { get; set; }
        [DataMember(Name = "Content")]
        public string Content { get; set; }
    }
}
