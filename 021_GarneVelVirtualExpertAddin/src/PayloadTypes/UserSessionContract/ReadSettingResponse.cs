/*
 * Reply body for a setting read; the value is nullable and travels as JSON field value.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.VirtualExpertAddin.PayloadTypes.UserSessionContract
{
    public class ReadSettingResponse : Serialization<ReadSettingResponse>
    {
        [JsonProperty("value")]
        public string? Value { get; set; }
    }
}
