using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// A test of a scan log, with its duration in seconds as text ("12.00"), its start and its
    /// messages.
    /// </summary>
    [JsonObject]
    public class ScanLogTestResult : BaseTestResult
    {
        [JsonProperty("duration")]
        public string Duration { get; set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("messages")]
        public List<ScanLogMessage> Messages { get; set; } = new List<ScanLogMessage>();
    }
}
