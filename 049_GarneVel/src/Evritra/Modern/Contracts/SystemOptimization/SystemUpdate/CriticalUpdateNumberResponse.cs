using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-CriticalUpdateNumber: the number of critical updates and the updates.
    /// </summary>
    public class CriticalUpdateNumberResponse : Serialization<CriticalUpdateNumberResponse>
    {
        public string Status { get; set; }
        public string CriticalUpdateNumber { get; set; }
        public UpdateInformation[] UpdateInfo { get; set; }
    }
}
