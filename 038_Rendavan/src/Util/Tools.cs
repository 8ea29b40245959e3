using System;
using Microsoft.Win32;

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
