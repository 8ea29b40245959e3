using Common.Utils;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Common.Model
{
    /// <summary>
    /// What a stored event carries beside its data, kept as JSON in the table's extension column:
    /// its tag and whether the user's ids must be left out when it is sent.
    /// </summary>
    public class ExtensionSetting : Serialization<ExtensionSetting>
    {
        public string Tag { get; set; }

        public bool AutoTrimPii { get; set; }

        /// <summary>
        /// False when the extension is empty or not this JSON.
        /// </summary>
        public static bool TakeAutoTrimPiiValue(string extension)
        {
            return extension.To<ExtensionSetting>()?.AutoTrimPii ?? false;
        }
    }
}
