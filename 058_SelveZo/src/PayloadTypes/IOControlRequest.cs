using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class IOControlRequest : Evritra.VantageService.Utilities.SerializeUtil.Serialization<IOControlRequest>
    {
        [JsonProperty("ioControlItems")] public IOControlItem[] IOControlItems { get; set; }
    }
}
