using Newtonsoft.Json;

namespace Evritra.Modern.Plugins.Core.PicoProjectorPlugin
{
    public class PicoPJStatusDictionaryKeyValueListItem
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
