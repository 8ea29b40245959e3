/*
 * JSON parameter carrying a theme change's "mode" as a plain string.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace WidgetShared.Model
{
    public class VantageThemeChangedParam: Serialization<VantageThemeChangedParam>
    {
        [JsonProperty("mode")]
        public string Mode { get; set; }
    }
}
