using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class ShowDDSData : Evritra.VantageService.Utilities.SerializeUtil.Serialization<ShowDDSData>
    {
        [JsonProperty("result")] public bool Result { get; set; }
    }
}
