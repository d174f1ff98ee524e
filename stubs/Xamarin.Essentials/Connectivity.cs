// Stand-in for Xamarin.Essentials.Connectivity and NetworkAccess: asks Android's ConnectivityManager, as the real library does.
using Android.Content;
using Android.Net;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    public static class Connectivity
    {
        // Internet when Android has a connected network, else None.
        public static NetworkAccess NetworkAccess =>
            ((ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo?.IsConnected == true
                ? NetworkAccess.Internet : NetworkAccess.None;
    }
}
