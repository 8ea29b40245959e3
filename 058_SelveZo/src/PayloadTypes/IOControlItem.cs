using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class IOControlItem : Evritra.VantageService.Utilities.SerializeUtil.Serialization<IOControlItem>
    {
        [JsonProperty("itemName")] public string ItemName { get; set; }
        [JsonProperty("itemValue")] public string ItemValue { get; set; }
    }
}
