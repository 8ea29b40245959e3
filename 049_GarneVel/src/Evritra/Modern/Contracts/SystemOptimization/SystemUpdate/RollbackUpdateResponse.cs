using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Do-RollbackUpdate: the status and what went wrong.
    /// </summary>
    public class RollbackUpdateResponse : Serialization<RollbackUpdateResponse>
    {
        public string Status { get; set; }
        public string ErrorInfo { get; set; }
    }
}
