// Stand-in for Xamarin.Essentials.Platform (Android part): Init keeps the activity; permission results have nothing to complete, since every permission is granted at once.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        internal static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        // Permissions never waits for a system prompt here (see Permissions.cs), so no request is pending.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
