/*
 * Group for a grouped list: the items are the list itself, with a title and an optional
 * description that shows only when non-empty.
 */
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class EnrollClassHeader : List<object>
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool DescriptionVisible => !string.IsNullOrEmpty(Description);
    }
}
