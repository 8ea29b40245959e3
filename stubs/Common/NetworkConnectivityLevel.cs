// Stand-in for the Windows Runtime enum Windows.Networking.Connectivity.NetworkConnectivityLevel,
// which exists only on Windows; used by 002_Common's NetworkStatusMonitor: how far a connection
// profile reaches.
namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel
    {
        None = 0,
        LocalAccess = 1,
        ConstrainedInternetAccess = 2,
        InternetAccess = 3,
    }
}
