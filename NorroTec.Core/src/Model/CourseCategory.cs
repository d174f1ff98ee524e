/*
 * Data contract for a course category, mapping its id and name from same-named serialized members.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class CourseCategory
    {
        [DataMember(Name = "CategoryID")]
        public int CategoryID { get; set; }
        [DataMember(Name = "CategoryName")]
        public string CategoryName { get; set; }
    }
}
