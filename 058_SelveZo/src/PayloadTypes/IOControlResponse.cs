using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class IOControlResponse : Evritra.VantageService.Utilities.SerializeUtil.Serialization<IOControlResponse>
    {
        [JsonProperty("ioControlItems")] public IOControlItem[] IOControlItems { get; set; }
    }
}
