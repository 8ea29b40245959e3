using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// The control asked for: CancelSearch, CancelDownload, CancelInstall...
    /// </summary>
    public class ControlItem
    {
        public string type { get; set; }
    }
}
