/*
 * Reads one named value from the add-in's cloud settings, such as the warranty intervals that
 * WarrantyAgent.GetIntervals reads. Any exception from the lookup is logged and turned into an
 * empty-string result, so callers only need an empty check.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Linq;

namespace UsageReminder.Services
{
    public class AddinSettingsAgent
    {
        public AddinSettingsAgent()
        {

        }

        public static string GetSettings(string settingId)
        {
            string cloudSettingsValue = string.Empty;

            try
            {
                //Getting bagdata from the AddinEnvironment.CloudSettings file
                cloudSettingsValue = AddinEnvironment.CloudSettings[settingId];
            }
            catch(Exception e)
            {
                Logger.Log(Logger.Level.Error, "Notification: AddinSettingsAgent-GetSettings failed, exception is " + e.Message + ".");
            }
            return cloudSettingsValue;
        }
    }
}
