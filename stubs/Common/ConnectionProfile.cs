// Stand-in for the Windows Runtime class Windows.Networking.Connectivity.ConnectionProfile, which
// exists only on Windows; used by 002_Common's NetworkStatusMonitor. It wraps one of the machine's
// network interfaces: an interface that is up counts as internet access.
using System.Net.NetworkInformation;

namespace Windows.Networking.Connectivity
{
    public sealed class ConnectionProfile
    {
        private readonly NetworkInterface _networkInterface;

        internal ConnectionProfile(NetworkInterface networkInterface)
        {
            _networkInterface = networkInterface;
        }

        public string ProfileName => _networkInterface.Name;
        public bool IsWlanConnectionProfile => _networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211;

        public NetworkSecuritySettings NetworkSecuritySettings => new NetworkSecuritySettings(NetworkAuthenticationType.None, NetworkEncryptionType.None);

        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
        {
            return _networkInterface.OperationalStatus == OperationalStatus.Up
                ? NetworkConnectivityLevel.InternetAccess
                : NetworkConnectivityLevel.None;
        }
    }
}
