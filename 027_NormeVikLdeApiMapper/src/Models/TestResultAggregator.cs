/*
 * Defines the Newtonsoft.Json shapes for single test results and their messages, for a bad-sector
 * recovery response that lists devices, and for tool messages whose properties carry sector
 * counts. The four count properties of ToolMessageProperties have the same names as those of
 * RecoverBadSectorsResponseAggregator but are bound to RBS_-prefixed JSON keys.
 */
using NormeVik.Core.DataTypes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace NormeVik.LdeApi.Mapper.Models
{

    [JsonObject]
    public sealed class TestResultAggregator
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        /// <summary>
        /// Even without a JsonProperty attribute this is serialized, under the name
        /// "TestStartTime", because the class uses the default opt-out member serialization.
        /// </summary>
        public DateTime TestStartTime { get; set; }

        /// <summary>
        /// The JSON key is spelled "ellappsedMilliseconds". A payload that spells it any other way
        /// leaves this value at 0.
        /// </summary>
        [JsonProperty("ellappsedMilliseconds")]
        public long ElapsedMilliseconds { get; set; } = 0;

        [JsonProperty("result")]
        public TestResultType Result { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }

        [JsonProperty("moduleId")]
        public string ModuleId { get; set; }

        [JsonProperty("testId")]
        public string TestId { get; set; }

        /// <summary>
        /// Here Type is a plain string, whereas ToolMessage uses the enum-typed ToolMessageType.
        /// </summary>
        [JsonProperty("messages")]
        public IList<TestResultAggregatorMessage> Messages { get; set; }
    }

    [JsonObject]
    public class TestResultAggregatorMessage
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    [JsonObject]
    public sealed class DoRecoverBadSectorsResponseAggregator
    {
        [JsonProperty("devices")]
        public List<RecoverBadSectorsResponseAggregator> Devices { get; set; }
    }

    [JsonObject]
    public sealed class RecoverBadSectorsResponseAggregator
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("numberOfSectors")]
        public long NumberOfSectors { get; set; }

        [JsonProperty("numberOfBadSectors")]
        public long NumberOfBadSectors { get; set; }

        [JsonProperty("numberOfFixedSectors")]
        public long NumberOfFixedSectors { get; set; }

        [JsonProperty("numberOfNonFixedSectors")]
        public long NumberOfNonFixedSectors { get; set; }

        [JsonProperty("elapsedTime")]
        public string ElapsedTime { get; set; }

        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        [JsonProperty("status")]
        public TestResultType Status { get; set; }

        /// <summary>
        /// Like TestStartTime, this has no attribute and is serialized under its own name
        /// "StartTimestamp".
        /// </summary>
        public DateTime StartTimestamp { get; set; }

        [JsonProperty("moduleId")]
        public string ModuleId { get; set; }
    }

    [JsonObject]
    public sealed class ToolMessage
    {
        /// <summary>
        /// When "type" is absent from the JSON, the value stays DATA.
        /// </summary>
        [JsonProperty("type")]
        public ToolMessageType Type { get; set; } = ToolMessageType.DATA;

        [JsonProperty("message")]
        public ToolMessageResult Message { get; set; }

        [JsonProperty("properties")]
        public ToolMessageProperties Properties { get; set; }
    }

    [JsonObject]
    public sealed class ToolMessageProperties
    {
        /// <summary>
        /// Any of these four counts whose RBS_ key is missing from the payload stays at 0.
        /// </summary>
        [JsonProperty("RBS_NUMBER_OF_SECTORS_READ")]
        public long NumberOfSectors { get; set; }

        [JsonProperty("RBS_NUMBER_OF_BAD_SECTORS")]
        public long NumberOfBadSectors { get; set; }

        [JsonProperty("RBS_NUMBER_OF_BAD_SECTORS_FIXED")]
        public long NumberOfFixedSectors { get; set; }

        [JsonProperty("RBS_NUMBER_OF_BAD_SECTORS_NOT_FIXED")]
        public long NumberOfNonFixedSectors { get; set; }
    }
}
