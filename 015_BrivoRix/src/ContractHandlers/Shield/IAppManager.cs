/*
 * Contract to enumerate AppInfo entries and launch an app for a VpnClient.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using BrivoRix.PayloadTypes;
namespace BrivoRix.ContractHandlers.Shield
{
    public interface IAppManager
    {
        IEnumerable<AppInfo> GetAllApps();

        void LaunchApp(VpnClient vpnClient);
    }
}
