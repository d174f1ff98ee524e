/*
 * A list of library documents that also carries the ids and descriptions of its library and
 * category, so one instance forms one group.
 */
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class Library : List<DocumentLibrary> {
        public int LibraryId { get; set; }
        public string LibraryDescription { get; set; }
        public int CategoryId { get; set; }
        public string CategoryDescription { get; set; }
    }
}
