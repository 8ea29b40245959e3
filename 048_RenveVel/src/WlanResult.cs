using RenveVel.Model.NetworkHistory;
using ManagedNativeWifi;

using System.Collections.Generic;

namespace RenveVel {
    /// <summary>
    /// Holds the current network, which is null when none is set, and the scan results. The scan
    /// list starts empty rather than null.
    /// </summary>
    public sealed class WlanResult {
        public Network Network;
        public List<Network> ScanNetworks;
        public WlanResult() {
            Network = null;
            ScanNetworks = new List<Network>();
        }
    }
}
