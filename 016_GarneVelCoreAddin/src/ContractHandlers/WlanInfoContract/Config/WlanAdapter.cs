/*
 * Plain data holder for one WLAN interface, filled by WlanInfoMonitor: identity, state, current
 * connection, visible networks and BSS entries broadcast without an SSID.
 */
using System;
using System.Collections.Generic;

namespace GarneVel.CoreAddin.ContractHandlers.WlanInfoContract.Config
{
    public class WlanAdapter
    {
        public string InterfaceDesc { get; set; }

        public Guid InterfaceGuid { get; set; }

        public uint InterfaceState { get; set; }

        public WlanConnectionInfo ConnectionInfo { get; set; }

        public List<WlanAvailableNetwork> AvailableNetworks { get; set; }

        public List<WlanBssEntry> HiddenBssEntries { get; set; }
    }
}
