// Stand-in for Plugin.FirebasePushNotification's FirebasePushNotificationManager.ProcessIntent: push is a plain stand-in; no
// push message ever reaches the app, so no intent holds one and nothing is to be raised. The project subscribes to no event.
using Android.App;
using Android.Content;

namespace Plugin.FirebasePushNotification
{
    public static class FirebasePushNotificationManager
    {
        public static void ProcessIntent(Activity activity, Intent intent, bool enableDelayedResponse = true)
        {
        }
    }
}
