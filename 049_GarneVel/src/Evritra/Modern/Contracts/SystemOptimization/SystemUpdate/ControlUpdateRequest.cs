using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Do-ControlUpdateProgress.
    /// </summary>
    public class ControlUpdateRequest
    {
        public ControlItem control { get; set; }
    }
}
