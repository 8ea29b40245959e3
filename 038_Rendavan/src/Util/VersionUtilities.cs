using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using Evritra.VantageService.Utilities;
using Rendavan.Egather;

namespace Rendavan.Util
{
    /// <summary>
    /// Reads installed versions: of a file (its version resource), of the driver of a device
    /// (WMI Win32_PnPSignedDriver, or the gathered device list) and of a device's firmware.
    /// Dates are given as yyyy-MM-dd.
    /// </summary>
    public static class VersionUtilities
    {
        public static bool GetVersionByFile(string file, StringBuilder version)
        {
            try
            {
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                {
                    return false;
                }
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);
                string versionText = info.FileMajorPart + "." + info.FileMinorPart + "." + info.FileBuildPart + "." + info.FilePrivatePart;
                if (info.FileVersion == null && versionText == "0.0.0.0")
                {
                    return false;
                }
                version.Clear().Append(versionText);
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Cannot read the version of " + file + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The driver of the first device whose hardware id is pnpId; isInboxDriver tells a driver
        /// that came with Windows (not an oem*.inf).
        /// </summary>
        public static bool GetVersionAndDateByPnPID(string pnpId, StringBuilder version, StringBuilder date, ref bool isInboxDriver)
        {
            if (string.IsNullOrEmpty(pnpId))
            {
                return false;
            }
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT DeviceID, HardWareID, DriverVersion, DriverDate, InfName FROM Win32_PnPSignedDriver"))
                {
                    foreach (ManagementBaseObject driver in searcher.Get())
                    {
                        string hardwareId = driver["HardWareID"] as string;
                        string deviceId = driver["DeviceID"] as string;
                        if (!string.Equals(hardwareId, pnpId, StringComparison.OrdinalIgnoreCase) && !string.Equals(deviceId, pnpId, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        string driverVersion = driver["DriverVersion"] as string;
                        if (string.IsNullOrEmpty(driverVersion))
                        {
                            continue;
                        }
                        version.Clear().Append(driverVersion);
                        date.Clear().Append(ToDate(driver["DriverDate"] as string));
                        isInboxDriver = IsInbox(driver["InfName"] as string);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Cannot read the driver of " + pnpId + ": " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The driver of the device pnpId in the gathered device list.
        /// </summary>
        public static bool GetVersionAndDateByFullPnPID(string pnpId, List<EgatherParser.DeviceInformation> devices, StringBuilder version, StringBuilder date, ref bool isInboxDriver)
        {
            if (devices == null || string.IsNullOrEmpty(pnpId))
            {
                return false;
            }
            foreach (EgatherParser.DeviceInformation device in devices)
            {
                if (string.Equals(device.PnPID, pnpId, StringComparison.OrdinalIgnoreCase))
                {
                    version.Clear().Append(device.DriverVersion);
                    date.Clear().Append(device.DriverDate);
                    isInboxDriver = IsInbox(device.InfName);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The firmware version of the firmware device whose hardware id is hardwareId.
        /// </summary>
        public static bool GetFirmwareVersionByHardwareIDs(string hardwareId, StringBuilder version)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT HardWareID, DriverVersion FROM Win32_PnPSignedDriver WHERE DeviceClass = 'FIRMWARE'"))
                {
                    foreach (ManagementBaseObject driver in searcher.Get())
                    {
                        if (string.Equals(driver["HardWareID"] as string, hardwareId, StringComparison.OrdinalIgnoreCase))
                        {
                            version.Clear().Append(driver["DriverVersion"] as string);
                            return version.Length > 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Cannot read the firmware of " + hardwareId + ": " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A WMI date (yyyyMMddHHmmss.ffffff+zzz) as yyyy-MM-dd.
        /// </summary>
        private static string ToDate(string wmiDate)
        {
            if (string.IsNullOrEmpty(wmiDate) || wmiDate.Length < 8)
            {
                return string.Empty;
            }
            return wmiDate.Substring(0, 4) + "-" + wmiDate.Substring(4, 2) + "-" + wmiDate.Substring(6, 2);
        }

        private static bool IsInbox(string infName)
        {
            return !string.IsNullOrEmpty(infName) && !infName.StartsWith("oem", StringComparison.OrdinalIgnoreCase);
        }
    }
}
