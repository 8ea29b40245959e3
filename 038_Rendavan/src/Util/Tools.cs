using System;
using System.Management;
using System.ServiceProcess;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;
using Rendavan.Egather;

namespace Rendavan.Util
{
    /// <summary>
    /// System helpers of the update engine.
    /// </summary>
    public static class Tools
    {
        private const string CURRENT_VERSION_KEY = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Major version of the running OS: CurrentMajorVersionNumber from the registry (set from
        /// Windows 10 on, where System.Environment.OSVersion stays at 6.2), else Environment.OSVersion.
        /// </summary>
        public static int GetOSVersionMajor()
        {
            return ReadVersionPart("CurrentMajorVersionNumber", System.Environment.OSVersion.Version.Major);
        }

        /// <summary>
        /// Minor version of the running OS, read the same way as the major one.
        /// </summary>
        public static int GetOSVersionMinor()
        {
            return ReadVersionPart("CurrentMinorVersionNumber", System.Environment.OSVersion.Version.Minor);
        }

        /// <summary>
        /// The OS is Windows 8 or 8.1 (NT 6.2 or 6.3).
        /// </summary>
        public static bool IsWin8()
        {
            return System.Environment.OSVersion.Platform == PlatformID.Win32NT && GetOSVersionMajor() == 6 && GetOSVersionMinor() >= 2;
        }

        /// <summary>
        /// SMBIOS BIOS version from WMI Win32_BIOS, or "" when WMI cannot tell.
        /// </summary>
        public static string GetBIOSVersionByWMI()
        {
            return ReadBios("SMBIOSBIOSVersion");
        }

        /// <summary>
        /// Release date of the BIOS as WMI gives it (yyyyMMddHHmmss.ffffff+zzz), or "".
        /// </summary>
        public static string GetBIOSReleaseDateByWMI()
        {
            return ReadBios("ReleaseDate");
        }

        /// <summary>
        /// BIOS version in the gathered system data, or "".
        /// </summary>
        public static string GetBIOSVersionByEgather()
        {
            try
            {
                return EgatherManager.EgatherMinimal?.BIOSVersion ?? string.Empty;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Cannot gather the BIOS version: " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Whether any network interface is up.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Asks WMI for the BIOS; when WMI does not answer, its service is restarted.
        /// </summary>
        public static void EnsureWMIWorking()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Version FROM Win32_BIOS"))
                {
                    searcher.Get().Count.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("WMI does not answer: " + ex.Message);
                RestartWMIService();
            }
        }

        /// <summary>
        /// Records why the last check for updates failed (1 connection, 2 proxy, 3 catalog) on the
        /// session's critical-updates file, which is made when missing.
        /// </summary>
        public static void UpdateXMLFailure(int category)
        {
            string file = Rendavan.Environment.EnvironmentManager.GetAppDataFolder() + @"session\criticalupdates.xml";
            try
            {
                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                if (System.IO.File.Exists(file))
                {
                    xml.Load(file);
                }
                else
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                    xml.LoadXml("<criticalupdates count=\"0\" />");
                }
                xml.DocumentElement.SetAttribute("failure", category.ToString());
                xml.Save(file);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Cannot record the failure in " + file + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Ends the engine's process once it has shut its environment down.
        /// </summary>
        public static void SUExitEnvironment()
        {
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Restarts the Windows Management Instrumentation service after a WMI failure.
        /// </summary>
        /// <summary>
        /// The items of both lists, a's first; null only when both are null.
        /// </summary>
        public static T[] JoinLists<T>(T[] a, T[] b)
        {
            if (a == null || b == null)
            {
                return a ?? b;
            }
            T[] joined = new T[a.Length + b.Length];
            a.CopyTo(joined, 0);
            b.CopyTo(joined, a.Length);
            return joined;
        }

        /// <summary>
        /// True when the desktop app (process EvritraVantage) runs.
        /// </summary>
        public static bool IsVantage3Running()
        {
            try
            {
                return System.Diagnostics.Process.GetProcessesByName("EvritraVantage").Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void RestartWMIService()
        {
            try
            {
                using (ServiceController wmi = new ServiceController("Winmgmt"))
                {
                    if (wmi.Status == ServiceControllerStatus.Running)
                    {
                        wmi.Stop();
                        wmi.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    wmi.Start();
                    wmi.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Cannot restart the WMI service: " + ex.Message);
            }
        }

        private static string ReadBios(string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT " + property + " FROM Win32_BIOS"))
                {
                    foreach (ManagementBaseObject bios in searcher.Get())
                    {
                        return (bios[property] as string ?? string.Empty).Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Cannot read " + property + " of Win32_BIOS: " + ex.Message);
            }
            return string.Empty;
        }

        private static int ReadVersionPart(string valueName, int fallback)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CURRENT_VERSION_KEY))
                {
                    object value = key?.GetValue(valueName);
                    if (value is int)
                    {
                        return (int)value;
                    }
                }
            }
            catch (Exception)
            {
            }
            return fallback;
        }
    }
}
