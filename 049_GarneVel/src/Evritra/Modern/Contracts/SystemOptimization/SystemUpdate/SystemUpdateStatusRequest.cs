using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Get-Status: whether progress is reported.
    /// </summary>
    public class SystemUpdateStatusRequest
    {
        public string reportProgress { get; set; }
    }
}
