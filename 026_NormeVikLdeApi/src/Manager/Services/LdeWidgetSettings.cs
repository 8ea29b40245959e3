using System.Collections.Generic;
using Evritra.LdeApi.Core.JsonObjects;
using DeviceInformation = Evritra.VantageService.Utilities.DeviceInformation;

namespace NormeVik.LdeApi.Manager.Services
{
    /// <summary>
    /// Encapsulates the LDE settings in order to encapsulate the LDE behavior and return value.
    /// </summary>
    public static class LdeWidgetSettings
    {
        /// <summary>
        /// Locale keys are matched exactly and case-sensitively, so only these lowercase forms get
        /// a localized theme suffix.
        /// </summary>
        private static readonly Dictionary<string, string> CULTURE_TO_THEME = new Dictionary<string, string>
        {
            {"ja", "ja"},
            {"ko", "ko"},
            {"zh-hans", "zh_cn"},
            {"zh-hant", "zh_hk"}
        };

        /// <summary>
        /// Locales missing here pass through unchanged as the language code.
        /// </summary>
        private static readonly Dictionary<string, string> LANGUAGE = new Dictionary<string, string>
        {
            {"zh-hans", "zh-CN"},
            {"zh-hant", "zh"},
            {"pt-br", "pt_BR"}
        };

        /// <summary>
        /// Gets the settings defined in the system for the language and theme.
        /// </summary>
        /// <param name="theme">The theme for the UI (light or dark).</param>
        /// <returns>An object with the language and theme.</returns>
        public static ModuleSettings GetModuleSettings(string theme = "light")
        {
            // The same locale string drives both the language and the theme, so the two tables
            // must use the same key format.
            string currentCulture = DeviceInformation.Device.Os.CurrentLocale;
            string lThemeLanguageDir = GetLanguageCode(currentCulture);
            string lThemeStyle = GetCultureByTheme(theme, currentCulture);
            return new ModuleSettings { Language = lThemeLanguageDir, Style = lThemeStyle };
        }

        /// <summary>
        /// Appends the mapped suffix to the theme, e.g. "dark" with "zh-hans" gives "dark_zh_cn";
        /// unmapped locales keep the bare theme.
        /// </summary>
        private static string GetCultureByTheme(string theme, string locale)
        {
            if (!CULTURE_TO_THEME.ContainsKey(locale))
            {
                return theme;
            }

            return $"{theme}_{CULTURE_TO_THEME[locale]}";
        }

        /// <summary>
        /// For example, "pt-br" becomes "pt_BR" and "fr-fr" comes back as "fr-fr".
        /// </summary>
        private static string GetLanguageCode(string locale)
        {
            if (!LANGUAGE.ContainsKey(locale))
            {
                return locale;
            }

            return LANGUAGE[locale];
        }
    }
}
