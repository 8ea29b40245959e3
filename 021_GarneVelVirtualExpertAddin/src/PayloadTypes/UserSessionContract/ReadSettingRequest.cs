/*
 * Request body naming the setting to read, carried in the JSON field key.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.VirtualExpertAddin.PayloadTypes.UserSessionContract
{
    public class ReadSettingRequest : Serialization<ReadSettingRequest>
    {
        [JsonProperty("key")]
        public string Key { get; set; }
    }
}
