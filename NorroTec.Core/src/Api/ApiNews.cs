/*
 * Reads news from the "News" controller: a paged, searchable list, a single article by id, and a
 * link looked up by code. Each method sends its parameters with the ticket and deserializes the
 * JSON reply. Empty or "null" replies give an empty list or null.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using NorroTec.Core.Page;
using System.Collections.Generic;
using System.Json;

namespace NorroTec.Core.Api
{
    /// <summary>
    /// Is internal, so only code inside this assembly can create it.
    /// </summary>
    internal class ApiNews : CallServer
    {
        public ApiNews(Server server)
        {
            controller = "News";
            this.server = server;
        }

        /// <summary>
        /// pageNumber and rowsPage are passed through unchecked. A null searchText is sent as a
        /// parameter with a null value.
        /// </summary>
        public List<Model.News> GetListNews(string ticket, string searchText, int pageNumber, int rowsPage)
        {
            List<Model.News> news = new List<Model.News>();
            Dictionary<string, string> pars = new Dictionary<string, string>()
            {
                { "searchText", searchText },
                { "pageNumber",pageNumber.ToString() },
                { "rowsPage",rowsPage.ToString() }
            };

            string ret = Execute("GetListNews", pars, ticket);
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                news.AddRange(JSONSerializer<List<Model.News>>.DeSerialize(ret));
            }

            return news;
        }
        /// <summary>
        /// Returns null when the article reply is empty or the literal text "null".
        /// </summary>
        public Model.News GetNews(string ticket, int newsArticleId)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>()
            {
                { "newsArticleId", newsArticleId.ToString() }
            };

            string ret = Execute("GetNews", pars, ticket);
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                return JSONSerializer<Model.News>.DeSerialize(ret);
            }

            return null;
        }

        /// <summary>
        /// Looks up a news link by the code given, returning null when the reply is empty or
        /// "null".
        /// </summary>
        public Model.NewsLink GetNewsLink(string ticket, string code)
        {
            Dictionary<string, string> pars = new Dictionary<string, string>()
            {
                { "code", code }
            };

            string ret = Execute("GetNewsLink", pars, ticket);
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {
                return JSONSerializer<Model.NewsLink>.DeSerialize(ret);
            }

            return null;

        }
    }
}
