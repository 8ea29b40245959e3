using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One update the user chose to ignore (IsIgnored "true") or no longer ignore ("false").
    /// </summary>
    public class IgnoredUpdate
    {
        public string PackageName { get; set; }
        public string IsIgnored { get; set; }
    }
}
