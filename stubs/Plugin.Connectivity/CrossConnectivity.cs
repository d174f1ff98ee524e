// Stand-in for Plugin.Connectivity (CrossConnectivity, Abstractions.IConnectivity): asks Android's ConnectivityManager, as the real plug-in does.
using Android.Content;
using Android.Net;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly IConnectivity current = new MachineConnectivity();

        public static IConnectivity Current => current;
    }

    internal sealed class MachineConnectivity : IConnectivity
    {
        public bool IsConnected =>
            ((ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo?.IsConnected == true;
    }
}
