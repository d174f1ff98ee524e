/*
 * Reports network connectivity by reading the Connectivity plugin's shared
 * CrossConnectivity.Current; the static IsConnected needs no instance.
 */
using Plugin.Connectivity;

namespace NorroTec.Core.Droid.Custom
{
 
    public class ConnectivityCheck
    {
        public ConnectivityCheck()
        {
      
        }

        public static bool IsConnected()
        {
            return CrossConnectivity.Current.IsConnected;
        }
    }
}
