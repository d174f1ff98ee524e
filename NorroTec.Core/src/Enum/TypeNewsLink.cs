/*
 * Link targets of a news item: none, course or document.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeNewsLink
    {
        None = 0,
        Course = 1,
        Document = 2
    }

}
