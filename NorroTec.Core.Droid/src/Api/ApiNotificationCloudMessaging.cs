/*
 * Registers and unregisters a cloud messaging token. Register first saves the token and platform
 * to the local push notification record, then posts the token with the platform and app id.
 */
using System.Threading.Tasks;
using NorroTec.Core.Base;
using NorroTec.Core.Data;
using NorroTec.Core.Model;
using NorroTec.Core.Definitions;

namespace NorroTec.Core.Api
{
    public class ApiNotificationCloudMessaging : ApiBase
    {
        public ApiNotificationCloudMessaging()
        {
            ControllerName = "NotificationCloudMessaging";
            offlineAccess = true;
        }
        
        public async Task Register(string token) {
            DataPushNotification dataPushNotification = new DataPushNotification();
            PushNotification pushNotification = dataPushNotification.GetPushNotification();
            // A stored record that already has a token keeps its IsActive value; otherwise a new
            // active record takes its place.
            if (pushNotification == null || string.IsNullOrEmpty(pushNotification.Token))
                pushNotification = new PushNotification() { IsActive = true };
            pushNotification.Token = token;
    
            pushNotification.Platform = (NorroTec.Core.Enum.TypePlatform) UtilityBase.PlatformId();

            // The local save happens before the post, so the stored token is updated even if the
            // post then throws.
            dataPushNotification.Save(pushNotification);
            
            await ExecutePostItemAsync<bool>("Register", new { token = token, platform = UtilityBase.PlatformId(), appId = Definitions.Client.AppId() });
        }

        public async Task Unregister(string token)
        {
            // Only posts the token; the locally saved record is left unchanged.
            await ExecutePostItemAsync<bool>("Unregister", new { token });
        }
    }
}
