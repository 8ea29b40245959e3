using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-/Set-UpdateSchedule.
    /// </summary>
    public class ScheduleResponse : Serialization<ScheduleResponse>
    {
        public string Status { get; set; }
        public List<ScheduleItem> ScheduleleItem { get; set; }
    }
}
