/*
 * JSON request carrying the showLoading flag that BiosHandler.ShowWindowsLoading passes to the
 * agent.
 */
using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class ShowWindowsLoadingRequest : Evritra.VantageService.Utilities.SerializeUtil.Serialization<ShowWindowsLoadingRequest>
    {
        [JsonProperty("showLoading")] public bool ShowLoading { get; set; }
    }
}
