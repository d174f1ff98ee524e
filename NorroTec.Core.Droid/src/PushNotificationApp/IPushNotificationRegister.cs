/*
 * Contract for registering and unregistering push notifications.
 */
namespace NorroTec.Core.PushNotificationApp
{
    public interface IPushNotificationRegister
    {
        void Register();

        void Unregister();
    }
}
