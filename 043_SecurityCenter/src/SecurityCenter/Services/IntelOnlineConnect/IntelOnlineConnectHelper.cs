/*
 * Reports installation by opening a fixed key under HKEY_LOCAL_MACHINE and checking for a Version
 * value; a missing key and a key without that value both give false.
 */
using System;
using Microsoft.Win32;

namespace SecurityCenter.Services.IntelOnlineConnect
{
    class IntelOnlineConnectHelper
    {
        static String iocInstallationKey = @"SOFTWARE\Intel\Online Connect";

        /// <summary>
        /// Check whether IntelOnlineConnect is installed
        /// </summary>
        public static bool CheckIfIntelOnlineConnectInstalled()
        {
            bool isInstalled = false;
            // The default view follows the process bitness, so a 32-bit process on 64-bit Windows
            // reads the redirected 32-bit registry branch.
            RegistryView registryView = RegistryView.Default;

            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            {
                using (RegistryKey sk = hklm.OpenSubKey(iocInstallationKey))
                {
                    if ((sk != null) && (sk.GetValue("Version") != null))
                    {
                        isInstalled = true;
                    }
                }
            }

            return isInstalled;
        }
    }
}
