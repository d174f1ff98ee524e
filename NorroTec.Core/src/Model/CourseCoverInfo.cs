/*
 * Data contract holding the descriptive text blocks of a course cover: description, objectives,
 * bibliography, program and audience, each read from the serialized member named in its attribute.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class CourseCoverInfo
    {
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
