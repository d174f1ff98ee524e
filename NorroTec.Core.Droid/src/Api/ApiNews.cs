/*
 * Reads news from the server's "News" controller through the synchronous Execute call, passing
 * every argument as a string. Both methods treat an empty body or the literal "null" as no data.
 * The list method returns an empty list in that case, and the single-item method returns null.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Collections.Generic;

namespace NorroTec.Core.Api
{
    internal class ApiNews : CallServer
    {
        public ApiNews(Server server)
        {
            this.controller = "News";

            this.server = server;
        }

        /// <summary>
        /// pageNumber and rowsPage are only turned into strings and passed on, so a paging rule
        /// applies only if the server has one.
        /// </summary>
        public List<News> GetListNews(string ticket, string searchText, int pageNumber, int rowsPage)
        {
            var response = new List<News>();

            var parameters = new Dictionary<string, string>
            {
                { "searchText", searchText },
                { "pageNumber", pageNumber.ToString() },
                { "rowsPage", rowsPage.ToString() }
            };

            var content = Execute("GetListNews", parameters, ticket);

            // With no content the caller gets an empty list and never null.
            if (!string.IsNullOrEmpty(content) && content != "null")
            {
                response.AddRange(JSONSerializer<List<News>>.DeSerialize(content));
            }

            return response;
        }

        /// <summary>
        /// Returns the deserialized article, or null when the server sends nothing for
        /// newsArticleId.
        /// </summary>
        public News GetNews(string ticket, int newsArticleId)
        {
            var parameters = new Dictionary<string, string>
            {
                { "newsArticleId", newsArticleId.ToString() }
            };

            var content = Execute("GetNews", parameters, ticket);

            if (!string.IsNullOrEmpty(content) && content != "null")
            {
                return JSONSerializer<News>.DeSerialize(content);
            }

            return null;
        }
    }
}
