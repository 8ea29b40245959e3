// Stand-in for the Windows Runtime delegate
// Windows.Networking.Connectivity.NetworkStatusChangedEventHandler, which exists only on Windows;
// used by 002_Common's NetworkStatusMonitor: the handler of NetworkInformation.NetworkStatusChanged.
namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);
}
