using System;
using Microsoft.Win32;

namespace Telrevex.Util
{
    public static class RegistryUtilities
    {
        public enum REGUTIL_KEYS
        {
            HKCR,
            HKCU,
            HKLM,
            HKU,
            HKEY_LOCAL_MACHINE = HKLM,
            USERMACHINE = HKLM
        }

        private static RegistryKey Root(REGUTIL_KEYS key)
        {
            switch (key)
            {
                case REGUTIL_KEYS.HKCR: return Registry.ClassesRoot;
                case REGUTIL_KEYS.HKCU: return Registry.CurrentUser;
                case REGUTIL_KEYS.HKU: return Registry.Users;
                default: return Registry.LocalMachine;
            }
        }

        /// <summary>
        /// The string value, or null when the key or value is missing.
        /// </summary>
        public static string ReadSZ(REGUTIL_KEYS key, string subKey, string name)
        {
            using (RegistryKey registryKey = Root(key).OpenSubKey(subKey))
            {
                return registryKey?.GetValue(name)?.ToString();
            }
        }

        /// <summary>
        /// The DWORD value, or -1 when the key or value is missing or not a number.
        /// </summary>
        public static int ReadDWORD(REGUTIL_KEYS key, string subKey, string name)
        {
            using (RegistryKey registryKey = Root(key).OpenSubKey(subKey))
            {
                object value = registryKey?.GetValue(name);
                if (value is int i)
                    return i;
                return value != null && int.TryParse(value.ToString(), out int parsed) ? parsed : -1;
            }
        }

        /// <summary>
        /// Deletes one value of a key; a missing key does nothing, a missing value throws only when asked.
        /// </summary>
        public static void DeleteRegName(REGUTIL_KEYS key, string subKey, string name, bool throwOnMissingValue)
        {
            using (RegistryKey registryKey = Root(key).OpenSubKey(subKey, true))
            {
                registryKey?.DeleteValue(name, throwOnMissingValue);
            }
        }
    }
}
