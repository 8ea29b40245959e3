using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One setting of the update schedule as a name and a value.
    /// </summary>
    public class ScheduleItem
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
