using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Progress of the detection after install inside a status answer.
    /// </summary>
    public class DetectInstallProgress
    {
        public string ProgressinPercentage { get; set; }
    }
}
