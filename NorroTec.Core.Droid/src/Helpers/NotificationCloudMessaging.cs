/*
 * Registers and unregisters the device's push token with the server through
 * ApiNotificationCloudMessaging, reading the tokens from Settings.
 */
using System.Threading.Tasks;

namespace NorroTec.Core.Helpers
{
    public class NotificationCloudMessaging
    {
        #region Methods

        /// <summary>
        /// Registers only when both the authentication token and the push token are non-empty.
        /// Being async void, callers cannot await it, so any failure is caught here and written to
        /// the console.
        /// </summary>
        public static async void SendRegister()
        {
            try
            {
                if (!string.IsNullOrEmpty(Settings.AuthenticationToken) && !string.IsNullOrEmpty(Settings.NotificationCloudMessagingToken))
                {
                    var apiNotificationCloudMessaging = new Api.ApiNotificationCloudMessaging();
                    await apiNotificationCloudMessaging.Register(Settings.NotificationCloudMessagingToken);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex?.Message);
            }
        }

        /// <summary>
        /// Needs only the push token. It returns a Task, so callers can await it, and exceptions
        /// from the call reach them.
        /// </summary>
        public static async Task SendUnregister()
        {
            if (!string.IsNullOrEmpty(Settings.NotificationCloudMessagingToken))
            {
                var apiNotificationCloudMessaging = new Api.ApiNotificationCloudMessaging();
                await apiNotificationCloudMessaging.Unregister(Settings.NotificationCloudMessagingToken);
            }
        }

        #endregion
    }
}
