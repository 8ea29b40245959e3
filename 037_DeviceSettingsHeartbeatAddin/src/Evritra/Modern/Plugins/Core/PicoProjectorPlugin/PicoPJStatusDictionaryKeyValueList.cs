using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Modern.Plugins.Core.PicoProjectorPlugin
{
    public class PicoPJStatusDictionaryKeyValueList
    {
        [JsonProperty("Item")]
        public List<PicoPJStatusDictionaryKeyValueListItem> Item { get; set; } = new List<PicoPJStatusDictionaryKeyValueListItem>();
    }
}
