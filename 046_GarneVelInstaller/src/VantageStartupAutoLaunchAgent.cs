/*
 * Keeps a current-user Windows Run entry pointing at the launcher that sits in the same folder as
 * the running assembly. One method rewrites an existing entry with the current path. The other
 * deletes the entry when no package with the given family name is installed for the user. Both
 * build their own RegistryHelper and share only the static key and value names, so no call order
 * is required.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.RegistryUtil;
using Windows.Management.Deployment;
using Windows.ApplicationModel;

namespace GarneVel.Installer
{
    public class VantageStartupAutoLaunchAgent
    {
        /// <summary>
        /// Package family name, matched case-insensitively against each installed package found by
        /// IsVantageInstalled.
        /// </summary>
        static readonly string VantagePackageName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        public static readonly string VantageLauncherName = "GarneVel.exe";

        public static readonly string WindowsStartupKey = "HKCU\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        public static readonly string VantageStartupName = "GarneVel";

        /// <summary>
        /// Update the registry value for vantage start up
        /// </summary>
        public void UpdateGarneVelStartupValue()
        {
            RegistryHelper registryHelper = new RegistryHelper();
            string value = registryHelper.QueryValue(WindowsStartupKey, VantageStartupName, true);
            // Only an existing, non-empty entry is rewritten, so this never creates an autostart
            // entry that is not already there.
            if (!string.IsNullOrEmpty(value))
            {
                // For an assembly at C:\App\Setup.dll this yields C:\App\GarneVel.exe; a null
                // directory throws InvalidOperationException before anything is written.
                string exePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly()?.Location) ?? throw new InvalidOperationException(), VantageLauncherName);
                registryHelper.WriteValue(WindowsStartupKey, VantageStartupName, exePath, true, RegistryValueType.String);
            }

            LogUtil.Logger.Info(" TalviRio UpdateGarneVelStartupValuemethod is called.");
        }

        /// <summary>
        /// Clean the registry value if the Vantage is not installed
        /// </summary>
        public void CleanStartupRegistryIfVantageUninstalled()
        {
            RegistryHelper registryHelper = new RegistryHelper();
            string value = registryHelper.QueryValue(WindowsStartupKey, VantageStartupName, true);
            // Deletion needs both conditions; a package query that throws also counts as not
            // installed, because IsVantageInstalled then returns false.
            if (!IsVantageInstalled() && !string.IsNullOrEmpty(value))
            {
                registryHelper.DeleteValue(WindowsStartupKey, VantageStartupName, true);
            }

            LogUtil.Logger.Info(" TalviRio UpdateGarneVelStartupValuemethod is called.");
        }

        /// <summary>
        /// Determines if the current instance of the Vantage app is installed.
        /// </summary>
        /// <returns>True if installed, false otherwise.</returns>
        bool IsVantageInstalled()
        {
            bool vantageInstalled = false;
            try
            {
                PackageManager packageManager = new PackageManager();
                // An empty user security identifier asks for packages of the current user.
                IEnumerable<Package> packages = packageManager.FindPackagesForUser(string.Empty, VantagePackageName);
                if (packages != null)
                {
                    foreach (Package package in packages)
                    {
                        // Returns true only on an exact family-name match, ignoring case.
                        if (VantagePackageName.ToLowerInvariant().CompareTo(package.Id.FamilyName.ToLowerInvariant()) == 0)
                        {
                            vantageInstalled = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and leaves the result false.
                LogUtil.Logger.Error("GetCurrentInstalledVersion failed with exception: " + ex.Message);
            }
            return vantageInstalled;
        }
    }
}
