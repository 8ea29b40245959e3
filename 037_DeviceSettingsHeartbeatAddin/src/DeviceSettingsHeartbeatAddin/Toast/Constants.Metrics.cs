/*
 * Names the action types and event names recorded in metrics for the discovery page toast: a click
 * on its explore button and the toast popping up.
 */
using Evritra.VantageService.Utilities;
using Microsoft.Win32;

namespace DeviceSettingsHeartbeatAddin.Toast
{
    public partial class Constants
    {
        //Toast action metrics
        public static readonly string DiscoveryPageToastClickMetricsActionType = "Click";
        public static readonly string DiscoveryPageToastPopupMetricsActionType = "Popup";
        public static readonly string DiscoveryPageToastClickMetricsEventName = "ExplorerMore";
        public static readonly string DiscoveryPageToastPopupMetricsEventName = "PopupToast";

    }

}
