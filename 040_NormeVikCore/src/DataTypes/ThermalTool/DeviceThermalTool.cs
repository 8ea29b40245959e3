using NormeVik.Core.Enums;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes.ThermalTool
{
    /// <summary>
    /// Thermal reading of one device; AlertType is set from the module's thresholds.
    /// </summary>
    [JsonObject]
    public class DeviceThermalTool
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("elapsedTime")]
        public string ElapsedTime { get; set; }

        [JsonProperty("temperatureCelsius")]
        public long TemperatureCelsius { get; set; }

        [JsonProperty("temperatureFahrenheit")]
        public long TemperatureFahrenheit { get; set; }

        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        [JsonProperty("rpm")]
        public long Rpm { get; set; }

        [JsonProperty("status")]
        public TestResultType Status { get; set; }

        [JsonProperty("alertType")]
        public AlertTypesEnums AlertType { get; set; }
    }
}
