/*
 * Relays network changes from the injected monitor service to script as "NetworkChanged" events,
 * passing the service's string payload through unchanged, and answers availability queries.
 */
using DraneVo.Features.Network;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities;
using WidgetShared.Utilities;
using System.Runtime.InteropServices;

namespace DraneVo.InjectionObject.Components
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class NetworkMonitor : EventListener
    {
        private DraneVo.Features.Network.INetworkMonitorService _networkMonitorService;
        public NetworkMonitor(DraneVo.Features.Network.INetworkMonitorService networkMonitorService, IVantageUiDispatcher dispatcher) : base(dispatcher)
        {
            _networkMonitorService = networkMonitorService;
            _networkMonitorService.NetworkChanged += OnNetworkChanged;
        }
        /// <summary>
        /// Returns the service's last recorded state; no new network check is made.
        /// </summary>
        public bool IsInternetAccess()
        {
            return _networkMonitorService.LastNetworkAvailable;
        }

        private void OnNetworkChanged(object sender, string s)
        {
            DispatchEvent("NetworkChanged", s);
        }
    }
}
