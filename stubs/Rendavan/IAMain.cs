// Stand-in for the in-process system-information gatherer ("IA", Evritra.TELREVEX.IA), a vendor
// inventory program that the update engine (038_Rendavan, EgatherExecutor) runs to learn the
// machine: model, OS, BIOS, software, drivers and devices. It writes the XML file that
// Rendavan.Egather.EgatherParser reads. Values come from the registry, the environment and WMI
// where they can be had (on Mono/Linux WMI is missing and those sections stay empty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace Evritra.TELREVEX.IA.IA
{
    public static class IAMain
    {
        private const string BIOS_KEY = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string CURRENT_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Arguments: -filename&lt;path&gt; (the result goes to path + ".XML"), -section or -probes
        /// followed by section names (SYSTEM_SUMMARY, Installed_Software, Firmware_Information,
        /// DEVICE_DRIVERS_AND_SERVICES, DEVICE_MANAGER_SETTINGS), -hardwareid [id] to limit the
        /// devices to one hardware id. Other switches are accepted and ignored.
        /// </summary>
        public static void GatherMachineInfo(string[] args)
        {
            string fileName = null;
            string hardwareId = null;
            HashSet<string> sections = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.StartsWith("-filename", StringComparison.OrdinalIgnoreCase))
                {
                    fileName = arg.Substring("-filename".Length);
                }
                else if (arg.Equals("-hardwareid", StringComparison.OrdinalIgnoreCase))
                {
                    if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                    {
                        hardwareId = args[++i];
                    }
                }
                else if (!arg.StartsWith("-") && arg.Length > 0)
                {
                    sections.Add(arg);
                }
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("-filename is missing");
            }

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("SystemInfo");
            doc.AppendChild(root);
            if (sections.Contains("SYSTEM_SUMMARY"))
            {
                Add(root, "MTM", ReadRegistry(BIOS_KEY, "SystemProductName"));
                Add(root, "OS", ReadRegistry(CURRENT_VERSION_KEY, "ProductName") ?? System.Environment.OSVersion.VersionString);
                Add(root, "BIOSVersion", ReadRegistry(BIOS_KEY, "BIOSVersion"));
                Add(root, "SystemVendor", ReadRegistry(BIOS_KEY, "SystemManufacturer"));
                Add(root, "CPU", System.Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString());
                Add(root, "CPUArchitecture", System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString());
                Add(root, "CPUAddressWidth", System.Environment.Is64BitOperatingSystem ? "64" : "32");
            }
            if (sections.Contains("Firmware_Information"))
            {
                string major = ReadRegistry(BIOS_KEY, "ECFirmwareMajorRelease");
                string minor = ReadRegistry(BIOS_KEY, "ECFirmwareMinorRelease");
                Add(root, "EmbeddedControllerVersion", major == null ? null : major + "." + (minor ?? "0"));
                XmlElement disks = Add(root, "Disks", null);
                foreach (ManagementBaseObject disk in Query("SELECT Model, FirmwareRevision FROM Win32_DiskDrive"))
                {
                    XmlElement e = Add(disks, "Disk", null);
                    e.SetAttribute("Model", (disk["Model"] as string ?? string.Empty).Trim());
                    e.SetAttribute("Firmware", (disk["FirmwareRevision"] as string ?? string.Empty).Trim());
                }
            }
            if (sections.Contains("Installed_Software"))
            {
                XmlElement software = Add(root, "InstalledSoftware", null);
                foreach (string code in ReadSubKeyNames(UNINSTALL_KEY).Where(n => n.StartsWith("{")))
                {
                    Add(software, "ProductCode", code);
                }
            }
            if (sections.Contains("DEVICE_DRIVERS_AND_SERVICES"))
            {
                XmlElement drivers = Add(root, "Drivers", null);
                foreach (ManagementBaseObject driver in Query("SELECT Name, PathName FROM Win32_SystemDriver"))
                {
                    string path = driver["PathName"] as string ?? string.Empty;
                    XmlElement e = Add(drivers, "Driver", null);
                    e.SetAttribute("ServiceName", driver["Name"] as string ?? string.Empty);
                    e.SetAttribute("DriverPath", path);
                    if (File.Exists(path))
                    {
                        e.SetAttribute("ServiceVersion", System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty);
                        e.SetAttribute("ServiceDate", File.GetLastWriteTime(path).ToString("MM/dd/yyyy HH:mm:ss"));
                    }
                }
            }
            if (sections.Contains("DEVICE_MANAGER_SETTINGS") || hardwareId != null)
            {
                XmlElement pnpIds = Add(root, "PnPIDs", null);
                XmlElement devices = Add(root, "Devices", null);
                foreach (ManagementBaseObject device in Query("SELECT DeviceID, HardWareID, DriverVersion, DriverDate, InfName FROM Win32_PnPSignedDriver"))
                {
                    string id = device["HardWareID"] as string ?? device["DeviceID"] as string;
                    if (string.IsNullOrEmpty(id) || (hardwareId != null && !string.Equals(id, hardwareId, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }
                    Add(pnpIds, "PnPID", id);
                    string date = device["DriverDate"] as string ?? string.Empty;
                    XmlElement e = Add(devices, "Device", null);
                    e.SetAttribute("PnPID", id);
                    e.SetAttribute("DriverVersion", device["DriverVersion"] as string ?? string.Empty);
                    e.SetAttribute("DriverDate", date.Length >= 8 ? date.Substring(0, 4) + "-" + date.Substring(4, 2) + "-" + date.Substring(6, 2) : string.Empty);
                    e.SetAttribute("InfName", device["InfName"] as string ?? string.Empty);
                }
            }
            string folder = Path.GetDirectoryName(fileName + ".XML");
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            doc.Save(fileName + ".XML");
        }

        private static XmlElement Add(XmlElement parent, string name, string text)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(name);
            if (text != null)
            {
                e.InnerText = text;
            }
            parent.AppendChild(e);
            return e;
        }

        // Through the service's registry helper: the engine reads the same keys on another thread
        // while this runs, and Mono's registry answers one of two threads that hold a key open no value
        // unless their reads take turns (RegistryHelper).
        private static string ReadRegistry(string key, string name)
        {
            return new RegistryHelper().QueryValue(@"HKEY_LOCAL_MACHINE\" + key, name);
        }

        private static string[] ReadSubKeyNames(string key)
        {
            return new RegistryHelper().QuerySubKeys(@"HKEY_LOCAL_MACHINE\" + key) ?? new string[0];
        }

        private static List<ManagementBaseObject> Query(string wql)
        {
            List<ManagementBaseObject> result = new List<ManagementBaseObject>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", wql))
                {
                    foreach (ManagementBaseObject o in searcher.Get())
                    {
                        result.Add(o);
                    }
                }
            }
            catch (Exception)
            {
                // No WMI here: the section stays empty.
            }
            return result;
        }
    }
}
