using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// The result of one control request.
    /// </summary>
    public class ControlReturn
    {
        public string type { get; set; }
        public string Status { get; set; }
    }
}
