using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Evritra.VantageService.Utilities.Addin
{
    /// <summary>
    /// The running add-in's own settings, kept as string values in the registry under
    /// SOFTWARE\Evritra\VantageService\AddinData\{add-in name}, in the user's hive or the machine's.
    /// </summary>
    public class AddinSetting
    {
        public static AddinSetting CurrentUser { get; } = new AddinSetting(Registry.CurrentUser);

        public static AddinSetting LocalMachine { get; } = new AddinSetting(Registry.LocalMachine);

        private readonly RegistryKey _hive;

        private AddinSetting(RegistryKey hive)
        {
            _hive = hive;
        }

        private string KeyPath => @"SOFTWARE\Evritra\VantageService\AddinData\" + AddinEnvironment.AddinName;

        /// <summary>
        /// The value of the key, or null where it is not set.
        /// </summary>
        public string Read(string key)
        {
            using (RegistryKey settings = _hive.OpenSubKey(KeyPath))
            {
                return settings?.GetValue(key)?.ToString();
            }
        }

        public bool Write(string key, string value)
        {
            try
            {
                using (RegistryKey settings = _hive.CreateSubKey(KeyPath))
                {
                    settings.SetValue(key, value ?? string.Empty);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"AddinSetting.Write {key} failed: {ex.Message}");
                return false;
            }
        }

        public bool Delete(string key)
        {
            using (RegistryKey settings = _hive.OpenSubKey(KeyPath, true))
            {
                if (settings?.GetValue(key) == null)
                {
                    return false;
                }
                settings.DeleteValue(key);
                return true;
            }
        }

        /// <summary>
        /// A copy of every setting of the add-in, so that callers may delete while they go through it.
        /// </summary>
        public Dictionary<string, string> AllSettings
        {
            get
            {
                var all = new Dictionary<string, string>();
                using (RegistryKey settings = _hive.OpenSubKey(KeyPath))
                {
                    foreach (string name in settings?.GetValueNames() ?? new string[0])
                    {
                        all[name] = settings.GetValue(name)?.ToString();
                    }
                }
                return all;
            }
        }
    }
}
