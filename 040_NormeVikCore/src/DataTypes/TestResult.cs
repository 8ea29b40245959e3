using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Progress and outcome of a single test with the messages the engine gave for it.
    /// </summary>
    [JsonObject]
    public class TestResult : BaseTestResult
    {
        [JsonProperty("messages")]
        public List<TestResultMessage> Messages { get; set; } = new List<TestResultMessage>();
    }
}
