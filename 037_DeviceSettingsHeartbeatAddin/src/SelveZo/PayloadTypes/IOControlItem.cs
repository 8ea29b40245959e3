using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public class IOControlItem
    {
        [JsonProperty("ItemName")]
        public string ItemName { get; set; }

        [JsonProperty("ItemValue")]
        public string ItemValue { get; set; }
    }
}
