/*
 * Serialized payload holding the category list and the flat document list, whose entries
 * DocumentLibrary maps.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class LibraryData
    {
        [DataMember(Name = "ListCategoryLibrary")]
        public List<CategoryLibrary> ListCategoryLibrary { get; set; }
        [DataMember(Name = "ListDocumentLibrary")]
        public List<DocumentLibrary> ListDocumentLibrary { get; set; }
    }
}
