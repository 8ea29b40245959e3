/*
 * Overall outcome of a scan. The last four members are aliases that share numbers with earlier
 * ones, e.g. PASS and Pass are both 1, and CANCELED and Cancel are both 5.
 */
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    public enum OverallResultType
    {
        [JsonProperty("Incomplete")]
        Incomplete,
        [JsonProperty("Passed")]
        Pass,
        [JsonProperty("Failed")]
        Fail,
        [JsonProperty("Warning")]
        Warning,
        [JsonProperty("Error")]
        Error,
        [JsonProperty("cancelled")]
        Cancel,
        PASS = Pass,
        FAIL = Fail,
        ERROR = Error,
        CANCELED = Cancel
    }
}
