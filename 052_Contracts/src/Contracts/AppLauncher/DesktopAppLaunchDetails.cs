using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Contracts.AppLauncher
{
    /// <summary>
    /// All strings, with no checks here; a shortcut is launched with its own arguments, not with Arguments.
    /// </summary>
    public sealed class DesktopAppLaunchDetails : Serialization<DesktopAppLaunchDetails>
    {
        [JsonProperty(PropertyName = "pathToLnkFile")]
        public string PathToLnkFile { get; set; }

        [JsonProperty(PropertyName = "appName")]
        public string AppName { get; set; }

        [JsonProperty(PropertyName = "arguments")]
        public string Arguments { get; set; }
    }
}
