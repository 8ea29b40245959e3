/*
 * JSON parameter holding a single string under the "Key" property.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace WidgetShared.Model
{
    public class TriggerRegisterSpecificEventParameter: Serialization<TriggerRegisterSpecificEventParameter>
    {
        [JsonProperty("Key")]
        public string Key { get; set; }
    }
}
