/*
 * Seeds a per-user registry flag for the add-in on install and removes it on uninstall, and is
 * exported through MEF as an IAddinInstallation. Install creates the key if needed and writes 1
 * only when the value is absent. Uninstall deletes just that value and leaves the key in place.
 * Both methods log any exception and swallow it.
 */
using GarneVel.Addin;
using Evritra.VantageService.Utilities;
using System;
using System.ComponentModel.Composition;
using Microsoft.Win32;

namespace GarneVel.Installer
{
    [Export(typeof(IAddinInstallation))]
    public class SmartInteractAddinInstaller : IAddinInstallation
    {
        public void Install(string previousVersion)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(addinRegPath))
                {
                    if (key != null)
                    {
                        // Writing only when the value is absent keeps an existing setting, so a 0
                        // stays 0 on reinstall; previousVersion is not consulted.
                        if (key.GetValue(regECMSupportHotkey) == null)
                        {
                            key.SetValue(regECMSupportHotkey, 1);
                        }
                        key.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("SmartInteractAddinInstaller：UpdateRegValue exception: " + exception.Message);
            }
        }

        public void Uninstall()
        {
            try
            {
                // OpenSubKey returns null when the key does not exist, so uninstall on a profile
                // without the key does nothing.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(addinRegPath, true))
                {
                    if (null != key)
                    {
                        // Passing false means a missing value raises no exception.
                        key.DeleteValue(regECMSupportHotkey, false);
                        key.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("SmartInteractAddinInstaller：Uninstall Delete RegValue exception: " + exception.Message);
            }
        }

        /// <summary>
        /// Relative to HKEY_CURRENT_USER and shared by both methods.
        /// </summary>
        private static string addinRegPath = @"Software\Evritra\VantageService\AddinData\SmartInteractAddin\ECM";
        private static string regECMSupportHotkey = "ECMSupportHotkey";
    }
}
