// Stand-in for the Windows Runtime type Vanara.PInvoke.NetListMgr.NetworkListManager (Windows' Network List Manager COM class; the package is not served) (Windows only), used by 028_DraneVo.
// Connected to the internet when a network interface other than loopback is up with a gateway.
using System.Linq;
using System.Net.NetworkInformation;

namespace Vanara.PInvoke.NetListMgr
{
    public class NetworkListManager : INetworkListManager
    {
        public bool IsConnectedToInternet =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.GetIPProperties().GatewayAddresses.Count > 0);
    }
}
