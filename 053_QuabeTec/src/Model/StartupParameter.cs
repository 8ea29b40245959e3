/*
 * JSON model whose Param property is read and written under the key Para.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace QuabeTec.Model
{
    class StartupParameter : Serialization<StartupParameter>
    {
        [JsonProperty(PropertyName = "Para")]
        public string Param { get; set; }
    }
}
