/*
 * Keeps settings, states and metrics as JSON strings in the current user's add-in settings, and a
 * flag in machine-wide settings. Storage composes each key through StorageUtil and converts values
 * to and from JSON. For example, key "Toast.OnBoarding" is written under "Toast.OnBoarding.Status"
 * as state and "Toast.OnBoarding.Settings" as config, so one logical key can hold both. Config and
 * metrics calls catch and log exceptions. State calls do not, so errors from reading, writing or
 * parsing reach the caller.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using System;

namespace BrivoRix.Common
{
    public class Storage : IStorage
    {
        public bool GetConfig<T>(string key, out T value)
        {
            value = default;
            try
            {
                // Returns false with a default value when nothing is stored, or when reading or
                // parsing throws.
                return StorageUtil.DeserializeConfig(AddinSetting.CurrentUser.Read(StorageUtil.GetConfigKey(key)), out value);
            }
            catch(Exception ex)
            {
                Logger.Error("Exception at parsing storage data:" + ex.Message);
                return false;
            }
        }

        public bool GetMetrics<T>(string key, out T value)
        {
            value = default;
            try
            {
                return StorageUtil.DeserializeConfig(AddinSetting.CurrentUser.Read(StorageUtil.GetMetricKey(key)), out value);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception at parsing metrics storage data:" + ex.Message);
                return false;
            }
        }

        public bool GetState(string key, bool defaultValue = false)
        {
            // An absent or empty entry yields defaultValue. Malformed JSON throws from here
            // because there is no catch.
            if (StorageUtil.DeserializeConfig(AddinSetting.CurrentUser.Read(StorageUtil.GetStatusKey(key)), out bool value))
            {
                return value;
            }
            return defaultValue;
        }

        public void SetConfig<T>(string key, T value)
        {
            try
            {
                // A null value serializes to nothing, so the previous stored entry is left
                // unchanged rather than cleared.
                if (StorageUtil.SerializeConfig<T>(value, out string config))
                {
                    AddinSetting.CurrentUser.Write(StorageUtil.GetConfigKey(key), config);
                }
            }
            catch(Exception ex)
            {
                Logger.Error("Exception at storage config: " + ex.Message);
            }
        }

        public void SetMetrics<T>(string key, T value)
        {
            try
            {
                if (StorageUtil.SerializeConfig(value, out string config))
                {
                    AddinSetting.CurrentUser.Write(StorageUtil.GetMetricKey(key), config);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception at storage metric: " + ex.Message);
            }
        }

        public void SetState(string key, bool value)
        {
            // A bool always serializes, so true is written as "true" and false as "false".
            if (StorageUtil.SerializeConfig(value, out string config))
            {
                AddinSetting.CurrentUser.Write(StorageUtil.GetStatusKey(key), config);
            }
        }

        public bool GetAwareEnbale()
        {
            // Any non-empty stored text counts as enabled, not only "true".
            return !string.IsNullOrEmpty(AddinSetting.LocalMachine.Read(StorageUtil.GetAwareEnableKey()));
        }

        public void SetAwareEnbale()
        {
            // Writes to the machine-wide store, unlike every other method here, which uses the
            // current user.
            AddinSetting.LocalMachine.Write(StorageUtil.GetAwareEnableKey(), "true");
        }
    }
    /// <summary>
    /// Key builders and the JSON helpers shared by the storage methods.
    /// </summary>
    public class StorageUtil
    {
        public static bool SerializeConfig<T>(T value, out string config)
        {
            // The false return tells callers to skip the write entirely.
            if (value == null)
            {
                config = null;
                return false;
            }
            config = JsonConvert.SerializeObject(value);
            return true;
        }

        public static bool DeserializeConfig<T>(string config, out T value)
        {
            // Empty and null are treated alike as "no stored value".
            if(string.IsNullOrEmpty(config))
            {
                value = default;
                return false;
            }
            // Json.NET exceptions from malformed text are not caught here and propagate to the
            // caller.
            value = JsonConvert.DeserializeObject<T>(config);
            return true;
        }

        /// <summary>
        /// Appends a suffix, so "Modes" becomes "Modes.Settings".
        /// </summary>
        public static string GetConfigKey(string key)
        {
            return $"{key}.Settings";
        }
        public static string GetStatusKey(string key)
        {
            return $"{key}.Status";
        }
        public static string GetMetricKey(string key)
        {
            return $"{key}.Metrics";
        }

        /// <summary>
        /// A fixed key, so the aware flag is shared by all callers.
        /// </summary>
        public static string GetAwareEnableKey()
        {
            return "Modes.AwareEnable";
        }
    }
}
