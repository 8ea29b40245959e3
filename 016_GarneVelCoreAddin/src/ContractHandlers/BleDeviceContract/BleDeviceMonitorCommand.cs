using System;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.BleDeviceContract
{
    /// <summary>
    /// Start/Stop take {"devices": [id, ...]}; every command answers with the devices now
    /// monitored.
    /// </summary>
    public static class BleDeviceMonitorCommand
    {
        public static Response StartMonitorHandle(string payload, Action<Response> progressCallback = null)
        {
            BleDevicesManager.Instance.StartMonitor(DeviceIds(payload));
            return GetMonitorHandle(payload);
        }

        public static Response StopMonitorHandle(string payload, Action<Response> progressCallback = null)
        {
            BleDevicesManager.Instance.StopMonitor(DeviceIds(payload));
            return GetMonitorHandle(payload);
        }

        public static Response GetMonitorHandle(string payload, Action<Response> progressCallback = null)
        {
            var devices = new JObject { ["devices"] = new JArray(BleDevicesManager.Instance.GetMonitorDevices()) };
            return new Response { ErrorCode = 0, Payload = devices.ToString(Newtonsoft.Json.Formatting.None) };
        }

        private static string[] DeviceIds(string payload)
        {
            var devices = JObject.Parse(payload)["devices"] as JArray;
            return devices?.Select(d => (string)d).Where(d => !string.IsNullOrEmpty(d)).ToArray() ?? new string[0];
        }
    }
}
