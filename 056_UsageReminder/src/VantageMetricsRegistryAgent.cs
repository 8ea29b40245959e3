/*
 * Writes and deletes the companion app's value under HKCU\SOFTWARE\Evritra\Metrics in the default
 * registry view.
 */
using System;
using Microsoft.Win32;
using Evritra.VantageService.Utilities.LogUtil;

namespace UsageReminder
{
    class VantageMetricsRegistryAgent
    {
        const string MetricsRelativePath = @"SOFTWARE\Evritra\Metrics";
        const string MetricsKey = @"com.evritra.companion";

        /// <summary>
        /// Deletes only the named value and leaves the Metrics key in place. A missing key is
        /// skipped and still returns true, while a missing value makes DeleteValue throw, and
        /// nothing here catches that.
        /// </summary>
        internal bool RemoveRegistryKey()
        {
            var retVal = false;
            using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
            {
                using (RegistryKey subKey = hkcu?.OpenSubKey(MetricsRelativePath, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    subKey?.DeleteValue(MetricsKey, true);
                }
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Opens the key for writing, or creates it when absent, then stores value as a string. The
        /// subkey is disposed in finally, and any exception is logged instead of thrown.
        /// </summary>
        internal void SetRegistryValue(string value)
        {
            try
            {
                using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    RegistryKey subKey = hkcu?.OpenSubKey(MetricsRelativePath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    try
                    {
                        if (subKey == null)
                        {
                            subKey = hkcu.CreateSubKey(MetricsRelativePath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                        }

                        subKey?.SetValue(MetricsKey, value);
                    }
                    finally
                    {
                        subKey?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "Exception while SetRegistryValue. ErrMsg:" + ex.Message);
            }
        }
    }
}
