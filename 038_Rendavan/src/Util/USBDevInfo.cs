using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json.Linq;
using Rendavan.Environment;

namespace Rendavan.Util
{
    /// <summary>
    /// Finds an attached dock: the USB hubs (WMI Win32_USBHub) are matched against the supported
    /// docks listed in SupportedDocks.json beside the engine, entries
    /// {"dock_identifier": "VID_xxxx&amp;PID_yyyy/...", "machine_type": "..."}.
    /// </summary>
    public class USBDevInfo
    {
        private static readonly object instanceLock = new object();
        private static USBDevInfo instance;

        public static string SupportedDocksFile = Path.Combine(EnvironmentManager.InstallDirectory, "SupportedDocks.json");

        private USBDevInfo()
        {
        }

        public static USBDevInfo Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new USBDevInfo();
                    }
                    return instance;
                }
            }
        }

        public bool IsDockFound { get; private set; }

        /// <summary>
        /// Machine type of the dock found, or "".
        /// </summary>
        public string MachineType { get; private set; } = string.Empty;

        /// <summary>
        /// Product name of the dock found ("product_name" in SupportedDocks.json), or "".
        /// </summary>
        public string ProductName { get; private set; } = string.Empty;

        /// <summary>
        /// Serial number of the dock's hub (the last part of its device id), or "".
        /// </summary>
        public string SerialNumber { get; private set; } = string.Empty;

        /// <summary>
        /// Firmware revision of the dock's hub (REV_xxxx of its hardware ids, as "xx.xx"), or "".
        /// </summary>
        public string FWVersion { get; private set; } = string.Empty;

        public string MACAddress { get; private set; } = string.Empty;

        /// <summary>
        /// Looks for a supported dock again; true when one is attached.
        /// </summary>
        public bool Refresh()
        {
            Clear();
            try
            {
                List<USBDeviceInfo> hubs = GetUSBHubDevices();
                foreach (JObject dock in GetLocalListSupportedDocks().OfType<JObject>())
                {
                    string[] ids = Convert.ToString(dock["dock_identifier"]).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    USBDeviceInfo found = hubs.FirstOrDefault(hub => hub.DeviceID != null && ids.Any(id => hub.DeviceID.Contains(id)));
                    if (found != null)
                    {
                        IsDockFound = true;
                        MachineType = Convert.ToString(dock["machine_type"]);
                        ProductName = Convert.ToString(dock["product_name"]);
                        SerialNumber = found.DeviceID.Substring(found.DeviceID.LastIndexOf('\\') + 1);
                        FWVersion = GetRevision(found.PnpDeviceID);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Dock detection failed: " + ex.Message);
            }
            return IsDockFound;
        }

        public void Clear()
        {
            IsDockFound = false;
            MachineType = string.Empty;
            ProductName = string.Empty;
            SerialNumber = string.Empty;
            FWVersion = string.Empty;
        }

        private static string GetRevision(string pnpDeviceId)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT DeviceID, HardwareID FROM Win32_PnPEntity"))
            {
                foreach (ManagementBaseObject device in searcher.Get())
                {
                    if (!string.Equals(device["DeviceID"] as string, pnpDeviceId, StringComparison.OrdinalIgnoreCase))
                        continue;
                    foreach (string id in (device["HardwareID"] as string[]) ?? new string[0])
                    {
                        int at = id.IndexOf("&REV_", StringComparison.OrdinalIgnoreCase);
                        if (at >= 0 && id.Length >= at + 9)
                            return id.Substring(at + 5, 2) + "." + id.Substring(at + 7, 2);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The USB hubs of the system; empty where WMI cannot be asked.
        /// </summary>
        public static List<USBDeviceInfo> GetUSBHubDevices()
        {
            List<USBDeviceInfo> devices = new List<USBDeviceInfo>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT DeviceID, PNPDeviceID FROM Win32_USBHub"))
                {
                    foreach (ManagementBaseObject hub in searcher.Get())
                    {
                        devices.Add(new USBDeviceInfo(hub["DeviceID"] as string, hub["PNPDeviceID"] as string));
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Cannot list the USB hubs: " + ex.Message);
            }
            return devices;
        }

        /// <summary>
        /// The entries of the supported docks file (JObjects); empty when the file is missing.
        /// </summary>
        /// <summary>
        /// Fetches the list of supported docks from the package server (SupportedDocks.json under
        /// HTTPSPackageServerName) into SupportedDocksFile; on failure the local copy stays.
        /// </summary>
        public static void DownloadSupportedDocsJsonFile()
        {
            try
            {
                string url = EnvironmentManager.Instance.HTTPSPackageServerName.TrimEnd('/') + "/SupportedDocks.json";
                using (var client = new System.Net.WebClient())
                {
                    client.Headers.Add("User-Agent", EnvironmentManager.Instance.HTTPCustomHeader);
                    string json = client.DownloadString(url);
                    JArray.Parse(json);
                    File.WriteAllText(SupportedDocksFile, json);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("Supported docks list not downloaded: " + ex.Message);
            }
        }

        public static List<object> GetLocalListSupportedDocks()
        {
            if (!File.Exists(SupportedDocksFile))
            {
                return new List<object>();
            }
            return JArray.Parse(File.ReadAllText(SupportedDocksFile)).Cast<object>().ToList();
        }
    }
}
