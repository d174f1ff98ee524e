/*
 * Wraps the "DocumentsLibrary" controller: it lists and searches library documents, checks
 * document and broadcast flags, records viewing hits and loads single documents or category
 * contents. Each method builds a string dictionary of parameters and passes it with the ticket to
 * the inherited Execute. It then turns the text reply into a list, an object or a bool. Each
 * method first sets the shared offlineAccess field, because that field is instance state and would
 * otherwise carry over from the previous call.
 */
using System;
using System.Collections.Generic;
using System.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Definitions;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiDocumentsLibrary : CallServer
    {
        public ApiDocumentsLibrary(Server server)
        {
            controller = "DocumentsLibrary";
            this.server = server;
            offlineAccess = false;
        }

        /// <summary>
        /// The set of parameters sent depends on which functionalities
        /// Functionality.ValidateFunctionality reports as enabled. The method always returns a
        /// list, which is empty when nothing comes back.
        /// </summary>
        public List<DocumentLibrary> GetListDocumentLibrary(string ticket, string categoriesid, string tags, Page.SortLibraryPage.SortLibraryField sortField, int pageIndex, int pageCount, string textSearch = null, int documentId = 0)
        {
            offlineAccess = false;
            List<DocumentLibrary> documents = new List<DocumentLibrary>();
            Dictionary<string, string> pars = new Dictionary<string, string>();
            // Sends categoriesid when one is given or when category filtering is enabled. In the
            // second case an empty string is sent: a null categoriesid with LibrariesByCategories
            // on yields "categoriesid" = "".
            if (!string.IsNullOrEmpty(categoriesid) || Functionality.ValidateFunctionality(Enum.TypeFunctionality.LibrariesByCategories))
            {
                pars.Add("categoriesid", string.IsNullOrEmpty(categoriesid) ? string.Empty : categoriesid);
            }

            // Uses the same rule as categories: tags are sent when given, or as an empty string
            // when LibrariesByTags is on.
            if (!string.IsNullOrEmpty(tags) || Functionality.ValidateFunctionality(Enum.TypeFunctionality.LibrariesByTags))
            {
                pars.Add("tags", string.IsNullOrEmpty(tags) ? string.Empty : tags);
            }

            // Paging, search and sort parameters are added only when the infinite-list
            // functionality is on. Otherwise pageIndex, pageCount, textSearch and sortField are
            // ignored.
            if (Functionality.ValidateFunctionality(Enum.TypeFunctionality.InfinityListLibrary))
            {
                pars.Add("pageIndex", pageIndex.ToString());
                pars.Add("pageCount", pageCount.ToString());
                // The search text is sent upper-cased, and a null or empty search becomes an empty
                // string.
                pars.Add("textSearch", string.IsNullOrEmpty(textSearch) ? string.Empty : textSearch.ToUpper());
                pars.Add("sortField", sortField.ToString());
            }

            // documentId is sent only when the QrCode functionality is on, and as "0" when the
            // caller left the default.
            if (Functionality.ValidateFunctionality(Enum.TypeFunctionality.QrCode))
            {
                pars.Add("documentId", documentId.ToString());
            }

            // An empty dictionary is passed as null, so a call with every functionality off sends
            // no parameters at all.
            string ret = Execute("GetListDocumentLibrary", pars.Count == 0 ? null : pars, ticket);
            if (!string.IsNullOrEmpty(ret))
            {
                // A non-empty reply is deserialized as-is; a null result, as from a literal "null"
                // reply, adds nothing.
                List<DocumentLibrary> list = JSONSerializer<List<DocumentLibrary>>.DeSerialize(ret);
                if (list != null)
                {
                    documents.AddRange(list);
                }
            }

            return documents;
        }

        public bool IsDocumentMobile(string ticket, int? documentId)
        {
            offlineAccess = false;

            // A missing documentId is sent as a parameter with a null value rather than being left
            // out.
            Dictionary<string, string> pars = new Dictionary<string, string>
            {
                { "documentId", !documentId.HasValue ? null : documentId.ToString() }
            };

            string ret = Execute("IsDocumentMobile", pars.Count == 0 ? null : pars, ticket);
            // The raw reply text goes straight to ValBool. An empty reply gives false.
            return string.IsNullOrEmpty(ret) ? false : Core.Base.Utility.ValBool(ret, false);
        }

        /// <summary>
        /// Parses the reply as JSON and converts the parsed value back to text before ValBool reads
        /// it. A reply that is not valid JSON makes JsonValue.Parse throw out of the method.
        /// </summary>
        public bool ValidateExecutionBroadcastApp(string ticket, int mediaServerId)
        {
            offlineAccess = false;
            bool ret = false;

            Dictionary<string, string> pars = new Dictionary<string, string>
            {
                { "mediaServerId", mediaServerId.ToString() }
            };

            string retother = Execute("ValidateExecutionBroadcastApp", pars, ticket);
            if (!string.IsNullOrEmpty(retother))
            {
                ret = Base.Utility.ValBool(JsonValue.Parse(retother).ToString(), false);
            }

            return ret;
        }

        public void SaveHit(string ticket, bool isBroadcast, int documentId, double percentage)
        {
            offlineAccess = false;

            // The percentage is formatted with the invariant culture, so 0.5 is always sent as
            // "0.5" and never as "0,5" under a culture that uses a comma.
            Dictionary<string, string> pars = new Dictionary<string, string>
            {
                { "isBroadcast", isBroadcast.ToString() },
                { "documentId", documentId.ToString() },
                { "percentage", percentage.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            };

            // The reply is ignored, so a hit that fails on the server is not reported to the
            // caller.
            Execute("SaveHit", pars, ticket);
        }

        public bool LibraryCategoryPage(string ticket)
        {
            // This is the one method in this class that sets offlineAccess to true before calling
            // Execute.
            offlineAccess = true;
            bool ret = false;

            string retother = Execute("LibraryCategoryPage", null, ticket);
            if (!string.IsNullOrEmpty(retother))
            {
                ret = Base.Utility.ValBool(JsonValue.Parse(retother).ToString(), false);
            }

            return ret;

        }

        /// <summary>
        /// Returns categories and documents in a single untyped list: every category first, then
        /// every document. Callers must check each item's type.
        /// </summary>
        public List<object> GetCategoryDocument(string ticket, string textSearch, string tags, int? categoryId)
        {
            offlineAccess = false;
            List<object> datas = new List<object>();
            Dictionary<string, string> pars = new Dictionary<string, string>
            {
                { "textSearch", textSearch },
                { "tags", tags },
                { "categoryId", !categoryId.HasValue ? null : categoryId.Value.ToString() }
            };

            string ret = Execute("GetCategoryDocument", pars, ticket);
            if (!string.IsNullOrEmpty(ret))
            {
                // The reply holds both lists in one LibraryData object. Both lists are read
                // without a null check.
                LibraryData result = JSONSerializer<LibraryData>.DeSerialize(ret);

                if (result.ListCategoryLibrary.Count > 0)
                {
                    datas.AddRange(result.ListCategoryLibrary);
                }

                if (result.ListDocumentLibrary.Count > 0)
                {
                    datas.AddRange(result.ListDocumentLibrary);
                }
            }

            return datas;
        }

        public DocumentLibrary GetDocumentById(string ticket, int documentId)
        {
            offlineAccess = false;

            Dictionary<string, string> pars = new Dictionary<string, string>
            {
                { "documentId", documentId.ToString() }
            };

            string ret = Execute("GetDocumentById", pars, ticket);
            if (!string.IsNullOrEmpty(ret))
            {
                // Returns whatever the deserializer yields. The method returns null only when the
                // reply is empty.
                return JSONSerializer<DocumentLibrary>.DeSerialize(ret);
            }

            return null;
        }
    }
}
