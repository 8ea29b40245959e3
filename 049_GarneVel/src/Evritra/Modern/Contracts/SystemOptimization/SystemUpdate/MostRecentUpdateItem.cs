using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One value of the most recent update information as a name and a value.
    /// </summary>
    public class MostRecentUpdateItem
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
