using SelveZo.Bios;
using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class HandleOpenFileRequest : Evritra.VantageService.Utilities.SerializeUtil.Serialization<HandleOpenFileRequest>
    {
        [JsonProperty("handleType")] public HandleType HandleType { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
    }
}
