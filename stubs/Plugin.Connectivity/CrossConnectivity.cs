// Stand-in for Plugin.Connectivity (CrossConnectivity, Abstractions.IConnectivity): connected when a non-loopback network interface is up.
using System.Linq;
using System.Net.NetworkInformation;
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
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(n =>
            n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
    }
}
