/*
 * JSON payload reporting whether the widget host is running, carried as a string under IsRunning.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace QuabeTec.PayloadTypes
{
    public sealed class GetBatteryWidgetHostStatusResponse : Serialization<GetBatteryWidgetHostStatusResponse>
    {
        [JsonProperty(PropertyName = "IsRunning")]
        public string IsRunning { get; set; }

    }
}
