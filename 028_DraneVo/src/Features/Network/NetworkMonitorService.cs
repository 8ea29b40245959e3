/*
 * Tracks whether internet access is available by pairing a ConnectivityDetector with the Windows
 * NetworkStatusChanged event. Availability is checked once at construction. On each system change
 * the handler checks again, waits 3 seconds and retries once if the network looks down, then
 * stores LastNetworkAvailable and raises NetworkChanged with "available" or "unavailable".
 * MetricsDeliveryService compares against these exact strings.
 */
using System;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;
using Windows.Networking.Connectivity;
using DraneVo.Utilities;

namespace DraneVo.Features.Network
{
    public sealed class NetworkMonitorService : INetworkMonitorService
    {
        private readonly IConnectivityDetector _connectivityDetector;

        /// <summary>
        /// Creating this instance subscribes to the system event for the life of the process.
        /// </summary>
        public static NetworkMonitorService Instance { get; set; } = new NetworkMonitorService();

        public event EventHandler<string> NetworkChanged;

        public bool LastNetworkAvailable { get; private set; }

        private NetworkMonitorService()
        {
            _connectivityDetector = new ConnectivityDetector();

            NetworkInformation.NetworkStatusChanged += new NetworkStatusChangedEventHandler(OnNetworkStateChange);

            LastNetworkAvailable = IsInternetAccess();
        }

        private bool IsInternetAccess()
        {
            var networkAvailable = _connectivityDetector.IsNetworkAvailable();
            LogUtil.Logger.Info($"IsInternetAccess: {networkAvailable}");
            return networkAvailable;
        }

        /// <summary>
        /// The handler is async void, so overlapping changes can run at the same time, and the one
        /// that finishes last sets the stored state.
        /// </summary>
        private async void OnNetworkStateChange(object sender)
        {
            bool available = IsInternetAccess();
            // A short drop that recovers within the 3-second wait is reported as available.
            if (!available)
            {
                // need another try
                await Task.Delay(TimeSpan.FromSeconds(3));
                available = IsInternetAccess();
            }

            LastNetworkAvailable = available;

            NetworkChanged?.Invoke(sender, available ? "available" : "unavailable");
        }
    }
}
