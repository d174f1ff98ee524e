/*
 * Group of documents for a grouped list. The list holds the DocumentLibrary items and is labeled
 * with their library and category ids and descriptions.
 */
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class Library : List<DocumentLibrary>
    {
        public int LibraryId { get; set; }

        public string LibraryDescription { get; set; }

        public int CategoryId { get; set; }

        public string CategoryDescription { get; set; }
    }
}
