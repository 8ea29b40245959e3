/*
 * Looks up one cloud setting by key; if the lookup throws, it logs a warning and returns an empty
 * string instead of the exception.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json.Linq;
using System;


namespace SmartPerformanceUserAddin
{
    public static class AddinCloudSettingsAgent
    {
        public static string GetSetting(string settingKey)
        {
            // Stays empty when the indexer throws, which is the only failure signal callers get.
            string settingValue = string.Empty;
            try
            {
                settingValue = AddinEnvironment.CloudSettings[settingKey];
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Warning, "Notification: AddinSettingsAgent-GetSettings failed, exception is " + e.Message + ".");
            }
            return settingValue;
        }
    }
}
