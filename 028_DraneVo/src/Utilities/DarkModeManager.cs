/*
 * Holds the current dark-mode flag and pushes changes to the web UI as a darkModeThemeChanged
 * event.
 */
using Evritra.VantageService.Utilities;
using DraneVo.InjectionObject;
using System.Threading.Tasks;

namespace DraneVo.Utilities
{
    public class DarkModeManager
    {
        public static bool IsDarkMode { get; set; }

        public static void InitDarkMode()
        {
            // The synchronous system value is set first so readers have a value at once. The
            // background task then replaces it with ThemeHelper's answer and dispatches the event.
            IsDarkMode = ThemeHelper.IsSystemDarkMode();

            Task.Run(async () =>
            {
                IsDarkMode = await ThemeHelper.IsDarkMode();
                LogUtil.Logger.Info($"Get vantage dark mode: {IsDarkMode}");

                // The event is skipped when WindowManage is null, for example if the UI is not
                // attached yet. IsDarkMode is still updated.
                VantageAPI.Intance.WindowManage?.DispatchEvent("darkModeThemeChanged", IsDarkMode);
            });
        }

        /// <summary>
        /// Stores the given value, dispatches it to the UI and then logs it.
        /// </summary>
        public static void NotifyUI(bool isDarkMode)
        {
            IsDarkMode = isDarkMode;
            VantageAPI.Intance.WindowManage?.DispatchEvent("darkModeThemeChanged", IsDarkMode);
            LogUtil.Logger.Info($"Notify ui dark mode: {IsDarkMode}");
        }
    }
}
