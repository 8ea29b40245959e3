/*
 * Per-device JSON state of a bad-sector recovery: sector counts, elapsed time, percent complete
 * and status.
 */
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class RecoverBadSectorsResponse
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// The counts are long so they can hold sector totals beyond the int range.
        /// </summary>
        [JsonProperty("numberOfSectors")]
        public long NumberOfSectors { get; set; }

        [JsonProperty("numberOfBadSectors")]
        public long NumberOfBadSectors { get; set; }

        [JsonProperty("numberOfFixedSectors")]
        public long NumberOfFixedSectors { get; set; }

        [JsonProperty("numberOfNonFixedSectors")]
        public long NumberOfNonFixedSectors { get; set; }

        /// <summary>
        /// Elapsed time is text, not a TimeSpan, so its format is set by whatever fills it.
        /// </summary>
        [JsonProperty("elapsedTime")]
        public string ElapsedTime { get; set; }

        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        /// <summary>
        /// Status defaults to TestResultType.NotStarted, which is 0.
        /// </summary>
        [JsonProperty("status")]
        public TestResultType Status { get; set; }
    }
}
