using NormeVik.Core.Enums;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// The stored Create-ScheduleScan payload as Get-ScheduleScan returns it; the fields of the
    /// other schedule form stay null.
    /// </summary>
    [JsonObject]
    public class ScheduleScanInformation : CreateScheduleScanRequest
    {
        [JsonProperty("dayOfWeek", NullValueHandling = NullValueHandling.Ignore)]
        public ScheduleScanDaysOfWeek? DayOfWeek { get; set; }

        [JsonProperty("dayOfMonth", NullValueHandling = NullValueHandling.Ignore)]
        public int? DayOfMonth { get; set; }

        [JsonProperty("monthOfYear", NullValueHandling = NullValueHandling.Ignore)]
        public ScheduleScanMonthsOfYear? MonthOfYear { get; set; }

        [JsonProperty("periodOfDay")]
        public ScheduleScanTimeOfDay PeriodOfDay { get; set; }

        [JsonProperty("executionTime")]
        public string ExecutionTime { get; set; }
    }
}
