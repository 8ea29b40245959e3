/*
 * Reads, writes and deletes named values under one per-user key below HKCU\SOFTWARE, and creates
 * that key when it is missing. When it creates the key, it first copies every value found under
 * the older key path into it. The copy only happens on the access that creates the key, so a
 * legacy value is copied once and is not re-copied later. Each public method opens the key through
 * GetRegistry, uses it for one operation and then disposes it. Any exception is logged as a
 * warning and swallowed, so a failed read returns null and a failed write or delete does nothing.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;

namespace TalviRio.AutoLaunch.Service
{
    public class AutoLaunchRegistryAgent : IRegistryAgent
    {
        /// <summary>
        /// Both key paths are relative to HKCU\SOFTWARE, not to the hive root.
        /// </summary>
        public static readonly string AutoLaunchRegKey = @"Evritra\VantageService\AddinData\TalviRio\AutoLaunch";

        public static readonly string AutoLaunchRegKeyLegacy = @"Evritra\ImController\PluginData\EvritraCompanionAppPlugin\AutoLaunch";

        /// <summary>
        /// Returns a writable key, or null when HKCU\SOFTWARE cannot be opened. The caller owns the
        /// returned key and must dispose it, while the SOFTWARE handle itself is closed here.
        /// </summary>
        private RegistryKey GetRegistry()
        {
            using (var key = Registry.CurrentUser.OpenSubKey("SOFTWARE", true))
            {
                var create = key?.OpenSubKey(AutoLaunchRegKey, true);
                if (create == null)
                {
                    create = key?.CreateSubKey(AutoLaunchRegKey);
                    // The legacy key is only read when the new key had to be created. If a key
                    // already exists at the new path, nothing is copied, even if the legacy key
                    // holds values.
                    using (var legacyKey = key?.OpenSubKey(AutoLaunchRegKeyLegacy, true))
                    {
                        if (legacyKey != null)
                        {
                            var valueNames = legacyKey.GetValueNames();
                            foreach (var valueName in valueNames)
                            {
                                // SetValue(name, object) infers the value kind from the object
                                // that GetValue returns.
                                create?.SetValue(valueName, legacyKey.GetValue(valueName));
                            }
                        }
                    }
                }

                return create;
            }
        }

        public object GetValue(string name)
        {
            object result = null;
            try
            {
                using (var registry = GetRegistry())
                {
                    // A null key, or a name that is not present, both give a null result.
                    result = registry?.GetValue(name);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("GetValue failed, name: " + name + " error: " + ex.Message);
            }

            return result;
        }

        public void SetValue(string name, string value)
        {
            try
            {
                using (var registry = GetRegistry())
                {
                    // Values are always stored as REG_SZ, so callers that read them back get
                    // strings.
                    registry?.SetValue(name, value, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("SetValue failed, name: " + name + ", error: " + ex.Message);
            }
        }

        public void DeleteValue(string name)
        {
            try
            {
                using (var registry = GetRegistry())
                {
                    // RegistryKey.DeleteValue(string) throws when the name is absent, so deleting
                    // a missing value ends in the logged warning instead of failing the caller.
                    registry?.DeleteValue(name);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("DeleteValue failed, name: " + name + ", error: " + ex.Message);
            }
        }
    }
}
