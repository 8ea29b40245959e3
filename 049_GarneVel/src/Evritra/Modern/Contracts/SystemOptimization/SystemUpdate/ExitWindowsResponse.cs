using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Do-ExitWindows.
    /// </summary>
    public class ExitWindowsResponse : Serialization<ExitWindowsResponse>
    {
        public string Status { get; set; }
    }
}
