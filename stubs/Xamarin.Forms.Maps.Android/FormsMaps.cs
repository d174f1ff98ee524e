// Stand-in for Xamarin.Forms.Maps.Android's Xamarin.FormsMaps.Init: the stand-in Map and Geocoder need no platform set-up, so Init only records the call.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}
