using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public class IOControlResponse
    {
        [JsonProperty("IOControlItems")]
        public IOControlItem[] IOControlItems { get; set; }
    }
}
