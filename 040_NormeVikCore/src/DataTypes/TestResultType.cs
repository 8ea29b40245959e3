using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Values are explicit because they are persisted and compared as numbers; do not renumber
    /// them. NOT_TESTED (a test of the scan not run yet) differs from NotTested (a test left out).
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
        NotExecuted = 7,
        PASS = Pass,
        Warn = Warning,
        Canceled = Cancelled,
        CANCEL = Cancelled,
        NA = Na,
        Error = 8,
        ERROR = Error,
        FATAL = Fail,
        UNKNOWN = 10,
        Abort = 11,
        Queued = 12,
        NotTested = 13,
        NOT_TESTED = 21,
        NoResults = 14,
        NotScanned = 15,
        Running = 16,
        Successful = 17,
        OutOfDiskTemporaryAreaSpace = 18,
        SkippedMirrorPartition = 19,
        AbortedWithBadSectors = 20
    }
}
