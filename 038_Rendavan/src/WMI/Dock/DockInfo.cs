/*
 * Per-dock WMI record keyed by DockId. GetDockInfo copies a DockDevice's identity and firmware
 * version and stamps Date with the current local time in the sortable u pattern. It leaves
 * AvailableFWVersion, LastUpdateOn and LatestFirmwareFlag null for DockWMIManager to fill, and
 * returns null for a null device or any exception.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using Rendavan.Util;

namespace Rendavan.WMI.Dock
{
    public class DockInfo
    {
        [Key]
        public string DockId { get; set; }
        public string FWVersion { get; set; }
        public string MACAddress { get; set; }
        public string MachineType { get; set; }
        public string SerialNumber { get; set; }
        public string AvailableFWVersion { get; set; }
        public string Date { get; set; }
        public string LastUpdateOn { get; set; }
        /// <summary>
        /// Stored as WMI text: null is written as empty text and read back as null.
        /// </summary>
        public bool? LatestFirmwareFlag { get; set; }

        public static DockInfo GetDockInfo(DockDevice dockDevice)
        {
            try
            {
                if (dockDevice != null)
                {
                    string date = DateTime.Now.ToString("u");
                    DockInfo dockInfo = new DockInfo()
                    {
                        DockId = dockDevice.DockId,
                        FWVersion = dockDevice.FWVersion,
                        MACAddress = dockDevice.MACAddress,
                        MachineType = dockDevice.MachineType,
                        SerialNumber = dockDevice.SerialNumber,
                        Date = date

                    };
                    return dockInfo;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetDockInfo exception: " + e.Message);
            }
            return null;
        }
    }
}
