// Stand-in for the NuGet package ManagedNativeWifi (class ManagedNativeWifi.NativeWifi), which
// wraps the Windows Native Wifi API (wlanapi.dll) and is not served here; used by 048_RenveVel to
// ask every wireless interface for a fresh scan. This machine has no Native Wifi service, hence no
// wireless interface: the scan asks none and returns no interface id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ManagedNativeWifi
{
    public static class NativeWifi
    {
        /// <summary>
        /// The ids of the interfaces whose scan completed within the timeout.
        /// </summary>
        public static Task<IEnumerable<Guid>> ScanNetworksAsync(TimeSpan timeout)
        {
            if (timeout < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(timeout));
            }
            return Task.FromResult(Enumerable.Empty<Guid>());
        }
    }
}
