/*
 * Limits automatic restarts to three per calendar day for the current user. The date and count are
 * kept as JSON in the add-in settings store under one key.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using System;

namespace DraneVo.Utilities
{
    public class AutoRestartManager
    {
        private const string AutoRestartControlKey = "AutoRestartControl";
        /// <summary>
        /// Worked example: the first three calls on one day return true with the count going 1, 2,
        /// 3. The fourth call returns false, and the first call on the next day resets the count to
        /// 1.
        /// </summary>
        private const int MaxAutoRestartPerDay = 3;

        /// <summary>
        /// Each call that returns true also consumes one restart by writing the new count. A day
        /// already at the limit returns false without writing anything.
        /// </summary>
        public static bool CanAutoRestart()
        {
            try
            {
                var autoRestartSettings = GetAutoRestartSettings();
                var today = DateTime.Today;
                if (autoRestartSettings.Date == today)
                {
                    if (autoRestartSettings.Count < MaxAutoRestartPerDay)
                    {
                        autoRestartSettings.Count++;
                        AddinSetting.CurrentUser.Write(AutoRestartControlKey, autoRestartSettings.ToJson());
                        return true;
                    }
                }
                else
                {
                    // Reached when the stored date is any other day, earlier or later; the counter
                    // restarts at 1 for today.
                    autoRestartSettings.Date = today;
                    autoRestartSettings.Count = 1;
                    AddinSetting.CurrentUser.Write(AutoRestartControlKey, autoRestartSettings.ToJson());
                    return true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Failed to read auto-restart setting: " + e.Message);
            }
            // Also returned when reading or writing the settings throws, so any failure denies the
            // restart.
            return false;
        }

        private static AutoRestartSettings GetAutoRestartSettings()
        {
            try
            {
                var autoRestartString = AddinSetting.CurrentUser.Read(AutoRestartControlKey);
                if (!String.IsNullOrEmpty(autoRestartString))
                {
                    var autoRestartSettings = AutoRestartSettings.FromJson(autoRestartString);
                    if (autoRestartSettings != null)
                    {
                        return autoRestartSettings;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Failed to get auto-restart settings: " + e.Message);
            }

            // A missing, empty or unparsable value yields today with a count of 0, so the caller's
            // first check succeeds and stores a count of 1.
            return new AutoRestartSettings { Date = DateTime.Today, Count = 0 };
        }

    }
}
