/*
 * Catalog is one flat row joining domain, category, subcategory and course data for a course
 * version.
 */
using NorroTec.Core.Enum;

namespace NorroTec.Core.Model
{
    public class Catalog
    {
        public int CatalogID { get; set; }
        public int DomainID { get; set; }
        public string DomainName { get; set; }
        public int CategoryID { get; set; }
        public string CategoryDescription { get; set; }
        public int SubCategoryID { get; set; }
        public string SubCategoryDescription { get; set; }
        public int CourseID { get; set; }
        public string CourseType { get; set; }
        public string CourseLongName { get; set; }
        public string CourseShortName { get; set; }
        public string CourseExternalCode { get; set; }
        public int Version { get; set; }
        public string Objectives { get; set; }
    }

    /// <summary>
    /// A list of Catalog rows that also carries a category id and description, so the list itself
    /// can serve as a labeled group.
    /// </summary>
    public class CategoryCatalog : System.Collections.Generic.List<Catalog>
    {
        public int CategoryID { get; set; }
        public string CategoryDescription { get; set; }
    }
}
