/*
 * Adds subcategory id and name to CourseCategory, so one object carries both levels from
 * serialized data.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class CourseSubCategory : CourseCategory
    {
        [DataMember(Name = "SubCategoryID")]
        public int SubCategoryID { get; set; }
        [DataMember(Name = "SubCategoryName")]
        public string SubCategoryName { get; set; }
    }
}
