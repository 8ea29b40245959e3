/*
 * JSON request for logo calls: BiosHandler.GetCurrentLogo reads only sizeRatio, while SelectLogo
 * also uses title and filterName.
 */
using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class LogoRequest : Evritra.VantageService.Utilities.SerializeUtil.Serialization<LogoRequest>
    {
        [JsonProperty("sizeRatio")] public double SizeRatio { get; set; }
        [JsonProperty("title")] public string Title { get; set; }
        [JsonProperty("filterName")] public string AllFilterName { get; set; }
    }
}
