using System;
using System.Linq;
using Microsoft.Win32;
using Evritra.VantageService.Utilities;

namespace Rendavan.Gur
{
    /// <summary>
    /// The registry rules of a package: a key exists, a value equals one given, or its level or
    /// version matches a pattern. Keys are written "HKEY_LOCAL_MACHINE\..." (or "HKLM\...").
    /// </summary>
    public class RegistryDetectionMethods
    {
        /// <summary>
        /// True when one of the keys exists.
        /// </summary>
        public bool EvalRegistryKey(string[] keys)
        {
            if (keys == null)
            {
                return false;
            }
            foreach (string key in keys)
            {
                if (EvalRegistryKey(key))
                {
                    return true;
                }
            }
            return false;
        }

        public bool EvalRegistryKey(string key)
        {
            using (RegistryKey k = OpenKey(key))
            {
                bool result = k != null;
                LogUtil.Logger.Info("Registry key " + key + " exists: " + result);
                return result;
            }
        }

        public bool EvalRegistryKeyValueByValue(string key, string name, int value)
        {
            object actual = ReadValue(key, name);
            return actual is int && (int)actual == value;
        }

        public bool EvalRegistryKeyValueByValue(string key, string name, string value)
        {
            object actual = ReadValue(key, name);
            return actual != null && string.Equals(actual.ToString(), value, StringComparison.OrdinalIgnoreCase);
        }

        public bool EvalRegistryKeyValueByValue(string key, string name, byte[] value)
        {
            byte[] actual = ReadValue(key, name) as byte[];
            return actual != null && value != null && actual.SequenceEqual(value);
        }

        public bool EvalRegistryValueByLevel(string key, string name, string levelPattern)
        {
            object actual = ReadValue(key, name);
            return actual != null && LevelVersionParser.parseLevel(levelPattern, actual.ToString());
        }

        public bool EvalRegistryValueByVersion(string key, string name, string versionPattern)
        {
            object actual = ReadValue(key, name);
            return actual != null && LevelVersionParser.parseVersion(versionPattern, actual.ToString());
        }

        /// <summary>
        /// The hive part of key ("HKEY_LOCAL_MACHINE").
        /// </summary>
        public static string getOpenKey(string key)
        {
            string path = (key ?? string.Empty).Trim();
            int slash = path.IndexOf('\\');
            return slash < 0 ? path : path.Substring(0, slash);
        }

        /// <summary>
        /// The key under its hive.
        /// </summary>
        public static string getKeyLocation(string key)
        {
            string path = (key ?? string.Empty).Trim().TrimEnd('\\');
            int slash = path.IndexOf('\\');
            return slash < 0 ? string.Empty : path.Substring(slash + 1);
        }

        /// <summary>
        /// The value as text, or null when the key or value is missing.
        /// </summary>
        public static string GetRegistryValueAsString(string openKey, string keyLocation, string valueName)
        {
            object value = ReadValue(openKey + "\\" + keyLocation, valueName);
            return value?.ToString();
        }

        private static object ReadValue(string key, string name)
        {
            using (RegistryKey k = OpenKey(key))
            {
                object value = k?.GetValue(name);
                LogUtil.Logger.Info("Registry value " + key + "\\" + name + ": " + value);
                return value;
            }
        }

        private static RegistryKey OpenKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            string path = key.Trim().TrimEnd('\\');
            int slash = path.IndexOf('\\');
            string hive = slash < 0 ? path : path.Substring(0, slash);
            string subKey = slash < 0 ? string.Empty : path.Substring(slash + 1);
            RegistryKey root;
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": case "HKLM": root = Registry.LocalMachine; break;
                case "HKEY_CURRENT_USER": case "HKCU": root = Registry.CurrentUser; break;
                case "HKEY_CLASSES_ROOT": case "HKCR": root = Registry.ClassesRoot; break;
                case "HKEY_USERS": case "HKU": root = Registry.Users; break;
                case "HKEY_CURRENT_CONFIG": case "HKCC": root = Registry.CurrentConfig; break;
                default: return null;
            }
            try
            {
                return subKey.Length == 0 ? root : root.OpenSubKey(subKey);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Cannot open registry key " + key + ": " + ex.Message);
                return null;
            }
        }
    }
}
