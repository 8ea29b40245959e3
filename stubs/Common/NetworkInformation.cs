// Stand-in for the Windows Runtime class Windows.Networking.Connectivity.NetworkInformation, which
// exists only on Windows; used by 002_Common's NetworkStatusMonitor. It reads the machine's own
// network interfaces through System.Net.NetworkInformation: an operational interface other than
// loopback gives a profile with internet access, none gives no profile; address and availability
// changes raise NetworkStatusChanged.
using System.Linq;
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public static class NetworkInformation
    {
        private static NetworkStatusChangedEventHandler _networkStatusChanged;

        public static event NetworkStatusChangedEventHandler NetworkStatusChanged
        {
            add
            {
                lock (typeof(NetworkInformation))
                {
                    if (_networkStatusChanged == null)
                    {
                        NetworkChange.NetworkAddressChanged += (s, e) => _networkStatusChanged?.Invoke(null);
                        NetworkChange.NetworkAvailabilityChanged += (s, e) => _networkStatusChanged?.Invoke(null);
                    }
                    _networkStatusChanged += value;
                }
            }
            remove
            {
                lock (typeof(NetworkInformation))
                {
                    _networkStatusChanged -= value;
                }
            }
        }

        /// <summary>
        /// The profile of the first operational interface that is not loopback, or null.
        /// </summary>
        public static global::System.Collections.Generic.IReadOnlyList<ConnectionProfile> GetConnectionProfiles()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(n => new ConnectionProfile(n)).ToList();
        }

        public static ConnectionProfile GetInternetConnectionProfile()
        {
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return networkInterface == null ? null : new ConnectionProfile(networkInterface);
        }
    }
}
