using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-UpdateHistory.
    /// </summary>
    public class UpdateHistory : Serialization<UpdateHistory>
    {
        public UpdateHistoryItem[] UpdateHistoryList { get; set; }
    }
}
