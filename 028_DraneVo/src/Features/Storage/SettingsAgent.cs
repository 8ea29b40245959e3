/*
 * Wraps named settings containers in static helpers that check, read, write and delete single
 * keys. Each call builds a new SettingsContainer for the given container name, does one operation
 * and lets no exception escape. Failures are logged at Info level and become false, null or a
 * silent no-op. No state is kept between calls.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DraneVo.Features.Storage
{
    public sealed class SettingsAgent
    {
        public SettingsAgent()
        {

        }

        /// <summary>
        /// Scans every stored pair instead of looking the key up, so the match ignores case: asking
        /// for "isready" finds "IsReady". Returns false both when the key is absent and when
        /// opening or reading the container throws.
        /// </summary>
        public static bool ContainsKey(string container, string key)
        {
            try
            {
                SettingsContainer settings = new SettingsContainer(container);

                foreach (var pair in settings.GetValues())
                {
                    if (pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("Exception while ContainsKey. container:" + container + ", key: " + key
                + ", ErrMsg: " + e.Message);
            }
           
            return false;
        }

        /// <summary>
        /// Passes the key straight to the container, so any case folding here is up to
        /// SettingsContainer, unlike ContainsKey. Returns null if creating or reading the container
        /// throws.
        /// </summary>
        public static object GetValue(string container, string key)
        {
            object value = null;
            try
            {
                SettingsContainer settings = new SettingsContainer(container);
                value = settings.GetValue(key);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("Exception while GetValue. container:" + container + ", key: " + key
                + ", ErrMsg: " + e.Message);
            }
            return value;
        }

        /// <summary>
        /// Callers get no sign of failure: an exception is only logged, with the value's text
        /// included.
        /// </summary>
        public static void SetValue(string container, string key, object value)
        {
            try
            {
                SettingsContainer UserSetting = new SettingsContainer(container);
                UserSetting.SetValue(key, value);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Exception while SetValue: container: {container}, key: {key}, value: {value}, ErrMsg: {e.Message}");
            }
        }
        public static void DeleteKey(string container, string key)
        {
            try
            {
                SettingsContainer UserSetting = new SettingsContainer(container);
                UserSetting.DeleteValue(key);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("Exception while DeleteKey. container: " + container + ", key: " + key
                                + ", ErrMsg: " + e.Message);
            }
        }
    }
}
