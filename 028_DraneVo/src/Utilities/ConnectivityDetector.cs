/*
 * Estimates network availability by scanning local interfaces and falls back to the Windows
 * Network List Manager only when no qualifying interface is up. Any exception is logged and
 * reported as unavailable.
 */
using Evritra.VantageService.Utilities;
using System;
using System.Net.NetworkInformation;
using Vanara.PInvoke.NetListMgr;

namespace DraneVo.Utilities
{
    public sealed class ConnectivityDetector : IConnectivityDetector
    {
        public bool IsNetworkAvailable()
        {
            try
            {
                var up = false;
                foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Qualifying interfaces are up and are not loopback, tunnel, named or
                    // described as virtual, or the Microsoft Loopback Adapter.
                    if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                        networkInterface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 &&
                        networkInterface.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 &&
                        !networkInterface.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    {
                        // The flag is set before the traffic check, so an up interface with no
                        // IPv4 traffic still blocks the fallback below.
                        up = true;
                        var statistics = networkInterface.GetIPv4Statistics();
                        // IPv4 counters are cumulative. Any byte sent or received on a qualifying
                        // interface is accepted as connected, and the first such interface ends
                        // the scan.
                        if (statistics.BytesReceived > 0 || statistics.BytesSent > 0)
                        {
                            LogUtil.Logger.Info("IsNetworkAvailable: " + networkInterface.Name + "-" + networkInterface.Description + " is connected");
                            return true;
                        }
                    }
                }

                // If a qualifying interface was up but none showed traffic, the method skips this
                // branch and returns false.
                if (!up)
                {
                    // NetworkListManager is a COM object cast to its interface;
                    // IsConnectedToInternet reports the system's own internet connectivity.
                    INetworkListManager netMgr = (INetworkListManager)(object)new NetworkListManager();
                    return netMgr.IsConnectedToInternet;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while IsNetworkAvailable. ErrMsg: " + e.Message);
            }

            return false;
        }
    }
}
