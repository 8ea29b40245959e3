/*
 * Defines the Newtonsoft.Json shapes for a thermal tool response. The top-level object holds a
 * final result code and a list of modules, and each module holds thermal readings for its devices.
 * These classes only carry data and have no behaviour of their own.
 */
using NormeVik.Core.DataTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NormeVik.LdeApi.Mapper.Models
{
    public sealed class DoThermalToolResponseAggregator
    {
        [JsonProperty("modules")]
        public List<ThermalToolResponseAggregator> Modules { get; set; }

        [JsonProperty("finalResultCode")]
        public string FinalResultCode { get; set; }
    }

    [JsonObject]
    public sealed class ThermalToolResponseAggregator
    {
        [JsonProperty("moduleId")]
        public string ModuleId { get; set; }

        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }

        /// <summary>
        /// The JSON key is "devices", so renaming this property does not change the wire format.
        /// </summary>
        [JsonProperty("devices")]
        public List<DeviceThermalToolAggregator> DevicesThermalToolAggregator { get; set; }
    }

    public sealed class DeviceThermalToolAggregator
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("elapsedTime")]
        public string ElapsedTime { get; set; }

        /// <summary>
        /// The two temperature scales are read independently, and nothing here converts one into
        /// the other.
        /// </summary>
        [JsonProperty("temperatureCelsius")]
        public long TemperatureCelsius { get; set; }

        [JsonProperty("temperatureFahrenheit")]
        public long TemperatureFahrenheit { get; set; }

        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        [JsonProperty("rpm")]
        public long Rpm { get; set; }

        /// <summary>
        /// Because this is a non-nullable DateTime, a missing value stays at DateTime.MinValue
        /// after deserialization.
        /// </summary>
        [JsonProperty("startTimestamp")]
        public DateTime StartTimestamp { get; set; }

        [JsonProperty("status")]
        public TestResultType Status { get; set; }
    }
}
