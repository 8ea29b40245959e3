using System.Net.NetworkInformation;

namespace UsageReminder.Utilities
{
    /// <summary>
    /// Whether some network connection is up.
    /// </summary>
    public static class InternetChecker
    {
        public static bool IsInternetConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
