/*
 * Fetches the user's app notifications, adding paging and search parameters only when
 * infinite-list notifications are enabled.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Model;
using System.Collections.Generic;

namespace NorroTec.Core.Api
{
    public class ApiNotificationApp : CallServer
    {
        public ApiNotificationApp(Server server)
        {
            controller = "NotificationApp";
            this.server = server;
        }

        public List<NotificationApp> GetListNotificationApp(string ticket, int pageIndex, int pageCount, string textSearch)
        {
            var result = new List<NotificationApp>();

            var parameters = new Dictionary<string, string>();
            // With this switch off, no parameters are added and null is passed to Execute, so the
            // call carries no paging or search.
            if (Functionality.ValidateFunctionality(Core.Enum.TypeFunctionality.InfinityListNotification))
            {
                parameters.Add("pageIndex", pageIndex.ToString());
                parameters.Add("pageCount", pageCount.ToString());
                // The search text is upper-cased; a null or empty value is sent as an empty
                // string.
                parameters.Add("textSearch", string.IsNullOrEmpty(textSearch) ? string.Empty : textSearch.ToUpper());
            }

            var response = Execute("GetListNotificationApp", (parameters.Count == 0 ? null : parameters), ticket);

            if (!string.IsNullOrEmpty(response))
                result.AddRange(JSONSerializer<List<NotificationApp>>.DeSerialize(response) ?? new List<NotificationApp>());

            return result;
        }
    }
}
