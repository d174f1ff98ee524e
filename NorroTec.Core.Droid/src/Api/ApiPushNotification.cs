/*
 * Sends the registration or removal of a push token through Execute; neither method reads or
 * returns the reply.
 */
using NorroTec.Core.Base;
using NorroTec.Core.Enum;
using NorroTec.Core.Model;
using System.Collections.Generic;

namespace NorroTec.Core.Api
{
    public class ApiPushNotification : CallServer
    {
        public ApiPushNotification(Server server)
        {
            controller = "PushNotification";
            this.server = server;
            offlineAccess = true;
        }

        public void RegisterPushNotificationToken(string ticket, string pushNotificationToken, bool isActive, TypePlatform typePlatform)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("pushNotificationToken", pushNotificationToken);
            // isActive goes out as bool.ToString(), that is "True" or "False", and the platform
            // goes out as its integer value.
            parameters.Add("isActive", isActive.ToString());
            parameters.Add("typePlatform", ((int)typePlatform).ToString());

            Execute("RegisterPushNotificationToken", parameters, ticket);
        }

        public void UnregisterPushNotificationToken(string ticket, string pushNotificationToken, TypePlatform typePlatform)
        {
            // ignoreOfflineResponse is set here and never reset in this class, so later calls on
            // the same instance also carry it.
            ignoreOfflineResponse = true;

            var parameters = new Dictionary<string, string>();
            parameters.Add("pushNotificationToken", pushNotificationToken);
            parameters.Add("typePlatform", ((int)typePlatform).ToString());

            Execute("UnregisterPushNotificationToken", parameters, ticket);
        }
    }
}
