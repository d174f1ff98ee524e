/*
 * Data contract of five text fields for a course cover (description, objectives, bibliography,
 * program and audience), each serialized under the exact member name given in its DataMember
 * attribute.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class CourseCoverInfo {
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "Objectives")]
        public string Objectives { get; set; }

        [DataMember(Name = "Bibliografy")]
        public string Bibliografy { get; set; }

        [DataMember(Name = "Program")]
        public string Program { get; set; }

        [DataMember(Name = "Audience")]
        public string Audience { get; set; }
    }
}
