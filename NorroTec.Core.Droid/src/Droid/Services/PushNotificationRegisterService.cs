using Firebase.Messaging;
using NorroTec.Core.Droid.Services;
using NorroTec.Core.Enum;
using NorroTec.Core.PushNotificationApp;

[assembly: Xamarin.Forms.Dependency(typeof(PushNotificationRegisterService))]
namespace NorroTec.Core.Droid.Services
{
    /// <summary>
    /// Registers the device's Firebase token for push notifications.
    /// </summary>
    public class PushNotificationRegisterService : IPushNotificationRegister
    {
        public void Register()
        {
            new PushNotificationService().RegistrationPushToken(FirebaseMessaging.Instance.GetToken(), TypePlatform.Android);
        }

        /// <summary>
        /// The device keeps its Firebase token; the caller unregisters it at the server.
        /// </summary>
        public void Unregister()
        {
        }
    }
}
