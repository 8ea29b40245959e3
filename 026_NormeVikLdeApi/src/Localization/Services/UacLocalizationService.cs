using System.Collections.Generic;

namespace NormeVik.LdeApi.Localization.Services
{
    /// <summary>
    /// Texts shown in place of the scan when the user refused the elevation prompt (UAC): the
    /// message on the first row, the name of the disabled test and the result of the mock run.
    /// An unknown key comes back as it is.
    /// </summary>
    public static class UacLocalizationService
    {
        private static readonly Dictionary<string, string> _texts = new Dictionary<string, string>
        {
            { "message", "Administrator permission was denied. Allow the permission request to scan your hardware." },
            { "testName", "Quick test" },
            { "resultCode", "UAC_DENIED" }
        };

        public static string Translate(string key)
        {
            return key != null && _texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
