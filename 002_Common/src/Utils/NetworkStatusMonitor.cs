/*
 * Keeps NetworkAvailable current: it is computed once in the constructor, then recomputed each
 * time NetworkStatusChanged fires. The machine counts as online only when the internet connection
 * profile reports InternetAccess.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Networking.Connectivity;

namespace Common.Utils
{
    public class NetworkStatusMonitor : INetworkStatusMonitor
    {
        public NetworkStatusMonitor()
        {
            StartMonitorNetwork();
        }

        public bool NetworkAvailable { get; private set; }

        private void StartMonitorNetwork()
        {
            NetworkAvailable = CheckNetworkAvailable();
            Logger.Info($"Internet Accessible init: {NetworkAvailable}");

            NetworkInformation.NetworkStatusChanged += sender =>
            {
                NetworkAvailable = CheckNetworkAvailable();
                Logger.Info($"Internet Accessible Changed: {NetworkAvailable}");
            };
        }

        private bool CheckNetworkAvailable()
        {
            try
            {
                var profile = NetworkInformation.GetInternetConnectionProfile();
                // With no internet profile the null-conditional yields null, which never equals
                // InternetAccess, so the result is false.
                return profile?.GetNetworkConnectivityLevel() ==
                               NetworkConnectivityLevel.InternetAccess;
            }
            catch (Exception e)
            {
                Logger.Warn("Internet Error: " + e.Message);
            }

            return false;
        }
    }
}
