using System;
using System.Collections.Generic;
using System.Security.Principal;
using Telrevex.Util.Enum;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;

namespace Telrevex.Util
{
    public static class EnvironmentUtilities
    {
        private static readonly object cacheLock = new object();

        /// <summary>
        /// How the engine was started; the engine runs here inside the system update add-in.
        /// </summary>
        public static ExecuteType ExecuteType { get; set; } = ExecuteType.PLUGIN;

        /// <summary>
        /// True when the current user is in the administrators' role.
        /// </summary>
        public static bool IsAdministrator
        {
            get
            {
                try
                {
                    return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Warn("Could not read the user's role: " + e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Files whose checksum failed in this run, by local path, with the checksum found and the package title.
        /// </summary>
        public static Dictionary<string, KeyValuePair<string, string>> CrcFailedFiles { get; } = new Dictionary<string, KeyValuePair<string, string>>();

        public static void RecordCrcFailedFileInCache(string localPath, string localCrc, string title)
        {
            lock (cacheLock)
            {
                CrcFailedFiles[localPath] = new KeyValuePair<string, string>(localCrc, title);
            }
            LogUtil.Logger.Warn("CRC check failed for " + localPath + " (" + title + "), crc: " + localCrc);
        }

        public static bool IsCrcFailedFile(string localPath)
        {
            lock (cacheLock)
            {
                return CrcFailedFiles.ContainsKey(localPath);
            }
        }

        /// <summary>
        /// The checksum computed for a file whose check failed, or null.
        /// </summary>
        public static string GetFailedComputedCrc(string localPath)
        {
            lock (cacheLock)
            {
                return CrcFailedFiles.TryGetValue(localPath, out KeyValuePair<string, string> entry) ? entry.Key : null;
            }
        }

        public static string GetFailedCrcPackageName(string localPath)
        {
            lock (cacheLock)
            {
                return CrcFailedFiles.TryGetValue(localPath, out KeyValuePair<string, string> entry) ? entry.Value : null;
            }
        }

        /// <summary>
        /// Repositories that failed in this run ("SUPPORTCENTER" or a folder path), with the reason.
        /// </summary>
        public static Dictionary<string, string> FailedRepository { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The application name shown for automatic updates when the task list names none.
        /// </summary>
        public static string AutoUpdateCurrentAppName { get; set; } = "Evritra Vantage";

        public const string VantageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";

        public const string VantageLEFamilyName = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        private const string PackageFamiliesKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Families\";

        private static readonly string[] BaiyingUninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_is1",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB001}_is1",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB002}_is1",
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB5A9}_is1"
        };

        private static bool IsPackageFamilyInstalled(string familyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PackageFamiliesKey + familyName))
            {
                return key != null && key.SubKeyCount > 0;
            }
        }

        public static bool IsVantageInstalled()
        {
            return IsPackageFamilyInstalled(VantageFamilyName);
        }

        public static bool IsVantageLEInstalled()
        {
            return IsPackageFamilyInstalled(VantageLEFamilyName);
        }

        public static bool IsBaiyingInstalled()
        {
            foreach (string uninstallKey in BaiyingUninstallKeys)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    if (key != null)
                        return true;
                }
            }
            return false;
        }
    }
}
