/*
 * Deserialized library payload holding a category list and a document list. Either list stays null
 * when it is missing from the payload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NorroTec.Core.Model
{
    [DataContract]
    public class LibraryData
    {
        [DataMember(Name = "ListCategoryLibrary")]
        public List<Model.CategoryLibrary> ListCategoryLibrary { get; set; }

        [DataMember(Name = "ListDocumentLibrary")]
        public List<Model.DocumentLibrary> ListDocumentLibrary { get; set; }
    }
}
