/*
 * A list of arbitrary items that also carries a title and a description, so one instance can act
 * as a headed group. DescriptionVisible is false when the description is null or empty.
 */
using System;
using System.Collections.Generic;

namespace NorroTec.Core.Model
{
    public class EnrollClassHeader : List<Object>
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool DescriptionVisible
        {
            get {
                return !string.IsNullOrEmpty(this.Description);
            }
        }
    }
}
