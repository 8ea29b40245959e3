using System;
using System.Globalization;
using System.IO;

namespace Telrevex.Nls
{
    /// <summary>
    /// Chooses the language of the user interface among the folders of the translated resources
    /// (one folder a language code, e.g. "EN", "DE"): the override when given, else the OS UI language,
    /// else the default language, else English. None of them present: LanguageNotFoundException.
    /// </summary>
    public class LanguageLoader
    {
        private const string ENGLISH = "EN";

        public string ActiveLanguage { get; private set; }
        public string DefaultLanguage { get; private set; }
        public string OSLanguage { get; private set; }
        public string LanguageForReadmeAndLicense { get; private set; }
        public LanguageType LanguageLoadedType { get; private set; } = LanguageType.Error;

        public LanguageLoader(string translatedFolder, string mappingFile, string defaultLanguage)
            : this(translatedFolder, mappingFile, defaultLanguage, string.Empty)
        {
        }

        public LanguageLoader(string translatedFolder, string mappingFile, string defaultLanguage, string overrideLanguage)
        {
            DefaultLanguage = (defaultLanguage ?? string.Empty).ToUpperInvariant();
            OSLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant();
            string folder = LocalPath(translatedFolder);
            if (!Directory.Exists(folder))
                throw new LanguageNotFoundException("The translated resources folder was not found: " + translatedFolder);

            if (!Choose(folder, overrideLanguage, LanguageType.Override)
                && !Choose(folder, OSLanguage, LanguageType.OS)
                && !Choose(folder, DefaultLanguage, LanguageType.Default)
                && !Choose(folder, ENGLISH, LanguageType.English))
            {
                throw new LanguageNotFoundException("No language folder found in " + translatedFolder);
            }
            LanguageForReadmeAndLicense = ActiveLanguage;
        }

        private bool Choose(string folder, string language, LanguageType type)
        {
            if (string.IsNullOrEmpty(language))
                return false;
            language = language.ToUpperInvariant();
            if (!Directory.Exists(Path.Combine(folder, language)))
                return false;
            ActiveLanguage = language;
            LanguageLoadedType = type;
            return true;
        }

        /// <summary>
        /// The callers build paths with '\'; on a system that separates with '/' they are turned round.
        /// </summary>
        internal static string LocalPath(string path)
        {
            if (path == null || Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
