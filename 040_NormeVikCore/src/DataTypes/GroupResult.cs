using System.Collections.Generic;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Result of one executed group with the results of its tests.
    /// </summary>
    [JsonObject]
    public class GroupResult : BaseGroupResult
    {
        [JsonProperty("testResultList")]
        public List<TestResult> TestResults { get; set; } = new List<TestResult>();
    }
}
