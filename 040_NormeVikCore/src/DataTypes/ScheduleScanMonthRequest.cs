using NormeVik.Core.Enums;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Monthly or quarterly schedule: the day of the month, the first month and the time ("hh:mm"
    /// with AM or PM).
    /// </summary>
    [JsonObject]
    public class ScheduleScanMonthRequest : CreateScheduleScanRequest
    {
        [JsonProperty("dayOfMonth")]
        public int DayOfMonth { get; set; }

        [JsonProperty("monthOfYear")]
        public ScheduleScanMonthsOfYear MonthOfYear { get; set; }

        [JsonProperty("periodOfDay")]
        public ScheduleScanTimeOfDay PeriodOfDay { get; set; }

        [JsonProperty("executionTime")]
        public string ExecutionTime { get; set; }
    }
}
