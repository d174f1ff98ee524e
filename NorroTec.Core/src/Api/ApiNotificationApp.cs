/*
 * Fetches the app's notifications from the NotificationApp controller and marks one as clicked.
 * The list call passes string parameters through the synchronous Execute, while the click call
 * posts an anonymous object through ExecutePostAsync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Definitions;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiNotificationApp : CallServer
    {
        public ApiNotificationApp(Server server)
        {
            // offlineAccess is never assigned in this class, so it keeps whatever value CallServer
            // gives it.
            controller = "NotificationApp";
            this.server = server;
        }

        public List<NotificationApp> GetListNotificationApp(string ticket, int pageIndex, int pageCount, string textSearch)
        {
            List<NotificationApp> notifications = new List<NotificationApp>();

            Dictionary<string, string> pars = new Dictionary<string, string>();
            // Paging and search are sent only when infinite notification lists are enabled;
            // otherwise no key is added and null is passed to Execute.
            if (Functionality.ValidateFunctionality(TypeFunctionality.InfinityListNotification))
            {
                pars.Add("pageIndex", pageIndex.ToString());
                pars.Add("pageCount", pageCount.ToString());
                // A null or empty search is sent as an empty string, and other text is
                // upper-cased, so "abc" goes out as "ABC".
                pars.Add("textSearch", string.IsNullOrEmpty(textSearch) ? string.Empty : textSearch.ToUpper());
            }

            string ret = Execute("GetListNotificationApp", pars.Count == 0 ? null : pars, ticket);
            // An empty reply or a null deserialization result leaves the list empty, so callers
            // never get null.
            if (!string.IsNullOrEmpty(ret))
            {
                List<NotificationApp> received = JSONSerializer<List<NotificationApp>>.DeSerialize(ret);
                if (received != null)
                {
                    notifications.AddRange(received);
                }
            }

            return notifications;
        }

        public async Task NotificationAppSetClicked(string ticket, int notificationId)
        {
            await ExecutePostAsync(ticket, "NotificationAppSetClicked", new
            {
                notificationId = notificationId
            });
        }
    }
}
