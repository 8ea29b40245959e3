using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Get-/Set-IgnoredUpdates; also the content of IgnoredUpdates.xml.
    /// </summary>
    public class IgnoredUpdateResponse : Serialization<IgnoredUpdateResponse>
    {
        public List<IgnoredUpdate> IgnoredUpdates { get; set; } = new List<IgnoredUpdate>();
    }
}
