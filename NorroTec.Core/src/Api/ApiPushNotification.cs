/*
 * Talks to the "PushNotification" controller to read the push notification app id and to
 * unregister the device token. Both methods send only the ticket.
 */
using System;
using System.Json;
using NorroTec.Core.Base;
using NorroTec.Core.Definitions;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;

namespace NorroTec.Core.Api
{
    public class ApiPushNotification : CallServer
    {
        public ApiPushNotification(Server server)
        {
            controller = "PushNotification";
            this.server = server;
            offlineAccess = false;
        }

        public string GetPushNotificationAppId(string ticket)
        {
            string ret = Execute("GetPushNotificationAppId", null, ticket);
            if (!string.IsNullOrEmpty(ret) && ret != "null")
            {

                // Removes every double quote from the reply, turning a JSON string reply into its
                // bare text.
                return ret.ToString().Replace("\"", "");
            }

            // Returns an empty string, never null, when the reply is empty or "null".
            return string.Empty;
        }

        public void UnregisterPushNotificationToken(string ticket)
        {
            // The reply is ignored.
            Execute("UnregisterPushNotificationToken", null, ticket);
        }
    }
}
