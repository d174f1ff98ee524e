/*
 * Data contracts for a course category and a subcategory; the subcategory inherits CategoryID and
 * CategoryName, so one serialized subcategory carries the category ID and name alongside its own
 * subcategory ID and name.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Xamarin.Forms.Internals;

namespace NorroTec.Core.Model {
    [DataContract]
    public class CourseCategory {
        [DataMember(Name = "CategoryID")]
        public int CategoryID { get; set; }

        [DataMember(Name = "CategoryName")]
        public string CategoryName { get; set; }
    }

    [DataContract]
    public class CourseSubCategory : CourseCategory {
        [DataMember(Name = "SubCategoryID")]
        public int SubCategoryID { get; set; }

        [DataMember(Name = "SubCategoryName")]
        public string SubCategoryName { get; set; }
    }
}
