/*
 * Describes one installed application for JSON exchange; properties left null are left out of the
 * JSON rather than written as null. AppManager fills Name, Id and Icon from shell items.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.ContractHandlers.Shield
{
    public class AppInfo : Serialization<AppInfo>
    {
        [JsonProperty("installedPath", NullValueHandling = NullValueHandling.Ignore)]
        public string InstalledPath { get; set; } //application path
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; } //application name
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id { get; set; } //application id
        [JsonProperty("icon", NullValueHandling = NullValueHandling.Ignore)]
        public string Icon { get; set; } // application icon encoded with base64
    }
}
