using System;
using System.Collections.Generic;
using System.Globalization;

namespace TalviRio.SupportDocs.Utilities
{
    /// <summary>
    /// The labels of the support documents in the UI language set by SetCulture; a language without
    /// its own texts (only English ones are held here) gets the English text, an unknown key "".
    /// </summary>
    public static class StringLoader
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Texts = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase)
        {
            {
                "en", new Dictionary<string, string>
                {
                    { "PDF", "PDF" },
                    { "HTML", "HTML" },
                    { "UserGuide", "User Guide" },
                    { "SystemNameUserGuide", "{0} User Guide" },
                    { "SafetyAndGeneralInformation", "Safety and General Information" },
                    { "EvritraLimitedWarranty", "Evritra Limited Warranty" },
                    { "StartingWindows10", "Starting Windows 10" },
                    { "ImportantProductInfo", "Important Product Information" },
                    { "CustomerReplacementGuide", "Customer Replaceable Units Guide" },
                    { "WarrantyTerms", "Warranty Terms" },
                }
            },
        };

        private static string language = "en";

        public static void SetCulture(string uiLanguage)
        {
            language = new CultureInfo(uiLanguage).TwoLetterISOLanguageName;
        }

        public static string GetString(string key)
        {
            if (!Texts.TryGetValue(language, out var texts) || !texts.ContainsKey(key))
            {
                texts = Texts["en"];
            }

            return texts.TryGetValue(key, out var text) ? text : string.Empty;
        }
    }
}
