/*
 * Wraps the document library calls. Each method builds a string dictionary of parameters and sends
 * it with the ticket through Execute, then turns the text reply into a list, an object or a flag.
 * Most methods assign offlineAccess themselves before calling, so the value in effect is the one
 * the running method set, not the constructor's. Which optional parameters go out for the library
 * list depends on Functionality switches that are checked at call time.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using System.Collections.Generic;
using System.Json;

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
        /// Example: with categoriesid "5", no tags and only InfinityListLibrary enabled, this sends
        /// categoriesid, pageIndex, pageCount, the upper-cased textSearch and sortField as its enum
        /// name. With no switch on and no filter given, the dictionary stays empty and null is
        /// passed instead.
        /// </summary>
        public List<DocumentLibrary> GetListDocumentLibrary(string ticket, string categoriesid, string tags, Page.SortLibraryPage.SortLibraryField sortField, int pageIndex, int pageCount, string textSearch, int documentId = 0)
        {
            // start process
            offlineAccess = false;
            var result = new List<DocumentLibrary>();

            // parameters
            var parameters = new Dictionary<string, string>();
            // A filter goes out when the caller supplied it or when its functionality is enabled.
            // In the second case a missing value is sent as an empty string rather than left out.
            if (!string.IsNullOrEmpty(categoriesid) || Functionality.ValidateFunctionality(TypeFunctionality.LibrariesByCategories))
                parameters.Add("categoriesid", (string.IsNullOrEmpty(categoriesid) ? string.Empty : categoriesid));
            if (!string.IsNullOrEmpty(tags) || Functionality.ValidateFunctionality(TypeFunctionality.LibrariesByTags))
                parameters.Add("tags", (string.IsNullOrEmpty(tags) ? string.Empty : tags));
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListLibrary))
            {
                parameters.Add("pageIndex", pageIndex.ToString());
                parameters.Add("pageCount", pageCount.ToString());
                parameters.Add("textSearch", (string.IsNullOrEmpty(textSearch) ? string.Empty : textSearch.ToUpper()));
                parameters.Add("sortField", sortField.ToString());
            }
            // documentId is sent whenever QrCode is enabled, so the default 0 goes out when the
            // caller passed none.
            if (Functionality.ValidateFunctionality(TypeFunctionality.QrCode))
            {
                parameters.Add("documentId", documentId.ToString());
            }

            // excute
            var response = Execute("GetListDocumentLibrary", (parameters.Count == 0 ? null : parameters), ticket);
            // The literal text "null" is treated like an empty reply, which leaves the list empty
            // instead of being deserialized.
            if (!string.IsNullOrEmpty(response) && response != "null")
                result.AddRange(JSONSerializer<List<DocumentLibrary>>.DeSerialize(response));

            // result
            return result;
        }

        public bool IsDocumentMobile(string ticket, int? documentId)
        {
            // start process
            offlineAccess = false;
            var ok = false;

            var parameters = new Dictionary<string, string>();
            // A null documentId is still added as a key, with a null value.
            parameters.Add("documentId", documentId.HasValue ? documentId.ToString() : null);

            // excute
            var response = Execute("IsDocumentMobile", (parameters.Count == 0 ? null : parameters), ticket);
            // The raw reply goes straight to ValBool; an empty reply, or one ValBool can't read,
            // yields false.
            if (!string.IsNullOrEmpty(response))
                ok = Utility.ValBool(response, false);

            // result
            return ok;   
        }

        public bool ValidateExecutionBroadcastApp(string ticket, int mediaServerId)
        {
            // start process
            offlineAccess = false;
            var ok = false;

            var parameters = new Dictionary<string, string>();
            parameters.Add("mediaServerId", mediaServerId.ToString());

            // excute
            var response = Execute("ValidateExecutionBroadcastApp", parameters, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                // Unlike IsDocumentMobile, this parses the reply as JSON and turns it back into
                // text before ValBool reads it.
                var data = JsonValue.Parse(response).ToString();
                ok = Utility.ValBool(data, false);
            }

            // result
            return ok;
        }

        /// <summary>
        /// The reply is read into a variable and discarded, so the caller gets nothing to check
        /// whether the hit was stored.
        /// </summary>
        public void SaveHit(string ticket, bool isBroadcast, int documentId, double percentage)
        {
            // start process
            offlineAccess = false;

            // parameters
            var parameters = new Dictionary<string, string>();
            parameters.Add("isBroadcast", isBroadcast.ToString());
            parameters.Add("documentId", documentId.ToString());
            // percentage is formatted with the invariant culture, so the decimal separator is a
            // dot.
            parameters.Add("percentage", percentage.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // excute
            var response = Execute("SaveHit", parameters, ticket);
        }

        /// <summary>
        /// The only method in this class that switches offlineAccess on before calling.
        /// </summary>
        public bool LibraryCategoryPage(string ticket)
        {
            // start process
            offlineAccess = true;
            var ok = false;

            // excute
            var response = Execute("LibraryCategoryPage", null, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                var data = JsonValue.Parse(response).ToString();
                ok = Utility.ValBool(data, false);
            }

            // result
            return ok;
        }

        /// <summary>
        /// Returns an untyped list with every category from the reply followed by every document,
        /// so callers must tell the items apart by type. Null search values are sent as null
        /// entries.
        /// </summary>
        public List<object> GetCategoryDocument(string ticket, string textSearch, string tags, int? categoryId)
        {
            // start process
            offlineAccess = false;
            var result = new List<object>();
            var complement =  new LibraryData();

            // parameters
            var parameters = new Dictionary<string, string>();
            parameters.Add("textSearch", textSearch);
            parameters.Add("tags", tags);
            parameters.Add("categoryId", categoryId.HasValue ? categoryId.Value.ToString() : null);

            // excute
            var response = Execute("GetCategoryDocument", parameters, ticket);
            if (!string.IsNullOrEmpty(response))
            {
                // An empty reply leaves the result empty; a non-empty one replaces the fresh
                // LibraryData created above.
                complement = JSONSerializer<LibraryData>.DeSerialize(response);
                if (complement.ListCategoryLibrary.Count > 0)
                    result.AddRange(complement.ListCategoryLibrary);
                if (complement.ListDocumentLibrary.Count > 0)
                    result.AddRange(complement.ListDocumentLibrary);
            }

            // result
            return result;
        }

        /// <summary>
        /// Returns null only for an empty reply; the text "null" is passed on to the deserializer.
        /// </summary>
        public DocumentLibrary GetDocumentById(string ticket, int documentId)
        {
            // start process
            offlineAccess = false;

            // parameters
            var parameters = new Dictionary<string, string>() { { "documentId", documentId.ToString() } };

            // excute
            var response = Execute("GetDocumentById", parameters, ticket);

            // Verifique se o documento a ser retornado é vazio
            if (!string.IsNullOrEmpty(response))
                return JSONSerializer<DocumentLibrary>.DeSerialize(response);
            else
                return null;

        }

    }
}
