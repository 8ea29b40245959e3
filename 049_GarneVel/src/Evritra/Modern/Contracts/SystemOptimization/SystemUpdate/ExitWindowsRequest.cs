using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Do-ExitWindows: restart or shutdown.
    /// </summary>
    public class ExitWindowsRequest
    {
        public string Method { get; set; }
    }
}
