using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using WidgetShared;
using WidgetShared.Utilities;

namespace DraneVo.Utilities
{
    /// <summary>
    /// Dark or light: the system's app theme (the user's AppsUseLightTheme setting) and Vantage's
    /// own theme choice, the mode of its last theme-changed event ("system" when none came).
    /// </summary>
    public static class ThemeHelper
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        /// <summary>
        /// True when the user's apps use the dark theme; light when the setting is missing.
        /// </summary>
        public static bool IsSystemDarkMode()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey))
                {
                    return key?.GetValue("AppsUseLightTheme") is int useLight && useLight == 0;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Read system theme error: " + ex.Message);
            }

            return false;
        }

        public static Task<ThemeMode> GetVantageThemePreference()
        {
            return Task.Run(() =>
            {
                var mode = new LocalSettingsManager().ReadCurrentUser(AddinConstant.VantageThemeModeKey);
                switch (mode?.ToLowerInvariant())
                {
                    case "dark":
                        return ThemeMode.Dark;
                    case "light":
                        return ThemeMode.Light;
                    default:
                        return ThemeMode.System;
                }
            });
        }

        public static async Task<bool> IsDarkMode()
        {
            var preference = await GetVantageThemePreference();
            return preference == ThemeMode.System ? IsSystemDarkMode() : preference == ThemeMode.Dark;
        }
    }
}
