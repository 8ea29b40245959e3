/*
 * Holds the connected dock's identity and firmware details as one lazily created shared instance.
 * The same type is the entity stored in WMI, with DockId as the key. Initialize or Clear creates
 * and fills the instance; GetInstance re-scans USB devices on each call and hands the instance out
 * only when a dock is found.
 */
using System;
using Rendavan.Util;

namespace Rendavan.WMI.Dock
{
    public sealed class DockDevice
    {
        private static Lazy<DockDevice> _instance = new Lazy<DockDevice>(() => new DockDevice());
        public static void Initialize(string dockId, string dockIdentifier, string fwVersion, string macAddress, string machineType, string serialNumber)
        {
            _instance.Value.Init(dockId, dockIdentifier, fwVersion, macAddress, machineType, serialNumber);
        }
        private void Init(string dockId, string dockIdentifier, string fwVersion, string macAddress, string machineType, string serialNumber)
        {
            DockId = dockId;
            DockIdentifier = dockIdentifier;
            FWVersion = fwVersion;
            MACAddress = macAddress;
            MachineType = machineType;
            SerialNumber = serialNumber;
        }
        public static void Clear()
        {
            // The instance stays created. AvailableFWVersion is left untouched, since Init does
            // not set it.
            _instance.Value.Init(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty);
        }
        public static DockDevice GetInstance()
        {
            // Before any Initialize or Clear this returns null without scanning.
            if (!_instance.IsValueCreated)
            {
                return null;
            }
            USBDevInfo.Instance.Refresh();
            if (!USBDevInfo.Instance.IsDockFound)
            {
                return null;
            }
            return _instance.Value;
        }
        [Key]
        public string DockId { get; set; } = string.Empty;

        public string FWVersion { get; set; } = string.Empty;

        public string MACAddress { get; set; } = string.Empty;

        public string MachineType { get; set; } = string.Empty;

        public string SerialNumber { get; set; } = string.Empty;

        public string AvailableFWVersion { get; set; } = string.Empty;

        /// <summary>
        /// Excluded from WMI storage, so it is empty on entities read back.
        /// </summary>
        [Ignore]
        public string DockIdentifier { get; set; } = string.Empty;

    }
}
