using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Modern.Plugins.Core.PicoProjectorPlugin
{
    public class PicoPJStatusDictionary
    {
        [JsonProperty("Items")]
        public List<PicoPJStatusDictionaryKeyValueList> Items { get; set; } = new List<PicoPJStatusDictionaryKeyValueList>();
    }
}
