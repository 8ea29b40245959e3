using NormeVik.Core.Enums;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Daily or weekly schedule: the day of the week and the time ("hh:mm" with AM or PM).
    /// </summary>
    [JsonObject]
    public class ScheduleScanWeekRequest : CreateScheduleScanRequest
    {
        [JsonProperty("dayOfWeek")]
        public ScheduleScanDaysOfWeek DayOfWeek { get; set; }

        [JsonProperty("periodOfDay")]
        public ScheduleScanTimeOfDay PeriodOfDay { get; set; }

        [JsonProperty("executionTime")]
        public string ExecutionTime { get; set; }
    }
}
