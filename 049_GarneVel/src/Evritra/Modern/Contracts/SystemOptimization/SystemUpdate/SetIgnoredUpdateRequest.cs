using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Set-IgnoredUpdates.
    /// </summary>
    public class SetIgnoredUpdateRequest
    {
        public List<IgnoredUpdate> IgnoredUpdates { get; set; } = new List<IgnoredUpdate>();
    }
}
