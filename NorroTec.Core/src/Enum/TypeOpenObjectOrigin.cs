/*
 * Origins for opening an object; News and Library alias the values 1 and 2.
 */
using System;

namespace NorroTec.Core.Enum
{
    public enum TypeOpenObjectOrigin
    {
        NewsArticleRedirect = 1,
        Document = 2,
        News = NewsArticleRedirect,
        Library = Document
    }
}
