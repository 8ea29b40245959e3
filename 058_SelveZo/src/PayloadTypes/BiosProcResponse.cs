using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class BiosProcResponse : Evritra.VantageService.Utilities.SerializeUtil.Serialization<BiosProcResponse>
    {
        [JsonProperty("result")] public bool Result { get; set; }
    }
}
