/*
 * Treats the internet as available when the OS reports any usable network connection; no host is
 * actually contacted.
 */
using System.Net.NetworkInformation;
using TalviRio.AutoLaunch.Service;

namespace TalviRio.AutoLaunch.Service
{
    public class InternetStatusProvider : IInternetStatusProvider
    {
        public bool IsInternetAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
