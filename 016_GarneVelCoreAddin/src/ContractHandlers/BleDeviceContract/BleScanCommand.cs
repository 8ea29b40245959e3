using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.BleDeviceContract
{
    /// <summary>
    /// Starts, stops or restarts the BLE scan; each answers {"isScanning": ...}.
    /// </summary>
    public static class BleScanCommand
    {
        public static Response StartScanHandle(string payload, Action<Response> progressCallback = null)
        {
            BleDevicesManager.Instance.StartScan();
            return State();
        }

        public static Response StopScanHandle(string payload, Action<Response> progressCallback = null)
        {
            BleDevicesManager.Instance.StopScan();
            return State();
        }

        public static Response ResetScanHandle(string payload, Action<Response> progressCallback = null)
        {
            BleDevicesManager.Instance.ResetScan();
            return State();
        }

        private static Response State() => new Response
        {
            ErrorCode = 0,
            Payload = new JObject { ["isScanning"] = BleDevicesManager.Instance.IsScanning }.ToString(Newtonsoft.Json.Formatting.None)
        };
    }
}
