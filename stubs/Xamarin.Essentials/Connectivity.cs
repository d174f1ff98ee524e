// Stand-in for Xamarin.Essentials.Connectivity and NetworkAccess: answers from the machine's network interfaces.
using System.Linq;
using System.Net.NetworkInformation;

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
        // Set by a test to simulate a network state; null means: ask the machine.
        public static NetworkAccess? Override { get; set; }

        // Internet when a non-loopback network interface is up, else None.
        public static NetworkAccess NetworkAccess =>
            Override ?? (NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkAccess.Internet : NetworkAccess.None);
    }
}
