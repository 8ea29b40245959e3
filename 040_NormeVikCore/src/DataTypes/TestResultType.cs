using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Values are explicit because they are persisted and compared as numbers; do not renumber
    /// them.
    /// </summary>
    public enum TestResultType
    {
        [JsonProperty("notstarted")]
        NotStarted = 0,
        [JsonProperty("inprogress")]
        InProgress = 1,
        [JsonProperty("pass")]
        Pass = 2,
        [JsonProperty("fail")]
        Fail = 3,
        [JsonProperty("warning")]
        Warning = 4,
        [JsonProperty("cancelled")]
        Cancelled = 5,
        [JsonProperty("na")]
        Na = 6,
        [JsonProperty("notExecuted")]
        NotExecuted = 7
    }
}
