using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Search progress inside a status answer.
    /// </summary>
    public class SearchProgress
    {
        public string CurrentStep { get; set; }
        public string ProgressinPercentage { get; set; }
    }
}
