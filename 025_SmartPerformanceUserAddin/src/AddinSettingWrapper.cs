/*
 * Wraps the current user's add-in setting store so that no write, delete or read throws: each
 * exception is logged as an error and replaced by a fallback, false for Write and Clear and an
 * empty string for Read.
 */
using System;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;

namespace SmartPerformanceUserAddin
{
    public static class AddinSettingWrapper
    {
        public static bool Write(string key, string value)
        {
            try
            {
                return AddinSetting.CurrentUser.Write(key, value);
            }
            catch (Exception ex)
            {
                Logger.Error("write " + key + " failed: error: " + ex.Message);
            }
            // Reached only after an exception; a false returned by the store itself passes through
            // without logging.
            return false;
        }
        public static bool Clear(string key)
        {
            try
            {
                return AddinSetting.CurrentUser.Delete(key);
            }
            catch (Exception ex)
            {
                Logger.Error("write " + key + " failed: error: " + ex.Message);
            }
            return false;
        }
        public static string Read(string key)
        {
            try
            {
                return AddinSetting.CurrentUser.Read(key);
            }
            catch (Exception ex)
            {
                Logger.Error("read " + key + " failed, error: " + ex.Message);
            }
            // A failed read and an empty stored value both reach the caller as an empty string.
            return string.Empty;
        }
    }
}
