using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Do-ControlUpdateProgress.
    /// </summary>
    public class ControlUpdateResponse : Serialization<ControlUpdateResponse>
    {
        public ControlReturn controlreturn { get; set; }
    }
}
