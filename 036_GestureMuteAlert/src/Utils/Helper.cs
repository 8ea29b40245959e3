/*
 * Static WPF helpers for theming, language switching and window styling. LoadTheme has to run
 * first: it captures the first merged dictionary of the application resources. LoadBrush and
 * LoadBrushResource then swap that dictionary's own merged dictionaries for a single brush file,
 * and both do nothing while the captured dictionary is still null. The dark flag stored by
 * OnDarkLightChanged is reused by later high-contrast changes and theme loads, and each change
 * handler raises its static event after reloading. Native calls read the high-contrast scheme and
 * system colors to pick a border color, and they add an extended window style bit.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace GestureMuteAlert.Utils
{
    public class Helper
    {
        /// <summary>
        /// Sequential layout matches the native struct filled by SystemParametersInfo; CbSize must
        /// hold its marshalled size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct HIGHCONTRAST
        {
            public int CbSize;
            public int DwFlags;
            public IntPtr LpszDefaultScheme;
        }

        [DllImport("User32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref HIGHCONTRAST pvParam, int fWinIni);

        [DllImport("User32.dll", EntryPoint = "GetSysColor")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int GetSysColor(int nIndex);

        [DllImport("User32.dll", EntryPoint = "GetWindowLong")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("User32.dll", EntryPoint = "SetWindowLong")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int SpiGetHighConstrat = 0x0042;
        private const int ColorActiveBorder = 10;

        public static event Action<bool> DarkLightModeChanged;
        public static event Action<bool> HighContrastChanged;
        public static event Action<string> LanguageChanged;
        /// <summary>
        /// Stays null until LoadTheme runs; every brush swap goes through this dictionary.
        /// </summary>
        private static ResourceDictionary mAppResourceDictionary;
        /// <summary>
        /// Starts as false, so themes load in light mode until OnDarkLightChanged reports
        /// otherwise.
        /// </summary>
        private static bool mIsDarkMode;

        public static void OnLanguageChanged(string language)
        {
            try
            {
                LogUtil.Logger.Info("OnLanguageChanged to " + language);

                var languageCheck = language.ToLower();
                if (languageCheck.StartsWith("zh-"))
                {
                    // Uses the same Chinese folding as Translator: "zh-MO" becomes "zh-TW" and
                    // "zh-SG" becomes "zh-CN". A null language throws here and is only logged, so
                    // no event is raised.
                    language = (new string[] { "zh-hant-tw", "zh-hant", "zh-hk", "zh-mo", "zh-tw" }).Contains(languageCheck) ? "zh-TW" : "zh-CN";
                    LogUtil.Logger.Info("assign language to " + language);
                }

                // The culture is replaced only when it differs from the current one, ignoring
                // case, but LanguageChanged is raised in both cases.
                if (string.Compare(System.Globalization.CultureInfo.CurrentUICulture.Name, language, true) != 0)
                {
                    var culture = new System.Globalization.CultureInfo(language);
                    System.Globalization.CultureInfo.CurrentCulture = culture;
                    System.Globalization.CultureInfo.CurrentUICulture = culture;
                }

                LanguageChanged?.Invoke(language);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("OnLanguageChanged error: " + ex.Message);
            }
        }

        public static void OnDarkLightChanged(bool isDarkMode)
        {
            try
            {
                LogUtil.Logger.Info($"OnDarkLightChanged: isDarkMode = {isDarkMode}");

                mIsDarkMode = isDarkMode;
                // High contrast is read live from SystemParameters, while the new dark flag is
                // stored first so that later high-contrast changes reuse it.
                LoadBrushResource(SystemParameters.HighContrast, isDarkMode);
                DarkLightModeChanged?.Invoke(isDarkMode);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed for " + ex.Message);
            }
        }

        public static void OnHighContrastChanged(bool isHighContrast)
        {
            try
            {
                LogUtil.Logger.Info($"OnHighContrastChanged: isHighContrast = {isHighContrast}");

                LoadBrushResource(isHighContrast, mIsDarkMode);
                HighContrastChanged?.Invoke(isHighContrast);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed for " + ex.Message);
            }
        }

        public static void LoadTheme(bool isHighContrast)
        {
            try
            {
                LogUtil.Logger.Info($"LoadTheme: isHighContrast = {isHighContrast}, isDarkMode = {mIsDarkMode}");
                // Throws when the application has no merged dictionaries; the exception is logged
                // and the previous reference is kept.
                mAppResourceDictionary = Application.Current.Resources.MergedDictionaries[0];
                LoadBrushResource(isHighContrast, mIsDarkMode);
                HighContrastChanged?.Invoke(isHighContrast);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed for " + ex.Message);
            }
        }

        public static void LoadBrush()
        {
            try
            {
                // Clears every nested dictionary, dropping the current theme brushes before the
                // transparent set is added.
                mAppResourceDictionary?.MergedDictionaries.Clear();

                var loadThemeFile = new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/GestureMuteAlert;component/Styles/TransparentBrush.xaml", UriKind.RelativeOrAbsolute)
                };
                mAppResourceDictionary?.MergedDictionaries.Add(loadThemeFile);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed for " + ex.Message);
            }
        }

        private static string GetThemeXamlFile(bool isHighContrast, bool isDarkMode)
        {
            // High contrast takes priority over dark mode: high contrast with dark mode on still
            // yields HighContrastBrush.xaml.
            if (isHighContrast)
            {
                return "HighContrastBrush.xaml";
            }
            else if (isDarkMode)
            {
                return "DarkModeBrush.xaml";
            }
            else
            {
                return "DefaultBrush.xaml";
            }
        }

        /// <summary>
        /// Because this is async void, callers do not wait for it. The swap runs synchronously up
        /// to the await, and errors there are caught and logged.
        /// </summary>
        private static async void LoadBrushResource(bool isHighContrast, bool isDarkMode)
        {
            try
            {
                LogUtil.Logger.Info($"LoadBrushResource: isHighContrast = {isHighContrast}, isDarkMode = {isDarkMode}");
                mAppResourceDictionary?.MergedDictionaries.Clear();

                string themeFile = GetThemeXamlFile(isHighContrast, isDarkMode);
                LogUtil.Logger.Info("caculate theme file: " + themeFile);
                var uri = new Uri($"pack://application:,,,/{"GestureMuteAlert"};component/Styles/{themeFile}", UriKind.RelativeOrAbsolute);

                var loadThemeFile = new ResourceDictionary
                {
                    Source = uri
                };
                mAppResourceDictionary?.MergedDictionaries.Add(loadThemeFile);

                // Yields at ApplicationIdle priority, so the method resumes only after dispatcher
                // work queued at higher priority has run.
                await Dispatcher.Yield(DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("LoadBrushResource error: " + ex.Message);
            }
        }

        public static void WindowSetStyle(Window window)
        {
            var hwnd = (new WindowInteropHelper(window)).Handle;
            var style = GetWindowLong(hwnd, -20);
            // Reads the value at index -20, ORs in bit 0x80 and writes it back, keeping all other
            // bits. Before the window has a handle, Handle is IntPtr.Zero.
            SetWindowLong(hwnd, -20, style | 0x80);
        }

        public static bool IsLightHighContrastTheme()
        {
            var color = SystemColors.WindowColor;
            // Computes a weighted brightness from 0 to 255: white gives 255 and counts as light,
            // while (128,128,128) gives exactly 128 and does not.
            var brightness = (color.R * 299 + color.G * 587 + color.B * 114) / 1000.0;
            return brightness > 128.0;
        }

        public static Color GetHighContrastBorderColor(ref bool isHighContrastLight)
        {
            var highContrast = new HIGHCONTRAST();
            highContrast.CbSize = Marshal.SizeOf(typeof(HIGHCONTRAST));
            // Reset first, so every return path except the light branch leaves the flag false.
            isHighContrastLight = false;
            var bReturn = SystemParametersInfo(SpiGetHighConstrat, highContrast.CbSize, ref highContrast, 0);
            if (bReturn && highContrast.LpszDefaultScheme != IntPtr.Zero)
            {
                var scheme = Marshal.PtrToStringAuto(highContrast.LpszDefaultScheme);
                // A scheme name containing "1" is checked before "2", so a name with both digits
                // gets the first color.
                if (scheme.IndexOf("1", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return Color.FromRgb(218, 253, 255);
                }

                if (scheme.IndexOf("2", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return Color.FromRgb(134, 140, 255);
                }

                if (IsLightHighContrastTheme())
                {
                    isHighContrastLight = true;
                    return Color.FromRgb(54, 88, 121);
                }
                else
                {
                    return Color.FromRgb(245, 197, 42);
                }
            }

            // Used when the native call fails or returns no scheme name.
            return GetSystemBorderColor();
        }

        public static Color GetSystemBorderColor()
        {
            var systemColor = GetSysColor(ColorActiveBorder);
            // The native value keeps red in the low byte, green in the next byte and blue above
            // it; for example, 0x00336699 gives R 0x99, G 0x66 and B 0x33.
            var systemColorAlpha = (byte)(systemColor & 0x000000FF);
            var systemColorRed = (byte)((systemColor & 0x0000FF00) >> 8);
            var systemColorGreen = (byte)((systemColor & 0x00FF0000) >> 16);
            return Color.FromRgb(systemColorAlpha, systemColorRed, systemColorGreen);
        }
    }
}
