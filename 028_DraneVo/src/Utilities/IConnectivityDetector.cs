using Evritra.VantageService.Utilities.LogUtil;
using System.Net.NetworkInformation;

namespace DraneVo.Utilities
{
    /// <summary>
    /// This reports whether network connectivity is currently available.
    /// </summary>
    public interface IConnectivityDetector
    {
        /// <summary>
        /// Check if network connectivity is available.
        /// </summary>
        /// <returns></returns>
        bool IsNetworkAvailable();
    }
}
