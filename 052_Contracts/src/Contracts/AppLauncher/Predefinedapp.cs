/*
 * Describes a predefined app in JSON: the executable, a single parameter string, a validation kind
 * and a singleton flag. ValidationType holds three string constants, but Validation is a plain
 * string, so nothing here limits it to them and any text deserializes. PredefinedAppState adds a
 * handle to a running Process.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace Contracts.AppLauncher
{
    public class ValidationType
    {
        public const string EvritraSign = "evritra-signing";
        public const string CooperationSign = "cooperation-signing";
        public const string WhiteListFolder = "whitelist-folder";
    }

    public class PredefinedApp
    {
        [JsonProperty(PropertyName = "executable")]
        public string Executable { get; set; }

        [JsonProperty(PropertyName = "params")]
        public string Params { get; set; }
        
        [JsonProperty(PropertyName = "validation")]
        public string Validation { get; set; }

        [JsonProperty(PropertyName = "singleton")]
        public bool Singleton { get; set; }

    }

    public class PredefinedAppState : PredefinedApp
    {
        /// <summary>
        /// Kept out of JSON, so after a round trip through serialization Process is always null and
        /// must be set again at run time.
        /// </summary>
        [JsonIgnore]
        public Process Process { get; set; }
    }

}
