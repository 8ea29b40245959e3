/*
 * Pairs two MetricsSettings values, device and Fre, under one root, with attributes naming each
 * for JSON in camelCase and for XML in PascalCase, so the same object serializes either way.
 */
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Common.PayloadTypes.Vantage.Telemetry
{
    [XmlRoot("MetricsSettingsGetResponse")]
    public class MetricsSettingsGetResponse : Serialization<MetricsSettingsGetResponse>
    { 
        [JsonProperty("deviceMetricsSettings")]
        [XmlElement("DeviceMetricsSettings")]
        public MetricsSettings DeviceMetricsSettings { get; set; }

        [JsonProperty("freMetricsSettings")]
        [XmlElement("FreMetricsSettings")]
        public MetricsSettings FreMetricsSettings { get; set; }
    }
}
