using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.RegistryUtil
{
    /// <summary>
    /// Registry access by full key path. The flag picks the 32-bit view of the hive; failures are
    /// logged and answered with null or false, except a failed write, which is logged and thrown.
    /// </summary>
    public class RegistryHelper : IRegistryHelper
    {
        /// <summary>
        /// Held from a key's opening to its closing. Mono's registry keeps one entry for the equal keys
        /// that several threads hold open, and the first of them to close drops it: the others then read
        /// no value where there is one. The update engine's search reads the SMBIOS key on two threads at
        /// once (its e-gather's and its catalog's), so each key is opened here under this lock.
        /// </summary>
        private static readonly object KeyAccess = new object();

        public string QueryValue(string keyPath, string valueName, bool isWow6432 = false)
        {
            try
            {
                lock (KeyAccess)
                using (RegistryKey key = OpenKey(keyPath, isWow6432, false))
                {
                    return key?.GetValue(valueName)?.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"QueryValue {keyPath}\\{valueName} failed: {ex.Message}");
                return null;
            }
        }

        public bool WriteValue(string keyPath, string valueName, object value, bool isWow6432 = false, RegistryValueType type = RegistryValueType.String)
        {
            try
            {
                lock (KeyAccess)
                using (RegistryKey key = OpenKey(keyPath, isWow6432, true))
                {
                    if (type == RegistryValueType.DWord)
                    {
                        key.SetValue(valueName, Convert.ToInt32(value), RegistryValueKind.DWord);
                    }
                    else
                    {
                        key.SetValue(valueName, value?.ToString() ?? string.Empty, RegistryValueKind.String);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"WriteValue {keyPath}\\{valueName} failed: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// False where the value or its key is not there or can't be deleted.
        /// </summary>
        public bool DeleteValue(string keyPath, string valueName, bool isWow6432 = false)
        {
            try
            {
                lock (KeyAccess)
                using (RegistryKey key = OpenKey(keyPath, isWow6432, false, true))
                {
                    if (key?.GetValue(valueName) == null)
                    {
                        return false;
                    }
                    key.DeleteValue(valueName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"DeleteValue {keyPath}\\{valueName} failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Deletes the key with its subkeys; false where it is not there or can't be deleted.
        /// </summary>
        public bool DeleteKey(string keyPath, bool isWow6432 = false)
        {
            int split = keyPath.LastIndexOf('\\');
            try
            {
                lock (KeyAccess)
                using (RegistryKey parent = OpenKey(keyPath.Substring(0, split), isWow6432, false, true))
                {
                    if (parent?.OpenSubKey(keyPath.Substring(split + 1)) == null)
                    {
                        return false;
                    }
                    parent.DeleteSubKeyTree(keyPath.Substring(split + 1));
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"DeleteKey {keyPath} failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The names of the key's subkeys, or null where the key can't be read.
        /// </summary>
        public string[] QuerySubKeys(string keyPath, bool isWow6432 = false)
        {
            try
            {
                lock (KeyAccess)
                using (RegistryKey key = OpenKey(keyPath, isWow6432, false))
                {
                    return key?.GetSubKeyNames();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"QuerySubKeys {keyPath} failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Every value of the key by name, or null where the key can't be read.
        /// </summary>
        public Dictionary<string, string> QueryAll(string keyPath, bool isWow6432 = false)
        {
            try
            {
                lock (KeyAccess)
                using (RegistryKey key = OpenKey(keyPath, isWow6432, false))
                {
                    return key?.GetValueNames().ToDictionary(name => name, name => key.GetValue(name)?.ToString());
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"QueryAll {keyPath} failed: {ex.Message}");
                return null;
            }
        }

        private static RegistryKey OpenKey(string keyPath, bool isWow6432, bool create, bool writable = false)
        {
            int split = keyPath.IndexOf('\\');
            string hiveName = split < 0 ? keyPath : keyPath.Substring(0, split);
            string subKey = split < 0 ? string.Empty : keyPath.Substring(split + 1);
            RegistryHive hive;
            switch (hiveName.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    hive = RegistryHive.LocalMachine;
                    break;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    hive = RegistryHive.CurrentUser;
                    break;
                case "HKEY_USERS":
                case "HKU":
                    hive = RegistryHive.Users;
                    break;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    hive = RegistryHive.ClassesRoot;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    hive = RegistryHive.CurrentConfig;
                    break;
                default:
                    throw new ArgumentException("unknown hive in " + keyPath);
            }
            using (RegistryKey root = RegistryKey.OpenBaseKey(hive, isWow6432 ? RegistryView.Registry32 : RegistryView.Default))
            {
                return create ? root.CreateSubKey(subKey) : root.OpenSubKey(subKey, writable);
            }
        }
    }
}
