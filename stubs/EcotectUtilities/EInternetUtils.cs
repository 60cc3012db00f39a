// STAND-IN: the real EcotectUtilities library can't be had here. This is a small replacement with
// only the members that LocationControl calls.
using System.Net.NetworkInformation;

namespace EcotectUtilities
{
    public class EInternetUtils
    {
        /// <summary>
        /// Asks the machine whether any network connection is available.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
