/*
 * Holds a fixed list of VPN client names that callers can only enumerate. One name appears twice,
 * so callers that count entries see 29 entries but only 28 distinct names.
 */
using System.Collections.Generic;

namespace BrivoRix.ContractHandlers.Shield
{
    public static class VPNPool
    {
        private static readonly IEnumerable<string> _vpnPools = new List<string>
        {
            "PrivateVPN",
            "VyprVPN",
            "IPVANISH VPN",
            "Hotspot Shield VPN - Wifi Proxy",
            "Surfshark",
            "TorGuard",
            "VPN Unlimited",
            "PureVPN",
            "NordVPN",
            "TunnelBear",
            "Private Internet Access",
            "ProtonVPN",
            "hide.me VPN",
            "VPN Unlimited",
            "ExpressVPN",
            "CyberGhost",
            "Cisco AnyConnect Secure Mobility Client",
            "Twingate",
            "GoodAccess",
            "NordLayer",
            "Citrix Gateway",
            "NetScaler",
            "Fortinet",
            "FortiClient",
            "Google Cloud VPN",
            "paloalto Networks GlobalProtect",
            "perimeter81",
            "Zscaler Private Access",
            "Lantern"
        };
        /// <summary>
        /// Returns the same list instance on every access. The IEnumerable type lets callers read
        /// it but not add or remove entries through this property.
        /// </summary>
        public static IEnumerable<string> VPNPools => _vpnPools;
    }
}
