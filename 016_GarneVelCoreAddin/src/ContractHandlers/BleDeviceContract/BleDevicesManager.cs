using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities;

namespace GarneVel.CoreAddin.ContractHandlers.BleDeviceContract
{
    /// <summary>
    /// Keeps the Bluetooth LE devices that clients asked to monitor, and whether a BLE scan is
    /// running.
    /// </summary>
    public class BleDevicesManager
    {
        public static BleDevicesManager Instance { get; } = new BleDevicesManager();

        /// <summary>
        /// The client of the request being handled on this thread, which owns the devices it starts.
        /// </summary>
        [System.ThreadStatic]
        public static string ClientId;

        private readonly Dictionary<string, string> _devices = new Dictionary<string, string>();
        private readonly object _locker = new object();

        public bool IsScanning { get; private set; }

        public void StartMonitor(IEnumerable<string> deviceIds)
        {
            lock (_locker) { foreach (var id in deviceIds) _devices[id] = ClientId; }
        }

        public void StopMonitor(IEnumerable<string> deviceIds)
        {
            lock (_locker) { foreach (var id in deviceIds) _devices.Remove(id); }
        }

        /// <summary>
        /// Stops the devices that the client started; the scan stops when none is left after them.
        /// </summary>
        public void StopAll(string clientId)
        {
            lock (_locker)
            {
                var owned = _devices.Where(d => d.Value == clientId).Select(d => d.Key).ToList();
                owned.ForEach(id => _devices.Remove(id));
                IsScanning &= owned.Count == 0 || _devices.Count > 0;
            }
            LogUtil.Logger.Info($"BLE monitoring stopped for client {clientId}");
        }

        public string[] GetMonitorDevices()
        {
            lock (_locker) { return _devices.Keys.OrderBy(d => d).ToArray(); }
        }

        public void StartScan() => IsScanning = true;

        public void StopScan() => IsScanning = false;

        public void ResetScan()
        {
            StopScan();
            StartScan();
        }
    }
}
