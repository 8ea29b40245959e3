using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-MostRecentUpdateInfo: last scan, last install and next scheduled scan.
    /// </summary>
    public class MostRecentUpdateInfo : Serialization<MostRecentUpdateInfo>
    {
        public MostRecentUpdateItem[] MostRecentUpdateList { get; set; }
    }
}
