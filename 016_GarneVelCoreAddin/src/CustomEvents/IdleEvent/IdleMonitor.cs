using System;
using GarneVel.CoreAddin.ContractHandlers.BleDeviceContract;

namespace GarneVel.CoreAddin.CustomEvents.IdleEvent
{
    /// <summary>
    /// A client that goes idle (or exits) says so with NotifyIdle; the BLE monitoring it asked for
    /// is then stopped.
    /// </summary>
    public static class IdleMonitor
    {
        public static event EventHandler<string> Idle;

        private static bool _subscribed;

        public static void Subscribe()
        {
            if (_subscribed) return;
            _subscribed = true;
            Idle += (s, clientId) => BleDevicesManager.Instance.StopAll(clientId);
        }

        public static void NotifyIdle(string clientId) => Idle?.Invoke(null, clientId);
    }
}
