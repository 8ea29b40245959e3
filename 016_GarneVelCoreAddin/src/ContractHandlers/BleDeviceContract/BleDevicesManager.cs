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

        private readonly HashSet<string> _devices = new HashSet<string>();
        private readonly object _locker = new object();

        public bool IsScanning { get; private set; }

        public void StartMonitor(IEnumerable<string> deviceIds)
        {
            lock (_locker) { _devices.UnionWith(deviceIds); }
        }

        public void StopMonitor(IEnumerable<string> deviceIds)
        {
            lock (_locker) { _devices.ExceptWith(deviceIds); }
        }

        public void StopAll()
        {
            lock (_locker) { _devices.Clear(); }
            IsScanning = false;
            LogUtil.Logger.Info("BLE monitoring stopped for all devices");
        }

        public string[] GetMonitorDevices()
        {
            lock (_locker) { return _devices.OrderBy(d => d).ToArray(); }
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
